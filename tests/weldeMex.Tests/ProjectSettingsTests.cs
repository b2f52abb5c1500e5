/*
 * Checks the Zip helper, and that Settings with its files and users comes back intact after being
 * written, zipped, unzipped and read.
 */
using System;
using System.IO;
using weldeMex;
using weldeMex.ProjectControl;
using Xunit;

namespace weldeMex.Tests
{
    public class ProjectSettingsTests
    {
        [Fact]
        public void ZipRoundTripAndBadInput()
        {
            // Seed 1 gives the same 5000 bytes on every run.
            byte[] data = new byte[5000];
            new Random(1).NextBytes(data);
            Assert.Equal(data, Zip.unzip(Zip.zip(data)));
            // Twelve bytes that Zip.zip never produced must fail; ThrowsAny accepts any exception
            // type.
            Assert.ThrowsAny<Exception>(() => Zip.unzip(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 }));
        }

        [Fact]
        public void SettingsWithFilesAndUsersSurviveTheProjectFile()
        {
            Settings settings = new Settings { enabled = true, protocol = Protocol.Tcp, tcpPort = 20200, tcpIP = "127.0.0.1" };
            settings.files.Add(new FileData { id = 3, path = "a.dll", dir = "Lib", size = 12, time = new DateTime(2024, 5, 1, 10, 0, 0), comment = "c", ID = 7 });
            settings.users.Add(new UserData { name = "оператор", password = "p", ID = 9 });

            MemoryStream ms = new MemoryStream();
            settings.write(new BinaryWriter(ms));
            Settings read = new Settings();
            // The bytes take the same path as a project file: write, zip, unzip, read.
            read.read(new BinaryReader(new MemoryStream(Zip.unzip(Zip.zip(ms.ToArray())))));

            Assert.True(read.enabled);
            Assert.Equal(Protocol.Tcp, read.protocol);
            Assert.Equal(20200, read.tcpPort);
            Assert.Equal("127.0.0.1", read.tcpIP);
            Assert.Equal("Lib", read.files[0].dir);
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0), read.files[0].time);
            Assert.Equal(7ul, read.files[0].ID);
            Assert.Equal("оператор", read.users[0].name);
            // A file list that has just been read back reports no changes.
            Assert.False(read.files.isChanged());
        }

        [Fact]
        public void SettingsNoticeAChangedControlPort()
        {
            Settings settings = new Settings();
            // storeCurrents takes the snapshot that isCurrentsChanged compares against, so a later
            // change to controlPort must show up.
            settings.storeCurrents();
            Assert.False(settings.isCurrentsChanged());
            settings.controlPort = 20143;
            Assert.True(settings.isCurrentsChanged());
        }
    }
}
