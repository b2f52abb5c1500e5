using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using weldeMex.drasaVo;
using weldeMex.drasaVoViewer;
using weldeMex.ksMnemoView;
using weldeMex.MacroCode;
using weldeMex.ProjectControl;
using Xunit;

namespace weldeMex.Tests
{
    /// <summary>.NET class of a draft event (loaded by NETAssemblyCode from this assembly's file).</summary>
    public class ClickMacro : IOnMouseClick
    {
        public static int Clicks;
        public void OnMouseClick(DraftView view, int button, float x, float y)
        {
            Clicks++;
            ((Circle)view.Draft.Layers[0][0]).Radius = 30;
        }
    }

    /// <summary>Mnemo viewer (module 19): diagrams from files, live values, requests, views, print, draft events.</summary>
    public class ViewerTests
    {
        const ushort TAG = 7;              // bool, slot 7 (type 0)
        static readonly Color ON = Color.Lime, OFF = Color.Gray, BAD = Color.Magenta, FAULT = Color.Red, REPAIR = Color.Blue;

        static string Temp(string ext)
        {
            return Path.Combine(Path.GetTempPath(), "viewer-" + Guid.NewGuid().ToString("N") + ext);
        }

        static void Input(drasaVo.Properties p, string protocol, string path, string param, Property value)
        {
            p.Add(new PropertyString { EngName = "INPUT", Value = protocol });
            p.Add(new PropertyString { Value = path });
            p.Add(new PropertyString { Value = param });
            p.Add(value);
            p.Add(new PropertyInt32 { Value = 192 });
            p.Add(new PropertyDateTime { Value = DateTime.Now });
            p.Add(new PropertyBool());
            p.Add(new PropertyBool());
        }

        /// <summary>An .ocv file: a BoolRect (IndicatorsLibrary) bound to protocol/path/param, 40x20 at (10,10).</summary>
        static string BoolRectFile(string protocol, string path, string param)
        {
            drasaVo.Properties p = new drasaVo.Properties();
            Input(p, protocol, path, param, new PropertyBool());
            p.Add(new PropertySingle { Value = 40 });
            p.Add(new PropertySingle { Value = 20 });
            foreach (Color color in new[] { ON, OFF, BAD, FAULT, REPAIR })
                p.Add(new PropertyColor { Value = color });
            return Save(Spec("BoolRect", p, new ksRectangle()), null);
        }

        static ParameterizedBlockSpecification Spec(string className, drasaVo.Properties p, Entity entity)
        {
            ParameterizedBlockSpecification spec = new ParameterizedBlockSpecification { ID = className, Properties = p };
            spec.Code = new NETAssemblyCode { AssemblyName = "IndicatorsLibrary.dll", NamespaceName = "IndicatorsLibrary", ClassName = className };
            spec.Add(entity);
            return spec;
        }

        static string Save(ParameterizedBlockSpecification spec, Action<Draft, Layer> more)
        {
            Draft draft = new Draft { Size = new SizeF(100, 60) };
            Layer layer = new Layer { Name = "0" };
            draft.Layers.Add(layer);
            if (spec != null)
            {
                draft.Blocks.Add(spec);
                ParameterizedBlock block = (ParameterizedBlock)spec.CreateBlock(draft);
                block.Location = new PointF(10, 10);
                layer.Add(block);
            }
            if (more != null)
                more(draft, layer);
            string file = Temp(".ocv");
            draft.Save(file);
            return file;
        }

        /// <summary>The viewer built from its module config bytes (as Configurator.createForm(bytes, 19) does).</summary>
        static MnemoViewer Viewer(MnemoViewerData config, params NodeData[] tail)
        {
            config.refreshInterval = 1;
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("1.0");
            config.write(w);
            foreach (NodeData data in tail)
                data.write(w);
            MnemoViewer viewer = new MnemoViewer(new BinaryReader(new MemoryStream(ms.ToArray())));
            viewer.Show();
            return viewer;
        }

        static MnemoView Open(MnemoViewer viewer, string file)
        {
            viewer.Open(file);
            return (MnemoView)viewer.Documents.Last();
        }

