/*
 * Round-trip and behavior tests for the drawing model. Entities are built in memory, then saved
 * and reread as an .ocv file or a byte array, imported from DXF text, rendered to a PNG, or driven
 * by indicator algorithms, a compiled C# macro or a Lua script, and their state is checked
 * afterwards. Shared helpers build a draft with one layer and a fixed closed polyline that several
 * tests reuse. Tests that need a file write to a temporary path named by a fresh GUID and delete
 * it after reading. The indicator tests depend on a fixed property order, which the algorithms
 * read by index.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using weldeMex.drasaVo;
using weldeMex.MacroCode;
using Xunit;

namespace weldeMex.Tests
{
    public class DrawingTests
    {
        static string TempFile(string ext)
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call yields a new name
            // and files from different tests never collide.
            return Path.Combine(Path.GetTempPath(), "drawing-" + Guid.NewGuid().ToString("N") + ext);
        }

        /// <summary>
        /// The layer is handed back through the out parameter so callers can add entities straight
        /// to it without looking it up in draft.Layers.
        /// </summary>
        static Draft NewDraft(out Layer layer)
        {
            Draft draft = new Draft();
            layer = new Layer { Name = "Схема" };
            draft.Layers.Add(layer);
            return draft;
        }

        static Pline NewPline()
        {
            // Location is the first vertex, so the two segments below give three vertexes
            // (20,100), (80,100) and (80,140). Once closed, the polyline has three segments whose
            // bulges are 1, 0 and 0. A bulge of 1 on the first segment draws a half circle of
            // radius 30 around (50,100).
            Pline pline = new Pline { Location = new PointF(20, 100) };
            pline.AddSegment(new PointF(80, 100), 0, 0, 1f); // полуокружность
            pline.AddSegment(new PointF(80, 140), 0, 0, 0);
            pline.Closed = true;
            return pline;
        }

        [Fact]
        public void OcvFileKeepsEntitiesOfEveryKind()
        {
            Layer layer;
            // The block specification must be in draft.Blocks so that, after reading, the block
            // can be matched back to it by its ID "valve".
            Draft draft = NewDraft(out layer);
            BlockSpecification spec = new BlockSpecification { ID = "valve" };
            spec.Add(new ksRectangle { Width = 10, Height = 6 });
            spec.Add(new Line(new[] { new PointF(0, 0), new PointF(10, 6) }, false));
            draft.Blocks.Add(spec);
            Block block = spec.CreateBlock(draft);
            block.Location = new PointF(200, 40);
            block.Angle = 30;
            layer.Add(new Line(new[] { new PointF(10, 10), new PointF(100, 20), new PointF(120, 60) }, false)
                { ID = "pipe", Foreground = new PenForeground { Color = Color.FromArgb(200, 0, 0), Width = 2 } });
            layer.Add(NewPline());
            layer.Add(new Circle { Location = new PointF(150, 60), Radius = 25, Background = new SolidBackground(Color.FromArgb(255, 255, 0)) });
            layer.Add(new StringEntity { Location = new PointF(10, 170), Text = "Насос №1", Font = new Font("DejaVu Sans", 12, FontStyle.Bold) });
            layer.Add(block);
            layer.Add(new Circle { Radius = 10, Background = new PathGradientBackground { CenterColor = Color.FromArgb(0, 0, 0),
                SurroundColors = new[] { Color.FromArgb(255, 0, 0), Color.FromArgb(0, 255, 0), Color.FromArgb(0, 0, 255) } } });
            layer.Add(new StringEntity { Location = new PointF(10, 190), Text = "Зеркально", Font = new Font("DejaVu Sans", 12), Mirrored = true });

            string file = TempFile(".ocv");
            // The write and read go through a real file, so every entity kind below must survive
            // serialization, including gradient backgrounds, fonts and the mirrored flag.
            draft.Save(file);
            Draft read = new Draft(file);
            File.Delete(file);

            Layer readLayer = read.Layers[0];
            Assert.Equal("Схема", readLayer.Name);
            // Seven entities were added in order, and each is compared with its read copy by
            // position. The failure message is the type name, so a failing kind is easy to spot.
            Assert.Equal(7, readLayer.Count);
            for (int i = 0; i < 7; i++)
                Assert.True(layer[i].IsEqual(readLayer[i]), readLayer[i].GetType().Name);
            Pline pline = (Pline)readLayer[1];
            Assert.True(pline.Closed);
            // A closed three-vertex polyline has three segments, so three bulges must come back,
            // with only the first one nonzero.
            Assert.Equal(new float[] { 1f, 0, 0 }, pline.SegmentBulges);
            Block readBlock = (Block)readLayer[4];
            Assert.Equal(2, readBlock.Specification.Count);
            // Assert.Same checks that the read block refers to the very specification object
            // stored in the read draft's block list.
            Assert.Same(read.Blocks.Find("valve"), readBlock.Specification);
        }

        [Fact]
        public void PlineKeepsSegmentDataInStepWithItsVertexes()
        {
            Pline closed = NewPline();
            // Index 2 is the closing segment from (80,140) back to (20,100).
            closed.SegmentBulges[2] = 0.5f; // замыкающий сегмент - дуга
            closed.Add(new PointF(20, 140));
            // Adding a fourth vertex inserts a new straight segment before the closing one. The
            // closing segment keeps its 0.5 bulge and moves to index 3, so the list grows from
            // {1,0,0,0.5} to {1,0,0,0,0.5} minus the inserted zero, giving {1,0,0,0.5}.
            Assert.Equal(new float[] { 1f, 0, 0, 0.5f }, closed.SegmentBulges);
            closed.Clear();
            closed.Add(new PointF(80, 100));
            // After Clear and a single Add, the per-segment lists must still have one entry per
            // segment, whatever that count is.
            Assert.Equal(closed.SegmentCount, closed.SegmentBulges.Count);

            Pline open = new Pline();
            open.AddSegment(new PointF(10, 0), 2, 3, 0);
            open.Insert(open.Count, new PointF(20, 0));
            // Inserting a vertex at the end of an open polyline adds a second start width. The
            // test expects it to be 3, the fourth argument given to AddSegment, and not 0.
            Assert.Equal(new float[] { 2, 3 }, open.SegmentStartWidths);

            using (Bitmap bitmap = new Bitmap(10, 10))
            using (Graphics graphics = Graphics.FromImage(bitmap))
                new Pline().Render(graphics, null); // только начальная точка
        }

        [Fact]
        public void DraftViewKeepsTheOffsetItIsGiven()
        {
            Layer layer;
            using (System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel { Size = new Size(200, 150) })
            using (DraftView view = new DraftView(panel))
            {
                view.Draft = NewDraft(out layer);
                // The setter must keep the offset exactly as given, without clamping it or
                // recentering it to the 200×150 panel.
                view.Offset = new PointF(100, 50);
                Assert.Equal(new PointF(100, 50), view.Offset);
            }
        }

        [Fact]
        public void DxfImportPutsEntitiesOnTheirLayers()
        {
            // DXF group codes come in pairs: 0 entity type, 2 name, 8 layer, 10/20 first point,
            // 11/21 second point, 40 radius or height, 50/51 arc angles, 62 color number, 70
            // flags, 42 bulge and 1 text. Layer "Трубы" has color 1, red in the DXF palette. The
            // LWPOLYLINE has flag 1, so it is closed, and bulge 1 on its first vertex.
            string dxf = string.Join("\n",
                "0", "SECTION", "2", "TABLES", "0", "TABLE", "2", "LAYER",
                "0", "LAYER", "2", "0", "70", "0", "62", "7",
                "0", "LAYER", "2", "Трубы", "70", "0", "62", "1",
                "0", "ENDTAB", "0", "ENDSEC",
                "0", "SECTION", "2", "BLOCKS",
                "0", "BLOCK", "2", "B1", "0", "LINE", "8", "0", "10", "0", "20", "0", "11", "5", "21", "5",
                "0", "HATCH", "8", "0", "10", "0", "20", "0", "2", "SOLID", "70", "1", // an unread entity's code 2 names no block
                "0", "ENDBLK", "0", "ENDSEC",
                "0", "SECTION", "2", "ENTITIES",
                "0", "LINE", "8", "Трубы", "10", "0", "20", "0", "11", "100", "21", "50",
                "0", "CIRCLE", "8", "0", "10", "50", "20", "50", "40", "10",
                "0", "ARC", "8", "Трубы", "10", "20", "20", "20", "40", "5", "50", "0", "51", "90",
                "0", "TEXT", "8", "0", "10", "10", "20", "80", "40", "5", "1", "T1",
                "0", "LWPOLYLINE", "8", "Трубы", "70", "1", "10", "0", "20", "0", "42", "1", "10", "10", "20", "0", "10", "10", "20", "10",
                "0", "INSERT", "8", "0", "2", "B1", "10", "30", "20", "30",
                "0", "ENDSEC", "0", "EOF");
            string file = TempFile(".dxf");
            // Code page 1251 stores the Cyrillic layer name as single bytes, and the reader has to
            // decode it back to the same string.
            File.WriteAllText(file, dxf, System.Text.Encoding.GetEncoding(1251));
            // Invariant number format makes values such as "10" and "90" parse the same on any
            // machine culture.
            Draft draft = new DXFreader(CultureInfo.InvariantCulture.NumberFormat).openDXF(file);
            File.Delete(file);

            // Only the two layers in the LAYER table are expected; entities on layer "0" must not
            // create a third.
            Assert.Equal(2, draft.Layers.Count);
            Layer layer0 = draft.Layers.Find("0"), pipes = draft.Layers.Find("Трубы");
            Assert.Equal(Color.Red, pipes.Color);
            // Entities keep their file order within each layer: LINE, ARC and LWPOLYLINE go to
            // "Трубы", and CIRCLE, TEXT and INSERT go to "0".
            Assert.Equal(new[] { typeof(Line), typeof(Arc), typeof(Pline) }, new[] { pipes[0].GetType(), pipes[1].GetType(), pipes[2].GetType() });
            Assert.Equal(new[] { typeof(Circle), typeof(StringEntity), typeof(Block) }, new[] { layer0[0].GetType(), layer0[1].GetType(), layer0[2].GetType() });
            Assert.Equal(2, ((Line)pipes[0]).Count);
            Assert.Equal(10f, ((Circle)layer0[0]).Radius);
            Assert.Equal("T1", ((StringEntity)layer0[1]).Text);
            Pline pline = (Pline)pipes[2];
            Assert.True(pline.Closed);
            Assert.NotEqual(0f, pline.SegmentBulges[0]);
            // B1 must still be found by name even though the HATCH inside it carries its own group
            // 2 value.
            Assert.NotNull(draft.Blocks.Find("B1"));
            Assert.Same(draft.Blocks.Find("B1"), ((Block)layer0[2]).Specification);
        }

        [Fact]
        public void DraftRendersItsShapesToABitmap()
        {
            Layer layer;
            Draft draft = NewDraft(out layer);
            draft.Size = new SizeF(200, 160);
            layer.Add(new Line(new[] { new PointF(10, 10), new PointF(190, 10) }, false) { Foreground = new PenForeground { Color = Color.Blue, Width = 3 } });
            layer.Add(new Circle { Location = new PointF(150, 80), Radius = 30, Background = new SolidBackground(Color.Yellow), Foreground = new PenForeground { Color = Color.Black, Width = 1 } });
            layer.Add(NewPline());
            layer.Add(new Polygon(new[] { new PointF(110, 120), new PointF(190, 120), new PointF(150, 155) }) { Background = new SolidBackground(Color.Green) });

            string file = TempFile(".png");
            // Width 200, height 160, scale 1 and an empty offset make bitmap pixels equal drawing
            // coordinates, so the points below can be read straight off the shapes.
            draft.SaveAsBitmap(file, 200, 160, 1, PointF.Empty);
            using (Bitmap bitmap = new Bitmap(file))
            {
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(100, 10).ToArgb());
                // (150,80) is the center of the radius-30 circle, so it shows the yellow fill and
                // not the black outline.
                Assert.Equal(Color.Yellow.ToArgb(), bitmap.GetPixel(150, 80).ToArgb());
                // At y=130 the triangle with corners (110,120), (190,120) and (150,155) spans
                // roughly x 116 to 184, so (150,130) lies inside its green fill.
                Assert.Equal(Color.Green.ToArgb(), bitmap.GetPixel(150, 130).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(80, 120).ToArgb()); // правая сторона полилинии
                // (100,60) is clear of every shape: the circle spans x 120 to 180, and the
                // polyline's half circle stays within x 20 to 80. The pixel is expected to be
                // white.
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(100, 60).ToArgb());
            }
            File.Delete(file);
        }

        // Входные свойства индикатора (MnemoIndicator): протокол, путь, параметр, значение,
        // качество, время, авария, ремонт; дальше - свои настройки индикатора.
        static drasaVo.Properties InputProperties(Property value)
        {
            drasaVo.Properties properties = new drasaVo.Properties();
            properties.Add(new PropertyString { EngName = "INPUT" });
            properties.Add(new PropertyString());
            properties.Add(new PropertyString());
            properties.Add(value);
            // With quality 192 the indicators below show their value. Setting it to 0 later
            // switches them to their fallback display.
            properties.Add(new PropertyInt32 { Value = 192 });
            properties.Add(new PropertyDateTime { Value = DateTime.Now });
            properties.Add(new PropertyBool());
            properties.Add(new PropertyBool());
            return properties;
        }

        static ParameterizedBlockSpecification IndicatorSpec(string id, string className, drasaVo.Properties properties, Entity entity)
        {
            // The algorithm is named by assembly, namespace and class, so the viewer has to locate
            // and load the class by name after the draft is reopened.
            ParameterizedBlockSpecification spec = new ParameterizedBlockSpecification { ID = id, Properties = properties };
            spec.Code = new NETAssemblyCode { AssemblyName = "IndicatorsLibrary.dll", NamespaceName = "IndicatorsLibrary", ClassName = className };
            spec.Add(entity);
            return spec;
        }

        [Fact]
        public void IndicatorsFromTheLibraryChangeTheirBlocks()
        {
            Layer layer;
            Draft draft = NewDraft(out layer);
            drasaVo.Properties rect = InputProperties(new PropertyBool());
            // Indexes 8 and 9 are the rectangle's width and height, and the colors fill indexes 10
            // to 14. The test shows the first color is used for true, the second for false and the
            // third for bad quality.
            rect.Add(new PropertySingle { Value = 40 });
            rect.Add(new PropertySingle { Value = 20 });
            foreach (Color color in new[] { Color.Lime, Color.Gray, Color.Magenta, Color.Red, Color.Blue })
                rect.Add(new PropertyColor { Value = color });
            drasaVo.Properties label = InputProperties(new PropertySingle());
            label.Add(new PropertyFont { Value = new Font("DejaVu Serif", 14) });
            // Index 8 is the font and index 9 the number format. The three strings at indexes 10
            // to 12 are the texts the label shows in place of the value; "???" is the one used for
            // bad quality.
            label.Add(new PropertyFormat { Value = ".00" });
            foreach (string text in new[] { "???", "авария", "ремонт" })
                label.Add(new PropertyString { Value = text });
            ParameterizedBlockSpecification rectSpec = IndicatorSpec("rect", "BoolRect", rect, new ksRectangle());
            ParameterizedBlockSpecification labelSpec = IndicatorSpec("label", "FloatLabel", label, new StringEntity { Font = new Font("DejaVu Sans", 10) });
            draft.Blocks.Add(rectSpec);
            draft.Blocks.Add(labelSpec);
            layer.Add(rectSpec.CreateBlock(draft));
            layer.Add(labelSpec.CreateBlock(draft));

            // Как в просмотрщике: чертёж открывается из байтов файла, алгоритм ищется по имени сборки.
            Draft viewed = new Draft();
            // Reopening from ToBytes gives fresh entity objects, so the assertions below look only
            // at the viewed copy.
            viewed.Open(draft.ToBytes());
            ParameterizedBlock[] blocks = viewed.GetParamBlocks();
            ParameterizedBlock boolRect = blocks[0], floatLabel = blocks[1];
            Assert.IsType<NETAssemblyCode>(((ParameterizedBlockSpecification)boolRect.Specification).Code);
            Assert.NotNull(((NETAssemblyCode)((ParameterizedBlockSpecification)boolRect.Specification).Code).Code);
            ksRectangle rectangle = (ksRectangle)boolRect[0];
            StringEntity text1 = (StringEntity)floatLabel[0];
            // No Parameterize call has run yet, but the size and the false color are already
            // applied, so opening the draft or GetParamBlocks has already run each algorithm once.
            Assert.Equal(new SizeF(40, 20), rectangle.Size);
            Assert.Equal(Color.Gray.ToArgb(), ((SolidBackground)rectangle.Background).Color.ToArgb());

            ((PropertyBool)boolRect.Properties[3]).Value = true;
            ((PropertySingle)floatLabel.Properties[3]).Value = 12.5f;
            // The same entity objects are updated in place, which is why rectangle and text1,
            // taken before this call, show the new state.
            viewed.Parameterize(blocks);
            Assert.Equal(Color.Lime.ToArgb(), ((SolidBackground)rectangle.Background).Color.ToArgb());
            // The expected text is built with the current culture, so the test holds whatever the
            // decimal separator is.
            Assert.Equal(12.5f.ToString("F2"), text1.Text);
            // The font property replaces the entity's own 10-point font, including its family.
            Assert.Equal("DejaVu Serif", text1.Font.FontFamily.Name);

            ((PropertySingle)floatLabel.Properties[3]).Value = 7;
            viewed.Parameterize(blocks);
            // A second run rewrites the text from the new value, 7 becomes "7.00" in a culture
            // that uses a period, so earlier results are not cached.
            Assert.Equal(7f.ToString("F2"), text1.Text);

            ((PropertyInt32)boolRect.Properties[4]).Value = 0;
            ((PropertyInt32)floatLabel.Properties[4]).Value = 0;
            viewed.Parameterize(blocks);
            Assert.Equal(Color.Magenta.ToArgb(), ((SolidBackground)rectangle.Background).Color.ToArgb());
            // Quality 0 overrides the value: the rectangle takes the third color and the label
            // shows its first text.
            Assert.Equal("???", text1.Text);
        }

        /// <summary>
        /// Source compiled at runtime. It sets the first child rectangle's width from the block's
        /// first property, so a value of 200 must show up as a width of 200.
        /// </summary>
        const string BlockAlgorithm = @"using System;
using weldeMex.drasaVo;
namespace Test
{
	public class BlockAlgorithm : IParameterizator
	{
		public void Execute(ParameterizedBlock block, Draft draft)
		{
			((ksRectangle)block[0]).Width = ((PropertyInt32)block.Properties[0]).Value;
		}
	}
}";

        [Fact]
        public void CSharpMacroIsCompiledAndRunsAsBlockAlgorithm()
        {
            // The listed assemblies are the references handed to the compiler together with the
            // source.
            CSCode code = new CSCode
            {
                Assemblies = new[] { "System.dll", "System.Drawing.dll" },
                NamespaceName = "Test",
                ClassName = "BlockAlgorithm",
                Code = BlockAlgorithm,
            };
            Layer layer;
            Draft draft = NewDraft(out layer);
            drasaVo.Properties properties = new drasaVo.Properties();
            properties.Add(new PropertyInt32 { Value = 200 });
            ParameterizedBlockSpecification spec = new ParameterizedBlockSpecification { ID = "cs", Code = code, Properties = properties };
            spec.Add(new ksRectangle { Width = 10, Height = 10 });
            draft.Blocks.Add(spec);
            layer.Add(spec.CreateBlock(draft));

            Draft viewed = new Draft();
            viewed.Open(draft.ToBytes());
            // Opening the draft from bytes already compiles and runs the macro, turning the width
            // from 10 into 200 with no explicit call.
            Assert.Equal(200f, ((ksRectangle)viewed.GetParamBlocks()[0][0]).Width);

            // With "Width ==" the line becomes a comparison used as a statement, which C# rejects,
            // so compilation must fail.
            code.Code = BlockAlgorithm.Replace("Width =", "Width ==");
            ArgumentException error = Assert.Throws<ArgumentException>(() => code.Compile());
            Assert.Contains("Ошибки компиляции", error.Message);
            // After a failed compile, MacroCode is left null so no earlier or partial result stays
            // in use.
            Assert.Null(code.MacroCode);
        }

        [Fact]
        public void LuaScriptChangesEntitiesFoundByID()
        {
            Layer layer;
            Draft draft = NewDraft(out layer);
            Line pipe = new Line(new[] { new PointF(0, 0), new PointF(10, 0) }, false) { ID = "pipe", Foreground = new PenForeground() };
            Circle lamp = new Circle { ID = "lamp", Radius = 5 }, pump = new Circle { ID = "насос-1", Radius = 5 };
            layer.Add(pipe);
            layer.Add(lamp);
            layer.Add(pump); // an ID that is no Lua name
            // Each entity with an ID is reachable as a Lua global of that name. Disposing the
            // interpreter at the end of the using block comes after the script has already changed
            // the shared entity objects.
            using (drasaVo.Lua lua = new drasaVo.Lua(draft))
                lua.ExecuteString(@"
pipe.Foreground.Color = Color.Red
pipe:Move(5, 5)
lamp.Radius = lamp.Radius * 3
lamp.Background = SolidBackground(Color.Green)
_G['насос-1'].Radius = 9
");
            Assert.Equal(Color.Red, ((PenForeground)pipe.Foreground).Color);
            // Move shifts every vertex by (5,5), so the end point (10,0) becomes (15,5).
            Assert.Equal(new PointF(15, 5), pipe[1]);
            // The script tripled the radius from 5, giving 15.
            Assert.Equal(15f, lamp.Radius);
            Assert.Equal(Color.Green, ((SolidBackground)lamp.Background).Color);
            Assert.Equal(9f, pump.Radius);
        }
    }
}
