/*
 * Exercises the ks tree controls without user input by calling their input handlers and draw
 * methods directly. The tests cover a ksContainer pairing a ksTree with a ksGrid, in-place editing
 * in tree and grid, and lazy child loading through PreExpand and a DataMen loader. They also cover
 * the order of multi-selection, dragging with TreeDragger on ksTree3, and the row layout of
 * ksTimeTree's time strip. show docks a control in a shown form and pumps messages, so node
 * geometry is valid before clicks are aimed at it. at builds a left-button mouse event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using weldeMex.KS;
using Xunit;

namespace weldeMex.Tests
{
    public class KsTreeTests
    {
        static Form show(Control c)
        {
            // Node geometry is only computed once the control is laid out in a visible form.
            // DoEvents processes the pending layout messages so GetGeometry is valid right after
            // show returns.
            Form f = new Form { Width = 500, Height = 300 };
            c.Dock = DockStyle.Fill;
            f.Controls.Add(c);
            f.Show();
            Application.DoEvents();
            return f;
        }

        static MouseEventArgs at(Point p, int clicks = 1)
        {
            // The button is always Left. Mouse moves pass clicks 0.
            return new MouseEventArgs(MouseButtons.Left, clicks, p.X, p.Y, 0);
        }

        [Fact]
        public void TreeAndGridShowTheSameRows()
        {
            ksContainer c = new ksContainer();
            ksGrid grid = c.AddGrid(200, 50);
            GridColumn col = grid.AddColumn(1, 100, "Значение", ContentAlignment.MiddleLeft, null);
            ksTree t = c.Tree;
            t.BeginUpdate();
            ksNode a = t.Add(null, 1, "Устройство", -1);
            for (int i = 0; i < 40; i++) t.Add(a, 10 + i, "Тег " + i, -1);
            ksNode b = t.Add(null, 2, "Второе", -1);
            t.EndUpdate();
            using (Form f = show(c))
            {
                // Before any expand only the two root nodes are visible, in the order they were
                // added.
                Assert.Equal(new[] { a, b }, new[] { t.TopNode, t.TopNode.NextVisible });
                // a click on the plus expands, Left collapses, Right expands again
                t._doOnMouseDown(at(a.GetGeometry().PlusMinus.Location + new Size(2, 2)));
                Assert.True(a.Expanded);
                Assert.Same(a.Children[0], a.NextVisible);
                t.FocusedNode = a;
                t.doKeyDown(new KeyEventArgs(Keys.Left));
                Assert.False(a.Expanded);
                t.doKeyDown(new KeyEventArgs(Keys.Right));
                // With a expanded, the visible rows are a followed by its 40 children. Scrolling 5
                // rows therefore puts row 5, child 4, at the top.
                t.ScrollView(5);
                Assert.Same(a.Children[4], t.TopNode);
                // The 42 visible rows overflow the form, so the vertical scroll bar has to be
                // shown.
                Assert.True(t.vscroll.Visible);
                // keys move the focus, a click on a row's text focuses it
                t.FocusedNode = t.TopNode;
                // The key goes to the grid, which moves the tree's focus: from child 4 at the top,
                // Down gives child 5.
                grid._doOnKeyDown(new KeyEventArgs(Keys.Down));
                Assert.Same(a.Children[5], t.FocusedNode);
                // The third row from the top after scrolling, which is child 6.
                ksNode third = t.TopNode.NextVisible.NextVisible;
                t._doOnMouseDown(at(third.GetGeometry().Text.Location + new Size(2, 2)));
                Assert.Same(third, t.FocusedNode);

                // one grid row per displayed node, placed at the node's rows
                var rows = new List<CellPaintEventArgs>();
                // Only node rows are recorded; paint calls with no Node are skipped.
                grid.CellPaint += (s, e) => { if (e.Node != null) rows.Add(e); };
                using (Bitmap bmp = new Bitmap(grid.Width, grid.Height))
                using (Graphics g = Graphics.FromImage(bmp))
                    grid.draw(g, grid.ClientRectangle);
                int expected = 0;
                // Counts the rows whose top lies above the grid's bottom edge below the caption,
                // using the top node's height for every row. A partly shown last row counts too.
                for (ksNode n = t.TopNode; n != null && grid.CaptionHeight + expected * n.Height < grid.Height; n = n.NextVisible) expected++;
                // Bounds check: more than three rows fit, but not all 42 visible ones.
                Assert.True(expected > 3 && expected < 42);
                Assert.Equal(expected, rows.Count);
                for (int i = 0; i < rows.Count; i++)
                {
                    // Rows are painted from the top node down, so row i is child 4 + i.
                    Assert.Same(a.Children[4 + i], rows[i].Node);
                    // A grid row sits at the tree row's Y, moved down by the grid caption and up
                    // by the tree's TopSpace.
                    Assert.Equal(rows[i].Node.GetGeometry().Row.Y + grid.CaptionHeight - t.TopSpace, rows[i].Rect.Y);
                }
            }
        }

        [Fact]
        public void InPlaceEditCanBeRejectedOrCancelled()
        {
            ksContainer c = new ksContainer();
            ksGrid grid = c.AddGrid(200, 50);
            GridColumn col = grid.AddColumn(1, 100, "Значение", ContentAlignment.MiddleLeft, null);
            ksTree t = c.Tree;
            ksNode a = t.Add(null, 1, "Насос", -1);
            t.Add(null, 2, "Клапан", -1);
            string oldText = null;
            int cancelled = 0;
            // The handler rejects the sibling's name by throwing after BeginUpdate. The
            // updateCount of 0 asserted below shows the tree undoes that count when PostEdit
            // throws. oldText reads the node before the new text is applied, so it holds the
            // previous name.
            t.PostEdit += (s, e) => { t.BeginUpdate(); if (e.Text == "Клапан") throw new Exception("duplicate"); oldText = e.Node.Text; t.EndUpdate(); };
            t.OnCancelEdit += (s, e) => cancelled++;
            using (Form f = show(c))
            {
                a.Edit();
                Assert.True(t.IsEditing);
                t.editBox.Text = "Клапан";
                // Enter commits. The throwing handler leaves the old text in place and the editor
                // open.
                t.onEditKeyDown(t.editBox, new KeyEventArgs(Keys.Enter));
                Assert.Equal("Насос", a.Text);
                Assert.True(t.IsEditing);
                Assert.Equal(0, t.updateCount);
                t.editBox.Text = "Насос 2";
                t.onEditKeyDown(t.editBox, new KeyEventArgs(Keys.Enter));
                Assert.Equal("Насос 2", a.Text);
                Assert.Equal("Насос", oldText);
                Assert.False(t.IsEditing);
                a.Edit();
                t.editBox.Text = "x";
                // Escape discards the typed text and raises OnCancelEdit once.
                t.onEditKeyDown(t.editBox, new KeyEventArgs(Keys.Escape));
                Assert.Equal("Насос 2", a.Text);
                Assert.Equal(1, cancelled);

                string cell = null;
                grid.PostEdit += (s, e) => cell = e.Text;
                grid.Edit(col, a, "5", HorizontalAlignment.Left, grid.Font);
                // The grid's edit box is placed on the node's row below the caption, one pixel
                // higher.
                Assert.Equal(a.GetGeometry().Row.Y + grid.CaptionHeight - 1, grid.editBox.Top);
                grid.editBox.Text = "7";
                // reopening the editor commits the open one
                grid.Edit(col, a.NextVisible, "8", HorizontalAlignment.Left, grid.Font);
                Assert.Equal("7", cell);
            }
        }

        [Fact]
        public void ChildrenAreLoadedOnExpand()
        {
            ksTree t = new ksTree();
            ksNode n = t.Add(null, 1, "Версия", -1);
            // HasChildren makes the childless node expandable, so expanding it raises PreExpand,
            // where the handler adds the child.
            n.HasChildren = true;
            int pre = 0;
            // Adds only while the node is empty, so a repeated expand would not duplicate the
            // child.
            t.PreExpand += (s, e) => { pre++; if (e.Node == n && n.Children.Count == 0) t.Add(n, 5, "изменения", -1); };
            n.Expanded = true;
            Assert.Equal(1, pre);
            Assert.Equal("изменения", n.Children[0].Text);
            Assert.Same(n.Children[0], n.NextVisible);

            string dir = Path.Combine(Path.GetTempPath(), "ks" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "a", "x"));
            Directory.CreateDirectory(Path.Combine(dir, "b"));
            try
            {
                // Registers a loader list at index 0 of t.DataMen, which root.DataMen = 0 selects.
                // DirDm fills a node with the subdirectories of the path the node stands for.
                t.DataMen.Add(new DataMen(new DataMan[] { new DirDm() }, "dirs"));
                ksNode root = t.Add(null, 2, dir, -1);
                root.DataMen = 0;
                root.HasChildren = true;
                root.Expanded = true;
                Assert.Equal(new[] { "a", "b" }, root.Children.Select(x => x.Text).OrderBy(x => x));
                ksNode sub = root.Children.First(x => x.Text == "a");
                // Loaded children inherit the loader index and are marked expandable, so expanding
                // one loads the next level.
                Assert.True(sub.Visible && sub.HasChildren && sub.DataMen == 0);
                sub.Expanded = true;
                Assert.Equal("x", sub.Children[0].Text);
                // Six nodes are visible: the first root and its child, then the temp root, a, x
                // and b.
                Assert.Equal(4, t.visibleCount - 2);
            }
            finally
            {
                // Removes the temporary directory tree even when an assertion fails.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SelectionKeepsTheOrderOfClicks()
        {
            ksTree t = new ksTree { AllowSelection = true };
            ksNode[] n = Enumerable.Range(0, 5).Select(i => t.Add(null, i, "n" + i, -1)).ToArray();
            // PreSelect refuses n2, so n2 never enters Selected.
            t.PreSelect += (s, e) => e.Cancel = e.Node == n[2];
            int post = 0;
            t.PostSelect += (s, e) => post++;
            // A plain click on its own selects nothing.
            t._doNodeClick(n[3], Keys.None);
            Assert.Empty(t.Selected);
            t._doNodeClick(n[4], Keys.Control);
            t._doNodeClick(n[1], Keys.Control);
            // Ctrl-clicks are kept in click order, not tree order.
            Assert.Equal(new[] { n[4], n[1] }, t.Selected);
            // A Ctrl-click on a selected node removes it.
            t._doNodeClick(n[4], Keys.Control);
            Assert.Equal(new[] { n[1] }, t.Selected);
            // Shift: from the last clicked node (n4) to n0, in that order; n2 refuses
            t._doNodeClick(n[0], Keys.Shift);
            Assert.Equal(new[] { n[4], n[3], n[1], n[0] }, t.Selected);
            Assert.Same(n[0], t.FocusedNode);
            // A plain click on a node that is already selected keeps the whole selection.
            t._doNodeClick(n[3], Keys.None);
            Assert.Equal(4, t.Selected.Count);
            // A plain click on n2 clears the selection, although PreSelect refuses n2 itself.
            t._doNodeClick(n[2], Keys.None);
            Assert.Empty(t.Selected);
            Assert.Equal(12, post);
        }

        [Fact]
        public void DraggerMovesANodeUnlessTheFocusIsVetoed()
        {
            ksTree3 t = new ksTree3();
            ksNode a = t.Add(null, 1, "Тег", -1), b = t.Add(null, 2, "Группа", -1), locked = t.Add(null, 3, "Закрыт", -1);
            // PreChange vetoes focusing locked. Further down, that veto is what keeps the drag
            // from starting.
            t.PreChange += (s, e) => e.Cancel = e.Node == locked;
            TreeDragger dragger = new TreeDragger(t);
            ksNode dragged = null;
            // Cancel stops the dragger's own handling; the test records the node and performs the
            // drop itself below.
            dragger.PreDrag += (s, e) => { dragged = e.Node; e.Cancel = true; };
            using (Form f = show(t))
            {
                Point p = a.GetGeometry().Text.Location + new Size(2, 2);
                t.doOnMouseDown(at(p));
                // Moving 30 pixels with the button down (clicks 0) is enough to start the drag.
                t.doOnMouseMove(at(p + new Size(0, 30), 0));
                Assert.Same(a, dragged);
                // the drop, as the forms do it: under the node at the pointer, unless that is inside the source
                ksNode target = t.GetNodeAt(b.GetGeometry().Row.Y + 2);
                Assert.Same(b, target);
                // A node cannot be dropped into its own subtree.
                Assert.False(dragged.IsAncestorTo(target));
                ksNode moved = target.Children.Add();
                // The drop copies the node into a new child of the target and brings it into view
                // and focus before the source is freed.
                moved.Copy(dragged);
                moved.ExpandParents();
                moved.ScrollInView();
                moved.Focused = true;
                dragged.Free();
                // The source has left the roots; b and locked remain in order.
                Assert.Equal(new[] { b, locked }, t.Nodes.ToArray());
                Assert.True(moved.Visible && moved.Focused && b.Expanded);
                Assert.Equal("Тег", b.Children[0].Text);

                dragged = null;
                p = locked.GetGeometry().Text.Location + new Size(2, 2);
                t.doOnMouseDown(at(p));
                t.doOnMouseMove(at(p + new Size(0, 30), 0));
                Assert.Null(dragged);
                // Focus stays on the moved node because focusing locked was refused.
                Assert.Same(moved, t.FocusedNode);
            }
        }

        [Fact]
        public void TimeStripRowsFollowTheTree()
        {
            ksTimeTree tt = new ksTimeTree();
            ksTree t = tt.Tree;
            for (int i = 0; i < 40; i++) t.Add(null, i, "Канал " + i, -1);
            using (Form f = show(tt))
            {
                ksTimeStrip ts = tt.TimeStrip;
                var rows = new List<NodeRowPaintEventArgs>();
                ts.NodeRowPaint += (s, e) => rows.Add(e);
                // Scrolling 5 rows makes channel 5 the first row the strip paints.
                t.ScrollView(5);
                using (Bitmap bmp = new Bitmap(ts.Width, ts.Height))
                using (Graphics g = Graphics.FromImage(bmp))
                    ts.draw(g);
                Assert.Same(t.Nodes[5], rows[0].node);
                Assert.Equal(5, t.vscroll.Value);
                // The tree's scroll bar is hosted by the time strip.
                Assert.Same(ts, t.vscroll.Parent);
                Assert.True(rows.Count > 3);
                foreach (NodeRowPaintEventArgs r in rows)
                {
                    Rectangle row = r.node.GetGeometry().Row;
                    // Strip rows sit one pixel above the tree's rows and have the same height.
                    Assert.Equal(row.Y - 1, r.rect.Y);
                    Assert.Equal(row.Height, r.rect.Height);
                }
            }
        }
    }
}