        static bool Until(Func<bool> done, int ms = 5000)
        {
            for (int t = 0; t < ms; t += 20)
            {
                Application.DoEvents();
                if (done())
                    return true;
                Thread.Sleep(20);
            }
            return done();
        }

        static Color Fill(MnemoView view)
        {
            return ((SolidBackground)((ksRectangle)view.Draft.GetParamBlocks()[0][0]).Background).Color;
        }

        static byte[] Packet(byte device, bool value, ushort quality)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)5); w.Write(device); w.Write((ushort)1);
            w.Write(TAG); w.Write(value); w.Write(quality); w.Write(DateTime.Now.ToBinary());
            return Zip.zip(ms.ToArray());
        }

        [Fact]
        public void ArgFileFillsTheArgumentsOfEveryInput()
        {
            drasaVo.Properties p = new drasaVo.Properties();
            Input(p, "%1", "%2", "%3", new PropertyBool());
            Input(p, "OpcUdp", "%4", "%5", new PropertyBool());
            string ocv = Save(Spec("Nothing", p, new ksRectangle()), null);
            string arg = Temp(".arg");
            File.WriteAllText(arg, Path.GetFileName(ocv) + " OpcUdp \"(3) Котёл\" (7) (4) (12)", System.Text.Encoding.GetEncoding(1251));

            MnemoViewer viewer = Viewer(new MnemoViewerData { udpPort = 46101 });
            MnemoView view = Open(viewer, arg);
            Assert.Equal(Path.GetFileNameWithoutExtension(arg), view.Name);
            Assert.Equal(new[] { "OpcUdp", "(3) Котёл", "(7)", "OpcUdp", "(4)", "(12)" },
                new[] { 0, 1, 2, 8, 9, 10 }.Select(i => ((PropertyString)view.Draft.GetParamBlocks()[0].Properties[i]).Value));
            Assert.Equal(new[] { "3:7", "4:12" }, view._udpInputs.Select(i => i.ServerID + ":" + i.ID));
            viewer.Close();
            File.Delete(ocv);
            File.Delete(arg);
        }

        [Fact]
        public void BoolRectFollowsUdpValuesQualityFaultRepairAndTheLampBlinks()
        {
            MnemoViewer viewer = Viewer(new MnemoViewerData { udpPort = 46111, broadcast = false });
            string ocv = BoolRectFile("OpcUdp", "(3) Котёл", "(" + TAG + ") Насос");
            MnemoView view = Open(viewer, ocv);
            Assert.Equal(OFF.ToArgb(), Fill(view).ToArgb());
            Bitmap lamp = (Bitmap)typeof(MnemoViewer).GetField("bullet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewer);
            using (UdpClient sender = new UdpClient())
            {
                byte[] on = Packet(3, true, 192);
                sender.Send(on, on.Length, "127.0.0.1", 46111);
                Assert.True(Until(() => lamp != typeof(MnemoViewer).GetField("bullet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewer)));
                Assert.True(Until(() => Fill(view).ToArgb() == ON.ToArgb()));
                byte[] off = Packet(3, false, 192);
                sender.Send(off, off.Length, "127.0.0.1", 46111);
                Assert.True(Until(() => Fill(view).ToArgb() == OFF.ToArgb()));
                byte[] bad = Packet(3, false, 0);
                sender.Send(bad, bad.Length, "127.0.0.1", 46111);
                Assert.True(Until(() => Fill(view).ToArgb() == BAD.ToArgb()));
            }
            FaultRepairItemState state = new FaultRepairItemState { device = 3, id = TAG, state = FaultRepairState.Fault };
            FaultRepair.Instance._items = new FaultRepairItems { items = new[] { state } };
            Assert.True(Until(() => Fill(view).ToArgb() == FAULT.ToArgb()));
            state.state = FaultRepairState.Repair;
            Assert.True(Until(() => Fill(view).ToArgb() == REPAIR.ToArgb()));
            FaultRepair.Instance._items = null;
            viewer.Close();
            File.Delete(ocv);
        }
    }
}
