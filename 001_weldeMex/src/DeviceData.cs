/*
 * Holds a logical device with a one-byte id, saved after the archive list, plus two shorter
 * formats for other consumers. It also hands out 16-bit item ids grouped by type mask: getID and
 * freeID share _numbers, which keeps one lazily built 4096-slot usage table per high nibble of the
 * mask.
 */
using System;
using System.IO;
using weldeMex.KS;

namespace weldeMex
{
    public class DeviceData : ArchiveInfoNodeData
    {
        public byte id;

        public DeviceData()
        {
            name = "Логическое устройство";
            imageIndex = (int)ProjectImage.device;
        }

        public override void write(BinaryWriter writer)
        {
            base.write(writer);
            writer.Write(id);
        }

        public override void read(BinaryReader reader)
        {
            base.read(reader);
            id = reader.ReadByte();
        }

        public void translatorWrite(BinaryWriter writer)
        {
            writer.Write(name);
            writer.Write(id);
        }

        public void translatorRead(BinaryReader reader)
        {
            name = reader.ReadString();
            id = reader.ReadByte();
        }

        public void mnemoEditorWrite(BinaryWriter writer)
        {
            writer.Write(imageIndex);
            writer.Write(name);
            writer.Write(id);
        }

        /// <summary>
        /// Fourteen slots cover the type codes 0x0000 through 0xD000 that ItemData.getMask returns,
        /// indexed by mask &gt;&gt; 12.
        /// </summary>
        private Array[] _numbers = new Array[14];

        /// <summary>
        /// Takes the first unused slot in the mask's table, marks it, and ORs its index into the
        /// mask. With mask 0x7000 and slots 0 to 2 taken, it returns 0x7003. It throws once all
        /// 4096 slots are used.
        /// </summary>
        public ushort getID(ushort mask)
        {
            int[] numbers = getNumbers(mask);
            for (int i = 0; i < numbers.Length; i++)
            {
                if (numbers[i] == 0)
                {
                    numbers[i] = 1;
                    return (ushort)(mask | i);
                }
            }
            throw new Exception();
        }

        public void freeID(ushort id)
        {
            int[] nums = getNumbers(id);
            // The low 12 bits are the slot, so id 0x7003 clears slot 3 of table 7.
            nums[id & 0xFFF] = 0;
        }

        private int[] getNumbers(ushort mask)
        {
            int n = mask >> 12;
            if (_numbers[n] == null)
            {
                _numbers[n] = new int[0x1000];
            }
            return (int[])_numbers[n];
        }
    }
}
