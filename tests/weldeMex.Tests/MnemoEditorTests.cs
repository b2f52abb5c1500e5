/*
 * Exercises the mnemo editor, where drawing blocks carry groups of input properties that are bound
 * to project tags or dictionary words and whose look is set by indicator code. The editor is built
 * from a byte stream holding editor data and one device with two tags; helpers then place
 * parameterized blocks, open browser windows and simulate drag and drop through reflection on
 * private members. The tests cover defining blocks from a library class and from compiled C#
 * source, binding by drop, a live preview fed by UDP packets, saving to a file and to a file
 * storage, and a drawing's Lua event. Modal dialogs are answered by a timer that finds the shown
 * form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using weldeMex.drasaVo;
using weldeMex.drasaVoEditor;
using weldeMex.KS;
using weldeMex.ksMnemoEdit;
using weldeMex.ksMnemoView;
using weldeMex.MacroCode;
using weldeMex.MnemoStorage;
using Xunit;

namespace weldeMex.Tests
{
    /// <summary>
    /// Mnemo editor (module 18): indicator blocks, binding their inputs to tags, preview, storage, Lua.
    /// Needs a display (Xvfb).
    /// </summary>
    public class MnemoEditorTests
    {
        /// <summary>
        /// Private instance members: several helpers reach fields and methods the forms do not
        /// expose.
        /// </summary>
        const BindingFlags ANY = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// These are the first three of BoolRect's five colors, so the tests can tell true, false
        /// and bad quality apart by the block's fill.
        /// </summary>
        static readonly Color ON = Color.Lime, OFF = Color.Gray, BAD = Color.Magenta;

        /// <summary>The editor as Configurator.createForm(bytes, 18) builds it: "1.0", the editor data and the
        /// project's points (device "Котёл" 3 with the bool tag "Насос" 7 and the float tag "Температура").</summary>
        static MnemoEditor Editor(MnemoViewer viewer = null)
        {
            // The writes follow the order the MnemoEditor constructor reads them: version string,
            // editor data, device count and device, then item count and items.
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("1.0");
            new MnemoEditorData().write(w);
            w.Write(1);
            new DeviceData { name = "Котёл", id = 3 }.mnemoEditorWrite(w);
            w.Write(2);
            new BoolItemData { name = "Насос", id = 7 }.mnemoEditorWrite(w);
            // The id 0xA001 appears as 40961 in the parameter text the binding test expects.
            new FloatItemData { name = "Температура", id = 0xA001 }.mnemoEditorWrite(w);
            MnemoEditor editor = new MnemoEditor(new BinaryReader(new MemoryStream(ms.ToArray())), viewer);
            // Shown so the canvas has a size and paints, which the drop and pick helpers rely on.
            editor.Show();
            return editor;
        }

        static MnemoViewer Viewer(ushort udpPort)
        {
            // Same version prefix as the editor stream; each test passes its own port, and
            // broadcast is off.
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("1.0");
            new MnemoViewerData { udpPort = udpPort, broadcast = false, refreshInterval = 1 }.write(w);
            return new MnemoViewer(new BinaryReader(new MemoryStream(ms.ToArray())));
        }

        static void Menu(Form form, params string[] path)
        {
            // Taking a Form rather than the drawing editor lets it walk the MnemoEditor's menus.
            ToolStripItemCollection items = form.MainMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                item = items.OfType<ToolStripMenuItem>().First(i => i.Text == text);
                items = item.DropDownItems;
            }
            item.PerformClick();
        }

        static void Type(Editor editor, params string[] values)
        {
            foreach (string value in values)
            {
                // Enter goes straight to KeyDown, the same call the other test class makes through
                // its Key helper.
                editor.SetCommandArgument(value);
                editor.KeyboardInput.KeyUp(null, new KeyEventArgs(Keys.D0));
                editor.KeyboardInput.KeyDown(null, new KeyEventArgs(Keys.Enter));
            }
        }

        static Entity Last(Editor editor)
        {
            // The entity added last to layer 0, where the insert commands in these tests put new
            // blocks.
            return editor.DraftEdit.Draft.Layers[0].Last();
        }

        static object Field(object o, string name)
        {
            // GetField with these flags looks only at the runtime type, so a private field
            // declared on a base class is not found.
            return o.GetType().GetField(name, ANY).GetValue(o);
        }

        /// <summary>Input properties as MnemoIndicator reads them: protocol, path, parameter, value, quality,
        /// time, fault, repair.</summary>
        static drasaVo.Properties Inputs(params Property[] values)
        {
            // Each value adds a run of eight properties, so input n starts at index n * 8:
            // protocol, path and parameter at +0 to +2, the value at +3.
            drasaVo.Properties p = new drasaVo.Properties();
            foreach (Property value in values)
            {
                p.Add(new PropertyString { Name = "Протокол", EngName = "INPUT" });
                p.Add(new PropertyString { Name = "Путь" });
                p.Add(new PropertyString { Name = "Параметр" });
                // The passed property is renamed so that each run's value row has the same name
                // whatever its type.
                value.Name = "Значение";
                p.Add(value);
                p.Add(new PropertyInt32 { Name = "Качество" });
                // Only the time gets a value; the rest keep their defaults, which is the unbound
                // state BoolRect shows as bad quality.
                p.Add(new PropertyDateTime { Name = "Время", Value = DateTime.Now });
                p.Add(new PropertyBool { Name = "Отказ" });
                p.Add(new PropertyBool { Name = "Ремонт" });
            }
            return p;
        }

        static drasaVo.Properties BoolRect()
        {
            // One bool input at indexes 0 to 7, then two sizes at 8 and 9, and five colors from 10
            // on.
            drasaVo.Properties p = Inputs(new PropertyBool());
            p.Add(new PropertySingle { Value = 40 });
            p.Add(new PropertySingle { Value = 20 });
            foreach (Color color in new[] { ON, OFF, BAD, Color.Red, Color.Blue })
                p.Add(new PropertyColor { Value = color });
            return p;
        }

        static NETAssemblyCode Library(string className)
        {
            return new NETAssemblyCode { AssemblyName = "IndicatorsLibrary.dll", NamespaceName = "IndicatorsLibrary", ClassName = className };
        }

        /// <summary>A 40x20 rectangle block at (x, 0) with these properties, put on the editor's drawing.</summary>
        static ParameterizedBlock Put(Editor editor, string id, drasaVo.Properties p, Code code, float x)
        {
            // The specification goes into the draft's blocks before a block is created from it
            // with that draft.
            ParameterizedBlockSpecification spec = new ParameterizedBlockSpecification { ID = id, Properties = p, Code = code };
            spec.Add(new ksRectangle { Width = 40, Height = 20, Foreground = new PenForeground { Color = Color.Black, Width = 1 } });
            Draft draft = editor.DraftEdit.Draft;
            draft.Blocks.Add(spec);
            ParameterizedBlock block = (ParameterizedBlock)spec.CreateBlock(draft);
            block.Location = new PointF(x, 0);
            draft.Layers[0].Add(block);
            // Parameterize is given every parameterized block of the draft, not only the new one.
            draft.Parameterize(draft.GetParamBlocks());
            // Fit and a forced refresh paint the block, so later drops and picks find it at its
            // drawing position.
            editor.DraftEdit.Fit();
            editor.DraftEdit.NeedsRefresh = true;
            editor.DraftEdit.Control.Refresh();
            return block;
        }

        /// <summary>"Блоки" → "Создать параметризованный блок" on the selection; the dialog is filled and confirmed.</summary>
        static void Define(Editor editor, string name, Action<ParameterizedBlockForm> fill)
        {
            // The timer starts before the menu command because the dialog it answers is modal and
            // blocks until closed; disposing it after the block stops it if no dialog appeared.
            using (WhenShown<ParameterizedBlockForm>(form =>
            {
                fill(form);
                ((Button)form.Controls.Find("okButton", true)[0]).PerformClick();
            }))
            {
                Menu(editor, "Блоки", "Создать параметризованный блок");
                // The base point and the block's name are typed after the dialog opens for the
                // selection left by the caller's drawing commands.
                Type(editor, "0; 0", name);
            }
        }

        /// <summary>Acts on the form of type T once a modal dialog has shown it; dispose the timer after the call that shows it.</summary>
        static System.Windows.Forms.Timer WhenShown<T>(Action<T> act) where T : Form
        {
            // A Windows Forms timer ticks on the UI thread, including inside a modal dialog's
            // message loop, which is what lets it act while the dialog waits.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Only a visible form of the type counts; one created but not yet shown is passed
                // over until a later tick.
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                // Stopped before acting, so the action runs once even if it pumps messages itself.
                timer.Stop();
                act(form);
            };
            timer.Start();
            return timer;
        }

        /// <summary>A browser node dragged onto the drawing point as Mono runs it: DragOver while the browser's
        /// dragger holds the node, the drop after DoDragDrop has returned and cleared it. False if refused.</summary>
        static bool Drop(MnemoEditor editor, Form browser, ksNode node, PointF at)
        {
            // The browser's dragger and its dragged node are reached through private fields, since
            // the drop target looks at the node the dragger holds.
            object dragger = Field(browser, "_dragger");
            FieldInfo dragged = dragger.GetType().GetField("_dragNode", ANY);
            Control panel = editor.DraftEdit.Control;
            // The drawing point goes to view and then to screen coordinates, as drag events carry
            // screen positions.
            Point p = panel.PointToScreen(Point.Round(editor.DraftEdit.PointToView(at)));
            DragEventArgs e = new DragEventArgs(new DataObject(node), 0, p.X, p.Y, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
            dragged.SetValue(dragger, node);
            typeof(Control).GetMethod("OnDragOver", ANY).Invoke(panel, new object[] { e });
            dragged.SetValue(dragger, null);
            // A refusal shows as the effect left at None after DragOver; the drop is then not
            // raised at all.
            if (e.Effect == DragDropEffects.None)
                return false;
            typeof(Control).GetMethod("OnDragDrop", ANY).Invoke(panel, new object[] { e });
            return true;
        }

        static string[] Link(ParameterizedBlock block, int input)
        {
            // Input n's protocol, path and parameter; for input 1 these are the properties at 8, 9
            // and 10.
            return Enumerable.Range(input * 8, 3).Select(i => ((PropertyString)block.Properties[i]).Value).ToArray();
        }

        static Color Fill(ParameterizedBlock block)
        {
            // Color.Empty when the first part has no solid fill, so a comparison with ON, OFF or
            // BAD fails instead of throwing.
            SolidBackground fill = block[0].Background as SolidBackground;
            return fill == null ? Color.Empty : fill.Color;
        }

        static bool Until(Func<bool> done)
        {
            // Pumps messages for up to 5000 ms in 20 ms steps, giving receive and repaint work on
            // this thread a chance to run, and checks once more at the end.
            for (int t = 0; t < 5000 && !done(); t += 20)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        /// <summary>
        /// Defines one block from a library class and one from C# source, inserts each, and checks
        /// that a class lacking the interface is refused.
        /// </summary>
        [Fact]
        public void DefinesIndicatorBlocksFromTheLibraryAndFromCSharpSource()
        {
            using (MnemoEditor editor = Editor())
            {
                Menu(editor, "Рисование", "Прямоугольник");
                Type(editor, "0; 0", "40; 20");
                Define(editor, "BoolRect", f => f.SetProperties(Library("BoolRect"), BoolRect(), InsertAs.rectangle, new SizeF(40, 20)));
                Menu(editor, "Блоки", "Вставить блок", "BoolRect");
                // Inserted as a rectangle, the corners (100; 100) and (160; 130) make the block 60
                // by 30.
                Type(editor, "100; 100", "160; 130");
                RectangleParameterizedBlock rect = (RectangleParameterizedBlock)Last(editor);
                Assert.Equal(new SizeF(60, 30), rect.Size);
                // BoolRect has run: an input without a value has bad quality.
                Assert.Equal(BAD.ToArgb(), Fill(rect).ToArgb());

                Menu(editor, "Рисование", "Прямоугольник");
                Type(editor, "0; 50", "10; 60");
                // The source is compiled from text; its Execute copies the first property into the
                // width of the block's first part.
                CSCode source = new CSCode
                {
                    Assemblies = new[] { "System.dll", "System.Drawing.dll" }, NamespaceName = "Test", ClassName = "Width",
                    Code = "using weldeMex.drasaVo; namespace Test { public class Width : IParameterizator { public void Execute(ParameterizedBlock block, Draft draft) { ((ksRectangle)block[0]).Width = ((PropertyInt32)block.Properties[0]).Value; } } }"
                };
                // Inserted as a plain block with one int property of 200, so after a single point
                // the drawn 10 by 10 rectangle becomes 200 wide.
                Define(editor, "Width", f => f.SetProperties(source, new drasaVo.Properties { new PropertyInt32 { Value = 200 } }, InsertAs.block, SizeF.Empty));
                Menu(editor, "Блоки", "Вставить блок", "Width");
                Type(editor, "300; 0");
                ParameterizedBlock block = (ParameterizedBlock)Last(editor);
                Assert.IsNotType<RectangleParameterizedBlock>(block);
                Assert.Equal(200f, ((ksRectangle)block[0]).Width);

                // A class that is no IParameterizator is refused with the form's message.
                using (ParameterizedBlockForm form = new ParameterizedBlockForm(editor))
                {
                    // Set up on a form directly instead of through the menu, so that the exception
                    // from CreateCode can be caught.
                    form.SetProperties(new CSCode { NamespaceName = "Test", ClassName = "Plain", Code = "namespace Test { public class Plain { } }" }, null, InsertAs.block, SizeF.Empty);
                    Assert.Equal("Не реализован интерфейс IParameterizator", Assert.Throws<Exception>(() => form.CreateCode()).Message);
                }
            }
        }

        [Fact]
        public void DefinesATextIndicatorThatShowsNoTextForABadValue()
        {
            using (MnemoEditor editor = Editor())
            using (WhenShown<TextForm>(text => { text.textBox1.Text = "12.5"; text.DialogResult = DialogResult.OK; }))
            {
                // The text command opens a TextForm, which the timer above answers with "12.5".
                Menu(editor, "Рисование", "Текст");
                Type(editor, "0; 0", "60; 20");
                // FloatLabel: the input, font, format, then the texts of bad quality, fault and repair, left empty.
                drasaVo.Properties p = Inputs(new PropertySingle());
                // After the eight input rows come a font, a format and three strings.
                p.Add(new PropertyFont { Value = new Font(FontFamily.GenericSansSerif, 10) });
                p.Add(new PropertyFormat());
                for (int i = 0; i < 3; i++)
                    p.Add(new PropertyString());
                Define(editor, "FloatLabel", f => f.SetProperties(Library("FloatLabel"), p, InsertAs.block, SizeF.Empty));
                ParameterizedBlock block = (ParameterizedBlock)Last(editor);
                // With no bound value the indicator leaves the text empty instead of the typed
                // "12.5".
                Assert.Equal("", ((MultiString)block[0]).Text);
                // The block is drawn with its empty text (Mono's GDI+ crashed adding an empty path).
                editor.DraftEdit.NeedsRefresh = true;
                editor.DraftEdit.Control.Refresh();
            }
        }

        [Fact]
        public void BindsTagsAndDictionaryWordsDraggedOntoFittingInputs()
        {
            // Written in code page 1251: one section with one word.
            string dictionary = Path.Combine(Path.GetTempPath(), "Насосы.txt");
            File.WriteAllLines(dictionary, new[] { "[Насосы]", "Н1=Главный насос" }, System.Text.Encoding.GetEncoding(1251));
            using (MnemoEditor editor = Editor())
            {
                // Mixed at x 0 and Two at x 100, each 40 by 20, so drops at y 10 land inside them.
                ParameterizedBlock mixed = Put(editor, "Mixed", Inputs(new PropertyBool(), new PropertySingle()), null, 0);
                ParameterizedBlock two = Put(editor, "Two", Inputs(new PropertySingle(), new PropertySingle()), null, 100);
                Menu(editor, "Вид", "Данные", "Точки измерения");
                DataBrowser points = editor.OwnedForms.OfType<DataBrowser>().Single();
                Assert.True(points.Visible);
                // Children follow the order the items were written: the bool tag first, the float
                // tag second.
                ksNode pump = points.Tree.Nodes[0].Children[0], temperature = points.Tree.Nodes[0].Children[1];

                // Only the second input of Mixed takes a float tag.
                Assert.True(Drop(editor, points, temperature, new PointF(0, 10)));
                Assert.Equal(new[] { "OpcUdp", "(3) Котёл", "(40961) Температура" }, Link(mixed, 1));
                Assert.Equal(new[] { "", "", "" }, Link(mixed, 0));
                Assert.Same(mixed, editor.DraftEdit.Selection[0]);
                // A bool tag fits no input of Two.
                Assert.False(Drop(editor, points, pump, new PointF(100, 10)));
                // Both inputs of Two fit: the menu asks which.
                Assert.True(Drop(editor, points, temperature, new PointF(100, 10)));
                // With two fitting inputs the drop opens a menu: one item per input, a separator
                // without text, and a cancel item.
                ContextMenuStrip menu = (ContextMenuStrip)Field(editor, "_dropMenu");
                Assert.Equal(new[] { "Значение", "Значение", "", "Отмена" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text ?? ""));
                // Picking the second item binds input 1 of Two and leaves input 0 empty.
                menu.Items[1].PerformClick();
                Assert.Equal(new[] { "", "", "" }, Link(two, 0));
                Assert.Equal("(40961) Температура", Link(two, 1)[2]);

                // A dictionary word fits any input.
                editor.GetType().GetMethod("dictionary_Click", ANY).Invoke(editor, new object[] { new ToolStripMenuItem { Tag = dictionary }, EventArgs.Empty });
                // The private handler, given the file path in the item's Tag, opens a
                // DictionaryForm.
                DictionaryForm words = editor.OwnedForms.OfType<DictionaryForm>().Single();
                Assert.True(Drop(editor, words, words._tree.Nodes[0].Children[0], new PointF(0, 10)));
                // Item 0 binds the word to Mixed's first input, the bool one that the float tag
                // could not take.
                menu.Items[0].PerformClick();
                // A word is stored with the section as path and section/word as parameter.
                Assert.Equal(new[] { "DICTIONARY", "Насосы", "Насосы/Н1" }, Link(mixed, 0));

                Menu(editor, "Вид", "Показывать привязку индикаторов");
                MethodInfo label = editor.GetType().GetMethod("GetInputAttachment", ANY);
                // The label joins protocol, path and parameter with slashes; an unbound input
                // shows three question marks.
                Assert.Equal("Вход: OpcUdp/(3) Котёл/(40961) Температура", label.Invoke(editor, new object[] { mixed, 1 }));
                Assert.Equal("Вход: ???/???/???", label.Invoke(editor, new object[] { two, 0 }));

                // The properties window groups each input's rows under its own node; no input row stays flat.
                editor.DraftEdit.Selection.Select(two);
                // F3 opens the properties window for the selection.
                editor.KeyboardInput.KeyDown(null, new KeyEventArgs(Keys.F3));
                ksNode root = ((ksTree)Field(editor.SelectedForm, "_tree")).Nodes[0];
                Assert.Equal(new[] { "ВХОД 1", "ВХОД 2" }, root.Children.Cast<ksNode>().Where(n => n.Text.StartsWith("ВХОД")).Select(n => n.Text));
                // Two inputs of eight rows make the first 16 properties input rows; none of them
                // may be a visible direct child of the root.
                Assert.DoesNotContain(root.Children.Cast<ksNode>(), n => n.Visible && n.Data is Property && two.Properties.IndexOf((Property)n.Data) < 16);
            }
            File.Delete(dictionary);
        }

        [Fact]
        public void PreviewShowsTheBoundBlockFollowingArrivingValues()
        {
            // The preview target; its port matches the packets sent below.
            MnemoViewer viewer = Viewer(46131);
            using (MnemoEditor editor = Editor(viewer))
            {
                drasaVo.Properties p = BoolRect();
                ((PropertyString)p[0]).Value = "OpcUdp";
                ((PropertyString)p[1]).Value = "(3) Котёл";
                ((PropertyString)p[2]).Value = "(7) Насос";
                Put(editor, "BoolRect", p, Library("BoolRect"), 0);
                // Opens the drawing in the viewer as a new document, whose draft is watched below.
                Menu(editor, "Вид", "Просмотр");
                Assert.True(viewer.Visible);
                MnemoView view = (MnemoView)viewer.Documents.Last();
                ParameterizedBlock block = view.Draft.GetParamBlocks()[0];
                using (UdpClient sender = new UdpClient())
                    foreach (bool value in new[] { true, false })
                    {
                        // Each value is sent in its own packet, and the next is sent only after
                        // the fill has followed the previous one.
                        MemoryStream ms = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(ms);
                        // The packet carries the ids 3 and 7 the block is bound to, then the value
                        // and a time; it is compressed with Zip.zip and sent to the loopback
                        // address.
                        w.Write((byte)5); w.Write((byte)3); w.Write((ushort)1);
                        w.Write((ushort)7); w.Write(value); w.Write((ushort)192); w.Write(DateTime.Now.ToBinary());
                        byte[] packet = Zip.zip(ms.ToArray());
                        sender.Send(packet, packet.Length, "127.0.0.1", 46131);
                        // true must turn the fill ON, then false OFF, each within the polling
                        // limit of Until.
                        Assert.True(Until(() => Fill(block).ToArgb() == (value ? ON : OFF).ToArgb()));
                    }
            }
        }

        [Fact]
        public void SavesBindingsToAnOcvFileAndToAMnemoStorage()
        {
            // A directory unique to each run keeps files from other runs apart.
            string dir = Path.Combine(Path.GetTempPath(), "mnemoedit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "Котельная.ocv");
            using (MnemoEditor editor = Editor())
            {
                ParameterizedBlock block = Put(editor, "BoolRect", BoolRect(), Library("BoolRect"), 0);
                Menu(editor, "Вид", "Данные", "Точки измерения");
                DataBrowser points = editor.OwnedForms.OfType<DataBrowser>().Single();
                // The bool tag goes onto BoolRect's only input.
                Assert.True(Drop(editor, points, points.Tree.Nodes[0].Children[0], new PointF(0, 10)));
                editor.DraftEdit.Draft.FileName = file;
                Menu(editor, "Файл", "Сохранить");
            }
            // Reopening from the file must give back the three link strings the drop wrote.
            string[] bound = { "OpcUdp", "(3) Котёл", "(7) Насос" };
            using (MnemoEditor opened = new MnemoEditor(new[] { file }))
                Assert.Equal(bound, Link((ParameterizedBlock)Last(opened), 0));

            // Into the storage as MnemoStorageForm adds a file, and back from it as the viewer opens a stored draft.
            FileMnemoStorageController storage = new FileMnemoStorageController(Path.Combine(dir, "storage"));
            // Creates the storage under the test directory before anything is saved into it.
            storage.createDB();
            // The draft entry holds the saved file's bytes under a free id.
            MnemoStorageDraftData stored = new MnemoStorageDraftData { id = storage.getFreeDraftID(), name = file, time = DateTime.Now, bytes = File.ReadAllBytes(file) };
            // The storage tree: one draft node (name, type, flags, time, id, path).
            MemoryStream structure = new MemoryStream();
            BinaryWriter w = new BinaryWriter(structure);
            w.Write(1); w.Write("Котельная.ocv"); w.Write(19); w.Write(0); w.Write((ulong)DateTime.Now.ToBinary()); w.Write(stored.id); w.Write("");
            // The tree, the draft list and the user name go into one save call.
            storage.save("оператор", "", structure.ToArray(), new[] { stored }, false);
            MnemoStorageDraftData read = new MnemoStorageDraftData { id = stored.id };
            // A fresh entry with only the id set is filled by getDraft from the storage.
            storage.getDraft(read);
            MnemoViewer viewer = Viewer(46132);
            viewer.Show();
            viewer.Open(read);
            MnemoView view = (MnemoView)viewer.Documents.Last();
            Assert.Equal(bound, Link(view.Draft.GetParamBlocks()[0], 0));
            // The viewer turns the bound path and parameter into a single UDP input with server 3
            // and id 7.
            Assert.Equal("3:7", view._udpInputs.Single().ServerID + ":" + view._udpInputs.Single().ID);
            // Disposed explicitly, as it is not in a using block, before the directory is removed.
            viewer.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void InsertsADrawingExplodesABlockAndRunsTheDrawingsLua()
        {
            string file = Path.Combine(Path.GetTempPath(), "mnemoedit-" + Guid.NewGuid().ToString("N") + ".ocv");
            // The second drawing has one layer, a block definition "valve" with a rectangle and a
            // circle at (5; 3), a reference to it, and a circle with the ID "lamp".
            Draft other = new Draft();
            other.Layers.Add(new Layer { Name = "0" });
            BlockSpecification valve = new BlockSpecification { ID = "valve" };
            valve.Add(new ksRectangle { Width = 10, Height = 6 });
            valve.Add(new Circle { Location = new PointF(5, 3), Radius = 2 });
            other.Blocks.Add(valve);
            other.Layers[0].Add(valve.CreateBlock(other));
            other.Layers[0].Add(new Circle { ID = "lamp", Location = new PointF(40, 40), Radius = 5 });
            other.Events = new DraftEvents(other);
            // The key-press Lua code refers to the circle by its ID and sets its radius when 'r'
            // is pressed.
            other.Events.OnKeyPress = new DraftEvent { Enabled = true, LuaCode = new LuaCode { Code = "if key == 'r' then lamp.Radius = 30 end" } };
            other.Save(file);

            using (MnemoEditor editor = new MnemoEditor(new[] { file }))
            {
                editor.Show();
                // Opened from a file, the editor has no project points to show.
                Menu(editor, "Вид", "Данные", "Точки измерения");
                Assert.Empty(editor.OwnedForms.OfType<DataBrowser>());
                Layer layer = editor.DraftEdit.Draft.Layers[0];
                // Index 1 is the lamp circle, added after the valve reference.
                editor.KeyboardInput.Panel_KeyPress(null, new KeyPressEventArgs('r'));
                Assert.Equal(30f, ((Circle)layer[1]).Radius);

                // "Файл" → "Вставить файл..." with the same drawing picked, put at (100; 100).
                editor.DoCommand(new InsertFileCommand(editor.DraftEdit) { Draft = new Draft(file) });
                // The typed point (100; 100) is where the inserted drawing goes.
                Type(editor, "100; 100");
                // The layer grows from two entities to four, the first new one being a block at
                // the insert point; the draft still has one block definition.
                Assert.Equal(4, layer.Count);
                Block inserted = (Block)layer[2];
                Assert.Equal(new PointF(100, 100), inserted.Location);
                Assert.Single(editor.DraftEdit.Draft.Blocks);

                editor.DraftEdit.Selection.Select(inserted);
                Menu(editor, "Правка", "Разбить блок");
                // Exploding removes the block and adds its parts, so four becomes five, and a
                // circle lands at (105; 103): the valve's (5; 3) shifted by the insert point.
                Assert.Equal(5, layer.Count);
                Assert.DoesNotContain(inserted, layer);
                Assert.Contains(layer, e => e is Circle && e.Location == new PointF(105, 103));
            }
            File.Delete(file);
        }
    }
}
