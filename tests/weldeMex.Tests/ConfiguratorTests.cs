/*
 * Checks the project configurator against the example folder: opening demo.project into
 * ModulesConfigForm, saving with a .bak and reopening, building the host configuration that must
 * match example/weldeMex.cfg and that Configurator reads back, and sending a configuration to a
 * running Server over UDP, which writes it next to the executable and keeps the old file as .BAK.
 * Configurator is a singleton that the second test resets so later tests start without a
 * configuration read.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using weldeMex;
using weldeMex.ProjectControl;
using Xunit;

namespace weldeMex.Tests
{
    /// <summary>The project configurator's files (example/ is the README's demo, made with the configurator) and request 4.</summary>
    public class ConfiguratorTests
    {
        static string example(string name)
        {
            // Walks up from the test binaries' folder to the first ancestor holding example/name,
            // so the tests work from any output depth; with none found it throws
            // FileNotFoundException.
            for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "example", name))) return Path.Combine(d.FullName, "example", name);
            throw new FileNotFoundException(name);
        }

        [Fact]
        public void ProjectFileSavedAndOpenedAgain()
        {
            string file = Path.GetTempFileName();
            // The form is made before the project is read, and the asserts read its trees after
            // ConfigWriter.Instance loads the file.
            ModulesConfigForm form = new ModulesConfigForm();
            try
            {
                ConfigWriter.Instance.readFileConfig(example("demo.project"));
                Assert.Equal("localhost", form.Tree.Nodes.First.Text);
                Assert.Equal(5, form.Tree.Nodes.First.Children.Count);
                Assert.Equal(2, form._pointsTree.Nodes.First.Children.Count);
                Assert.False(form.isChanged());

                // Changing a setting after loading marks the project changed; saving clears the
                // mark again.
                form._settings.allowDirectConfig = false;
                Assert.True(form.isChanged());
                ConfigWriter.Instance.save(file, "");
                // GetTempFileName already created the file, so save finds an old copy to keep as
                // .bak.
                Assert.True(File.Exists(file + ".bak"));
                Assert.False(form.isChanged());

                ConfigWriter.Instance.readFileConfig(file);
                Assert.False(form._settings.allowDirectConfig);
                Assert.Equal("Прием текстовых сообщений", form.Tree.Nodes.First.Children.Last.Text);
            }
            finally
            {
                form.Free();
                File.Delete(file);
                File.Delete(file + ".bak");
            }
        }

        [Fact]
        public void HostConfigurationIsWhatTheProgramReads()
        {
            string file = Path.GetTempFileName();
            ModulesConfigForm form = new ModulesConfigForm();
            try
            {
                ConfigWriter.Instance.readFileConfig(example("demo.project"));
                byte[] cfg = ConfigWriter.Instance.getHostConfig(form.Tree.Nodes.First);
                // Compared after Zip.unzip, so the unpacked content must match byte for byte.
                Assert.Equal(Zip.unzip(File.ReadAllBytes(example("weldeMex.cfg"))), Zip.unzip(cfg));

                // a program no longer among the project's files is left out, and the rest reads on
                ((ComputerData)form.Tree.Nodes.First.Data).additionalSoft.Add("removed.exe");
                File.WriteAllBytes(file, ConfigWriter.Instance.getHostConfig(form.Tree.Nodes.First));
                Configurator.Instance.readConfig(file);
                // Host id 1 and UDP on 20122 come from the demo project through the written file.
                Assert.Equal(1, Configurator.Instance.HostID);
                Assert.Equal(Protocol.Udp, Configurator.Instance.Settings.protocol);
                Assert.Equal(20122, Configurator.Instance.Settings.udpPort);
                // viewers wait in the tray; manual input, archive and message receiver start by themselves
                Assert.Single(Configurator.Instance.getConfigs(19));
                Assert.Single(Configurator.Instance.getConfigs(20));
                Assert.Empty(Configurator.Instance.getConfigs(13));
            }
            finally
            {
                form.Free();
                File.Delete(file);
                // the next test starts the program with no configuration read
                typeof(Configurator).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        [Fact]
        public void ConfigurationSentStraightToTheProgramIsSavedWithBak()
        {
            // Under the test host this is the SDK's TestHostNetFramework folder; StartTests reads it too.
            string path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), weldeMexForm.CONFIG_FILE);
            ushort port = Poll.FreePort(), controlPort = Poll.FreePort();
            // A one-byte file is written first so the .BAK check can tell the old configuration
            // from the new one.
            File.WriteAllBytes(path, new byte[] { 1 });
            byte[] cfg = File.ReadAllBytes(example("weldeMex.cfg"));
            DateTime time = new DateTime(2024, 3, 1, 12, 0, 0);
            try
            {
                Server.Instance.SuspendReconfiguration = true; // no window here to rebuild the modules on
                Server.Instance.Settings = new Settings { protocol = Protocol.Udp, udpPort = port, controlPort = controlPort };
                Requester.Instance.ping("127.0.0.1", Protocol.Udp, port, controlPort);
                // packHostConfig joins the bytes with a time; the server must write the bytes
                // unchanged and give the file that time as its last write time.
                Requester.Instance.sendConfig("127.0.0.1", ConfigWriter.Instance.packHostConfig(cfg, time), Protocol.Udp, port, controlPort);

                Assert.Equal(cfg, File.ReadAllBytes(path));
                Assert.Equal(time, File.GetLastWriteTime(path));
                Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(path + ".BAK"));
                Assert.True(Server.Instance.IsReconfRequested);
            }
            finally
            {
                Server.Instance.Dispose();
                Requester.Instance.Dispose();
                File.Delete(path);
                File.Delete(path + ".BAK");
            }
        }
    }
}
