/*
 * Drives the drawing editor end to end through the same entry points a user has: menu items found
 * by their visible texts, values typed into the command line and confirmed with Enter, key presses
 * and canvas clicks. Small static helpers turn each gesture into calls on the editor's menu strip,
 * KeyboardInput and MouseInput. Each test then inspects the draft's layers, the selection, the
 * undo history or the serialized bytes. Commands run in the order they are started, so later steps
 * depend on earlier ones having left the expected entity selected or the expected command
 * finished.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using weldeMex.drasaVo;
using weldeMex.drasaVoEditor;
using Xunit;

namespace weldeMex.Tests
{
    /// <summary>
    /// The drawing editor driven as a user would: menu items, typed command-line input, keys.
    /// Needs a display (Xvfb).
    /// </summary>
    public class EditorTests
    {
        /// <summary>
        /// Walks the menu one level per text, descending into each item's drop-down, and clicks
        /// only the last item found; First throws if a text is not present at its level, so a
        /// renamed menu item fails the test at once.
        /// </summary>
        static void Menu(Editor editor, params string[] path)
        {
            ToolStripItemCollection items = editor.MainMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                item = items.OfType<ToolStripMenuItem>().First(i => i.Text == text);
                items = item.DropDownItems;
            }
            item.PerformClick();
        }

        // Each value is typed into the command line (the key-up of the last key) and confirmed with Enter.
        static void Type(Editor editor, params string[] values)
        {
            foreach (string value in values)
            {
                // Every value goes through the same three steps, so a command waiting for several
                // points takes them from successive values in the order given.
                editor.SetCommandArgument(value);
                editor.KeyboardInput.KeyUp(null, new KeyEventArgs(Keys.D0));
                Key(editor, Keys.Enter);
            }
        }

        static void Key(Editor editor, Keys key)
        {
            // Only KeyDown is raised; handlers that act on key-up or key-press are not reached
            // through this helper.
            editor.KeyboardInput.KeyDown(null, new KeyEventArgs(key));
        }

        static Entity[] Entities(Editor editor, int layer = 0)
        {
            // ToArray copies the layer's entities, so a later change to the layer leaves an array
            // already taken unchanged.
            return editor.DraftEdit.Draft.Layers[layer].ToArray();
        }

        static RectangleF Bounds(Entity entity)
        {
            // Bounds come from the entity's graphics path, so a horizontal line has a height of 0,
            // as the RectangleF assertions below expect.
            return entity.GetPath().GetBounds();
        }

        static Entity Line(Editor editor, string p1, string p2)
        {
            // Both end points are typed and Escape ends the command; the line is read back as the
            // first selected entity, which relies on a newly drawn entity being selected.
            Menu(editor, "Рисование", "Линия");
            Type(editor, p1, p2);
            Key(editor, Keys.Escape);
            return editor.DraftEdit.Selection[0];
        }

        // A left click on the canvas at a drawing point.
        static void Click(Editor editor, PointF point)
        {
            // Drawing coordinates go through the view transform and are then cut to whole pixels,
            // so the point that lands in drawing units can be slightly off the one asked for.
            PointF view = editor.DraftEdit.PointToView(point);
            // Only a mouse-down is raised; the paste in the clipboard test relies on that alone
            // placing the copies.
            editor.MouseInput.MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, (int)view.X, (int)view.Y, 0));
        }

        /// <summary>
        /// Draws one entity of each of five kinds and checks the count and each entity's geometry
        /// in the order they were added to layer 0.
        /// </summary>
        [Fact]
        public void DrawsByMenuAndTypedCoordinates()
        {
            using (var editor = new Editor(null))
            {
                Line(editor, "0; 0", "100; 0");
                Menu(editor, "Рисование", "Окружность");
                // Center (50; 50) and the point (60; 50) give a radius of 10.
                Type(editor, "50; 50", "60; 50");
                Menu(editor, "Рисование", "Прямоугольник");
                // Corners (10; 10) and (30; 40) make a rectangle at (10; 10) of 20 by 30.
                Type(editor, "10; 10", "30; 40");
                Menu(editor, "Рисование", "Полилиния");
                Type(editor, "0; 100", "50; 100", "50; 150");
                // Escape ends the polyline after its three points.
                Key(editor, Keys.Escape);
                Menu(editor, "Рисование", "Строка");
                // The string command takes a point, "1" and the text, and ends on its own after
                // the text, which is why CurrentCommand is null here with no Escape.
                Type(editor, "5; 5", "1", "Привет");

                Entity[] e = Entities(editor);
                Assert.Null(editor.CurrentCommand);
                Assert.Equal(5, e.Length);
                Assert.Equal(new[] { new PointF(0, 0), new PointF(100, 0) }, ((Line)e[0]).GetPoints());
                Assert.Equal(10f, ((Circle)e[1]).Radius, 3);
                Assert.Equal(new RectangleF(10, 10, 20, 30), new RectangleF(e[2].Location, ((ISize)e[2]).Size));
                Assert.Equal(3, ((Pline)e[3]).Count);
                Assert.Equal("Привет", ((StringEntity)e[4]).Text);
                // The new entity is selected, as a click would have it.
                Assert.Same(e[4], editor.DraftEdit.Selection[0]);
            }
        }

        /// <summary>
        /// Runs the edit commands on one line and follows its bounds after each, then trims,
        /// extends and joins against a vertical edge, and finally edits a polyline's points through
        /// undo and redo.
        /// </summary>
        [Fact]
        public void EditsTheSelectionAndTrimsAndExtends()
        {
            using (var editor = new Editor(null))
            {
                var line = Line(editor, "0; 0", "100; 0");
                Menu(editor, "Правка", "Переместить");
                // Base point (0; 0) to (10; 5) shifts the line by (10; 5): from 0..100 on y 0 to
                // 10..110 on y 5.
                Type(editor, "0; 0", "10; 5");
                Assert.Equal(new RectangleF(10, 5, 100, 0), Bounds(line));
                Menu(editor, "Правка", "Копировать");
                // The copy is shifted a further 20 down from the moved line, so it lies at y 25
                // while the line stays at y 5.
                Type(editor, "0; 0", "0; 20");
                Assert.Equal(new RectangleF(10, 25, 100, 0), Bounds(Entities(editor)[1]));
                // Selecting the original line again makes the scale act on it rather than on
                // whatever the copy command left selected.
                editor.DraftEdit.Selection.Select(line);
                Menu(editor, "Правка", "Масштабировать");
                // Scaling by 0.5 about (10; 5), the line's own left end, halves its length to 50
                // and keeps that end in place.
                Type(editor, "10; 5", "0.5");
                Assert.Equal(new RectangleF(10, 5, 50, 0), Bounds(line));
                Menu(editor, "Правка", "Повернуть");
                // Rotating 90 degrees about the same end makes the 50-long line vertical: height
                // 50, left edge still at x 10; two digits of tolerance absorb rounding from the
                // rotation.
                Type(editor, "10; 5", "90");
                RectangleF r = Bounds(line);
                Assert.Equal(50f, r.Height, 2);
                Assert.Equal(10f, r.X, 2);
                Menu(editor, "Правка", "Зеркально отразить");
                // The axis is the vertical through (0; 0) and (0; 10), so the edge at x 10 lands
                // at x -10 in the last entity of the layer.
                Type(editor, "0; 0", "0; 10");
                Assert.Equal(-10f, Bounds(Entities(editor).Last()).X, 2);
                Menu(editor, "Правка", "Массив");
                Type(editor, "3", "1", "0; 0", "25; 0");
                Assert.Equal(5, Entities(editor).Length);
                // the copies are spaced by the typed second point, not by the cursor
                Assert.Equal(25f, Bounds(Entities(editor)[4]).X - Bounds(Entities(editor)[3]).X, 2);
                // Selecting every entity and pressing Delete empties the layer, so the trim,
                // extend and join part starts from an empty drawing.
                editor.DraftEdit.Selection.Select(Entities(editor));
                Key(editor, Keys.Delete);
                Assert.Empty(Entities(editor));

                // With a vertical line selected as the edge, a horizontal line is cut at it and a
                // short one is extended to it.
                var cut = Line(editor, "0; 100", "100; 100");
                var shortLine = Line(editor, "0; 120", "40; 120");
                Line(editor, "50; 50", "50; 150");
                // A click finds an outline remembered by the last paint.
                editor.Show();
                Application.DoEvents();
                Menu(editor, "Правка", "Обрезать");
                // The pick at (80; 100) is on the part of the cut line right of the edge at x 50,
                // and the line is left as 0..50.
                Type(editor, "80; 100");
                Key(editor, Keys.Escape);
                Assert.Equal(new RectangleF(0, 100, 50, 0), Bounds(cut));
                Menu(editor, "Правка", "Удлинить");
                // The pick at (38; 120) is near the end at x 40, and the line is stretched to the
                // edge at x 50.
                Type(editor, "38; 120");
                Key(editor, Keys.Escape);
                Assert.Equal(new RectangleF(0, 120, 50, 0), Bounds(shortLine));
                // Joining: the first line picked again as the second is refused, then the cut line
                // is appended at the first one's end and leaves the layer.
                Menu(editor, "Правка", "Соединить");
                Type(editor, "20; 120", "50; 120", "20; 120", "0; 120", "20; 100", "0; 100");
                Assert.Contains(shortLine, Entities(editor));
                Assert.DoesNotContain(cut, Entities(editor));
                // Each line starts with two points, so the count of 4 is the short line's two plus
                // the cut line's two.
                Assert.Equal(4, ((Line)shortLine).Count);

                // A point added to a polyline, redone after an undo, and removed and put back
                // keeps a width and bulge for each segment.
                Menu(editor, "Рисование", "Полилиния");
                // Three points give two segments; Escape leaves the new polyline selected for the
                // cast below.
                Type(editor, "0; 200", "100; 200", "100; 300");
                Key(editor, Keys.Escape);
                var pline = (Pline)editor.DraftEdit.Selection[0];
                // The canvas is painted again so the new polyline's outline can be found by the
                // point picks that follow.
                Application.DoEvents();
                Menu(editor, "Правка", "Добавить точку");
                Type(editor, "50; 200");
                Key(editor, Keys.Escape);
                // Adding (50; 200) on the first segment splits it, so two segments become three.
                Assert.Equal(3, pline.GetSegments().Length);
                Menu(editor, "Правка", "Отменить");
                Menu(editor, "Правка", "Повторить");
                Assert.Equal(3, pline.GetSegments().Length);
                Menu(editor, "Правка", "Удалить точку");
                Type(editor, "50; 200");
                Key(editor, Keys.Escape);
                Menu(editor, "Правка", "Отменить");
                // After the removal is undone, the point is back at index 1, between (0; 200) and
                // (100; 200), with three segments again.
                Assert.Equal(new PointF(50, 200), pline[1]);
                Assert.Equal(3, pline.GetSegments().Length);
            }
        }

        /// <summary>
        /// Takes a byte snapshot of the draft before and after each of five steps, then undoes to
        /// the first and redoes to the last, comparing bytes at every step.
        /// </summary>
        [Fact]
        public void UndoAndRedoRestoreTheDrawingExactly()
        {
            using (var editor = new Editor(null))
            {
                var states = new System.Collections.Generic.List<byte[]> { editor.DraftEdit.Draft.ToBytes() };
                Line(editor, "0; 0", "100; 0");
                states.Add(editor.DraftEdit.Draft.ToBytes());
                Menu(editor, "Правка", "Переместить");
                Type(editor, "0; 0", "10; 5");
                states.Add(editor.DraftEdit.Draft.ToBytes());
                Menu(editor, "Правка", "Масштабировать");
                Type(editor, "0; 0", "2");
                states.Add(editor.DraftEdit.Draft.ToBytes());
                Menu(editor, "Правка", "Копировать");
                Type(editor, "0; 0", "0; 20");
                states.Add(editor.DraftEdit.Draft.ToBytes());
                // Delete acts on whatever the copy command left selected; the test fixes only the
                // resulting bytes, not which entity went.
                Key(editor, Keys.Delete);
                states.Add(editor.DraftEdit.Draft.ToBytes());

                // Six snapshots: undo starts at index 4, since index 5 is the current state, and
                // ends at the empty drawing at index 0; redo then walks indexes 1 to 5.
                for (int i = states.Count - 2; i >= 0; i--)
                {
                    Menu(editor, "Правка", "Отменить");
                    Assert.Equal(states[i], editor.DraftEdit.Draft.ToBytes());
                }
                for (int i = 1; i < states.Count; i++)
                {
                    Menu(editor, "Правка", "Повторить");
                    Assert.Equal(states[i], editor.DraftEdit.Draft.ToBytes());
                }
            }
        }

        /// <summary>
        /// Layer changes are made by committing command objects directly instead of through menus,
        /// and the remove is then undone and redone through the draft's UndoRedo.
        /// </summary>
        [Fact]
        public void LayersAreAddedChangedAndRemovedUndoably()
        {
            using (var editor = new Editor(null))
            {
                DraftEdit de = editor.DraftEdit;
                Layers layers = de.Draft.Layers;
                var layer = new Layer { Name = "Слой 2" };
                new LayerAddCommand(layer, de).Commit();
                new LayerRenameCommand(layer, de, "Трубы").Commit();
                new LayerColorCommand(layer, de, Color.Red).Commit();
                new LayerCurrentCommand(layer, de).Commit();
                // The line goes to the layer just made current, which is why that layer holds
                // exactly one entity.
                Line(editor, "0; 0", "10; 10");
                new LayerPropertyCommand(layers[0], de, true).Commit();
                Assert.Equal("Трубы", layer.Name);
                Assert.Equal(Color.Red, layer.Color);
                Assert.Same(layer, de.CurrentLayer);
                Assert.Single(layer);
                Assert.False(layers[0].Visible);

                // Removing the layer also takes its line out of the selection, moves the current
                // layer back to index 0 and drops its node from the layers window's tree.
                new LayerRemoveCommand(layer, de).Commit();
                Assert.Single(layers);
                Assert.Equal(0, de.CurrentLayerIndex);
                Assert.Equal(1, editor.LayersForm._tree.Nodes.Count);
                Assert.Equal(0, de.Selection.Count);

                // Undo puts the layer back at index 1, current again, with its line selected and
                // its tree node restored; redo removes it again.
                de.UndoRedo.Undo();
                Assert.Equal(1, layers.IndexOf(layer));
                Assert.Same(layer, de.CurrentLayer);
                Assert.Equal(2, editor.LayersForm._tree.Nodes.Count);
                Assert.Single(de.Selection.ToArray());
                de.UndoRedo.Redo();
                Assert.DoesNotContain(layer, layers);
            }
        }

        /// <summary>
        /// F4 and F3 open the current-settings and selected-entities windows; values set on the
        /// shared CurrentSettings instance reach new entities and, through the apply menu command,
        /// existing ones.
        /// </summary>
        [Fact]
        public void CurrentSettingsAndPropertiesChangePenAndFill()
        {
            using (var editor = new Editor(null))
            {
                Key(editor, Keys.F4);
                Assert.True(editor.CurrentSettingsForm.Visible);
                // CurrentSettings.Instance is shared by the whole process, so these values stay
                // set after this test ends.
                CurrentSettings.Instance.Foreground = new PenForeground { Color = Color.Blue, Width = 3 };
                CurrentSettings.Instance.Background = new SolidBackground { Color = Color.Yellow };
                // The settings go through the form's controls and back.
                editor.CurrentSettingsForm.SettingsToControls();
                editor.CurrentSettingsForm.ControlsToSettings();
                Menu(editor, "Рисование", "Прямоугольник");
                Type(editor, "0; 0", "20; 20");
                Entity rect = Entities(editor)[0];
                Assert.Equal(Color.Blue, ((PenForeground)rect.Foreground).Color);
                Assert.Equal(Color.Yellow, ((SolidBackground)rect.Background).Color);

                Key(editor, Keys.F3);
                Assert.True(editor.SelectedForm.Visible);
                // The window title ends with the selected count, here the one rectangle.
                Assert.EndsWith("(1)", editor.SelectedForm.Text);
                CurrentSettings.Instance.Foreground = new PenForeground { Color = Color.Green, Width = 1 };
                CurrentSettings.Instance.Background = new SolidBackground { Color = Color.Gray };
                Menu(editor, "Правка", "Применить текущие настройки", "Все");
                Assert.Equal(Color.Green, ((PenForeground)rect.Foreground).Color);
                Assert.Equal(Color.Gray, ((SolidBackground)rect.Background).Color);
                // One undo restores the blue pen that the apply command replaced.
                editor.DraftEdit.UndoRedo.Undo();
                Assert.Equal(Color.Blue, ((PenForeground)rect.Foreground).Color);
            }
        }

        /// <summary>
        /// Saves a drawing to a temporary file, opens it in a second editor and compares bytes,
        /// then copies the entities to the clipboard and pastes them at a clicked point.
        /// </summary>
        [Fact]
        public void SavesOpensAndCopiesThroughTheClipboard()
        {
            string path = Path.Combine(Path.GetTempPath(), "editor-test.ocv");
            using (var editor = new Editor(null))
            {
                Line(editor, "0; 0", "100; 0");
                Menu(editor, "Рисование", "Окружность");
                Type(editor, "50; 50", "60; 50");
                // The save menu writes to this path, which the second editor then opens.
                editor.DraftEdit.Draft.FileName = path;
                Menu(editor, "Файл", "Сохранить");
                byte[] saved = editor.DraftEdit.Draft.ToBytes();

                // The path given as a start-up argument is opened; this second editor is disposed
                // before the first goes on.
                using (var opened = new Editor(new[] { path }))
                {
                    Assert.Equal(saved, opened.DraftEdit.Draft.ToBytes());
                    Assert.Contains("editor-test.ocv", opened.Text);
                }

                editor.DraftEdit.Selection.Select(Entities(editor));
                Menu(editor, "Правка", "Копировать в буфер");
                // The copies go where the canvas is clicked.
                Menu(editor, "Правка", "Вставить из буфера");
                Click(editor, new PointF(200, 200));
                Entity[] e = Entities(editor);
                // Two originals and two pasted copies: the pasted line is third, the circle
                // fourth.
                Assert.Equal(4, e.Length);
                Assert.Equal(editor.MouseInput.DraftCursorPoint, e[2].Location);
                // One unit either side allows for the pixel rounding in Click.
                Assert.InRange(e[2].Location.X, 199f, 201f);
                Assert.Equal(10f, ((Circle)e[3]).Radius, 3);
            }
            File.Delete(path);
        }
    }
}
