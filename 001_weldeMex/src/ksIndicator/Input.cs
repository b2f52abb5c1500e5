using weldeMex.drasaVo;
using System;
using System.Xml.Serialization;

namespace weldeMex.ksIndicator {
    public class Input : Opc.VT{

        /// <summary>
        /// Con trỏ đến Property để liên lạc với giá trị.
        /// </summary>
        [XmlIgnore]
        public Property Value;

        [XmlIgnore]
        public Property Quality;

        [XmlIgnore]
        public Property Time;

        public String Protocol;

        /// <summary>
        /// ID của thiết bị mà khai báo. Nhận từ ProgID
        /// </summary>
        public Byte ServerID;

        /// <summary>
        /// ID của dòng trong thiết bị. Nhận từ ItemID
        /// </summary>
        public UInt16 ID;

        /// <summary>
        /// Trạng thái hỏng của dòng
        /// </summary>
        [XmlIgnore]
        public Property Fault;

        /// <summary>
        /// Trạng thái sửa chữa của dòng ( Đưa vào mục bảo trì ).
        /// </summary>
        [XmlIgnore]
        public Property Repair;

        /// <summary>
        /// Reads the server number from the leading bracketed part of ProgID so writes can be
        /// routed.
        /// </summary>
        public void ExtractDeviceID() {
            //Lấy ID của Server là phần trong ngoặc trước khi nhận dữ liệu để thực hiện GHI
            String str = this.ProgID;
            // Throws if ProgID is null; the prefix must lead, e.g. "(3)Server" reads "3".
            Int32 pos = this.ProgID.IndexOf(')');
            if (pos != -1)
                str = this.ProgID.Substring(1, pos - 1);

            // When parsing fails, ServerID becomes 0; with no ')' the whole ProgID is parsed, e.g.
            // "12" gives 12 and "(12)Srv" gives 12.
            byte.TryParse(str, out this.ServerID);
        }

        public void ExtractID() {
            this.ID = 4095;
            //Lấy ID của phần trong ngoặc trước khi nhận dữ liệu để thực hiện GHI
            String str = this.ItemID;
            Int32 pos = this.ItemID.IndexOf(')');
            if (pos != -1)
                str = this.ItemID.Substring(1, pos - 1);

            // On a parse failure TryParse stores 0, not the 4095 set above, so 4095 remains only
            // if parsing succeeds with that value.
            UInt16.TryParse(str, out this.ID);
        }

        #region Các hàm thực hiện Set 
        /// <summary>
        /// Đặt giá trị cho Input.Quality
        /// </summary>
        public void setQuality(int value) {
            // Unbound properties are skipped; a bound one must be a PropertyInt32 or the cast
            // throws.
            if (this.Quality != null)
                ((PropertyInt32)this.Quality).Value = value;
        }

        /// <summary>
        /// Đặt giá trị cho Input.Time
        /// </summary>
        /// <param name="value"></param>
        public void setTime(DateTime value) {
            if (this.Time != null)
                ((PropertyDateTime)this.Time).Value = value;
        }

        /// <summary>
        /// Đặt giá trị cho Input.Fault
        /// </summary>
        public void setFault(bool value) {
            if (this.Fault != null)
                ((PropertyBool)this.Fault).Value = value;
        }

        /// <summary>
        /// Đặt giá trị cho Input.Repair
        /// </summary>
        public void setRepair(bool value) {
            if (this.Repair != null)
                ((PropertyBool)this.Repair).Value = value;
        }
        #endregion
    }
}
