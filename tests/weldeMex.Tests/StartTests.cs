/*
 * Start-up checks. All embedded image resources must load. The in-process main form, with no
 * configuration, must offer the configurator and answer a ping. The built program, run as a
 * separate mono process from a folder of symlinks, must start the modules of a host configuration,
 * or end with a logged error when the configuration is broken. The separate runs are judged by the
 * weldeMex.log they leave in that folder.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using weldeMex;
using weldeMex.KS;
using weldeMex.ProjectControl;
using Xunit;

namespace weldeMex.Tests
{
    public class StartTests
    {
        [Fact]
        public void ImageListAndEveryFormResourceLoad()
        {
            Assert.Equal(30, Images.ImageList.Images.Count);
            Assembly asm = typeof(Images).Assembly;
            int images = 0;
            foreach (string name in asm.GetManifestResourceNames())
            {
                // Every resource is named after a type plus .resources, and that type must exist
                // in the assembly.
                string baseName = name.Substring(0, name.Length - ".resources".Length);
                Assert.NotNull(asm.GetType(baseName));
                // Invariant culture, created if not yet loaded, with no fallback to parent
                // cultures.
                ResourceSet set = new ResourceManager(baseName, asm).GetResourceSet(CultureInfo.InvariantCulture, true, false);
                foreach (DictionaryEntry e in set)
                {
                    Assert.True(e.Value is Bitmap || e.Value is Icon || e.Value is ImageListStreamer, name + ": " + e.Key);
                    images++;
                }
            }
            // 102 in Properties.Resources; 18 images and 9 image list streams in the 14 forms' .resx
            Assert.Equal(129, images);
        }

        [Fact]
        public void StartsWithoutConfigurationOffersTheConfiguratorAndAnswersAPing()
        {
            // Already made by Poll.Init before any test runs.
            weldeMexForm form = weldeMexForm.Instance;
            // no configuration: none left next to the test host by a run that was stopped in ConfiguratorTests
            File.Delete(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), weldeMexForm.CONFIG_FILE));
            // and no modules left in the Configurator by earlier tests in this process: a started program has a new one
            typeof(Configurator).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The two configuration steps run in this order, with no configuration file present.
            form.configureBegin();
            form.configureRest();
            // Empty strings stand for the menu items without text.
            Assert.Equal(new[] { "Управление проектом", "", "О программе", "", "Выход" },
                form.trayMenu.Items.Cast<ToolStripItem>().Select(i => i.Text ?? "").ToArray());

            form.ShowWindow();
            Assert.True(form.Visible);
            Assert.Contains(form.Controls.OfType<TextBox>().Single().Lines, l => l.EndsWith("Конфигурирование завершено."));

            Requester.Instance.ping("127.0.0.1", Protocol.Udp, 20122, 20142);
            // The first tray item, project control, must open the modules configuration form.
            form.trayMenu.Items[0].PerformClick();
            Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is ModulesConfigForm);
        }

        [Fact]
        public void StartsTheModulesOfAHostConfigurationAndLogsToTheFile()
        {
            string dir = exeCopy();
            File.WriteAllBytes(Path.Combine(dir, weldeMexForm.CONFIG_FILE), hostConfig(dir));
            // Waits up to 20 s for the end of configuration to be logged, with the LOG argument
            // given.
            string log = run(dir, 20000, "LOG");
            Assert.Contains("Конфигурирование завершено.", log);
            foreach (string module in new[] { "Ручной ввод данных", "Архиватор данных", "Прием текстовых сообщений" })
                Assert.Contains(module + ": Создана форма", log);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ABrokenHostConfigurationEndsTheProcessWithAnError()
        {
            string dir = exeCopy();
            File.WriteAllBytes(Path.Combine(dir, weldeMexForm.CONFIG_FILE), new byte[] { 1, 2, 3 });
            // Without arguments the broken configuration ends the process and leaves no log file;
            // the run with -log then shows the error and the end of work.
            run(dir, 0);
            Assert.False(File.Exists(Path.Combine(dir, "weldeMex.log")));
            string log = run(dir, 0, "-log");
            Assert.Contains("Ошибка: ", log);
            Assert.Contains("Работа завершена.", log);
            Directory.Delete(dir, true);
        }

        /// <summary>The exe folder: links to the built program and its libraries.</summary>
        static string exeCopy()
        {
            // A fresh folder per call; the caller deletes it at the end.
            string dir = Path.Combine(Path.GetTempPath(), "weldeMexStart" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(typeof(weldeMexForm).Assembly.Location)))
                Process.Start("ln", "-s \"" + file + "\" \"" + dir + "\"").WaitForExit();
            return dir;
        }

        /// <summary>Runs weldeMex.exe; waitMs = 0: until it ends by itself, else until the start is logged, then kills it.</summary>
        static string run(string dir, int waitMs, params string[] args)
        {
            string logFile = Path.Combine(dir, "weldeMex.log");
            // UseShellExecute false starts mono directly, with the exe path quoted.
            using (Process p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "weldeMex.exe") + "\" " + string.Join(" ", args)) { UseShellExecute = false }))
            {
                if (waitMs == 0)
                    Assert.True(p.WaitForExit(20000));
                else
                {
                    // Checks every 200 ms until the log holds the end-of-configuration line or
                    // waitMs has passed; the process is killed either way.
                    for (int t = 0; t < waitMs && !(File.Exists(logFile) && File.ReadAllText(logFile).Contains("Конфигурирование завершено.")); t += 200)
                        Thread.Sleep(200);
                    p.Kill();
                }
            }
            // Returns an empty string when the run left no log file.
            return File.Exists(logFile) ? File.ReadAllText(logFile) : "";
        }

        /// <summary>A computer with a manual input, a file archive, a message receiver, a mnemo and a trend viewer, written by ConfigWriter.</summary>
        static byte[] hostConfig(string archiveDir)
        {
            // The form supplies the tree in which the host and module nodes are made.
            using (ModulesConfigForm form = new ModulesConfigForm())
            {
                ComputerData computer = new ComputerData();
                ksNode host = computer.createNode(form.Tree.Nodes);
                foreach (string module in new[] { "Ручной ввод данных", "Архиватор данных", "Прием сообщений", "Просмотр мнемосхем", "Просмотр графиков" })
                {
                    NodeData data = NodeData.create(module);
                    data.host = host.Text;
                    // The archiver writes its files into the exe copy folder, so they go when the
                    // test deletes that folder.
                    if (data is ArchivatorData)
                    {
                        ((ArchivatorData)data).Format = ArchiveFormat.File;
                        ((ArchivatorData)data).dir = archiveDir;
                    }
                    ksNode node = data.createNode(host.Children);
                    // Archiver nodes are also registered with Archive once the node exists.
                    if (data is ArchivatorData)
                        Archive.Instance.addArchive(node);
                }
                // These bytes are written as the exe copy's configuration file.
                return ConfigWriter.Instance.getHostConfig(host);
            }
        }
    }
}
