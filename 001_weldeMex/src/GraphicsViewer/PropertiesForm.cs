/*
 * Shows a read-only dialog with one tag's settings. The constructor takes the ItemData from a KS
 * tree node and fills a KS container with a caption tree. The tree's row numbers 0–12 select what
 * each grid cell shows, and the grid's CellPaint handler draws every value on demand. Which rows
 * exist depends on the ItemData subtype. Values are looked up at paint time, so the fault and
 * repair boxes show FaultRepair.Instance's current state whenever the grid repaints.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace weldeMex.GraphicsViewer
{
    public class PropertiesForm : Form
    {
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button button1;
        private IContainer components;

        public PropertiesForm(KS.ksNode node)
        {
            InitializeComponent();

            // Unchecked cast: a node whose Data is not an ItemData makes it throw.
            _data = (ItemData)node.Data;

            var ct = new KS.ksContainer();
            ct.Parent = this; ct.Dock = DockStyle.Fill;
            // A Fill-docked control at the front of the z-order is docked last, so the container
            // takes the space left between the header panel and the button panel.
            ct.BringToFront();
            ct.SplitterDistance = 240;
            ct.CaptionHeight = 0; 
            _tree = ct.Tree;
            _tree.DrawLines = false;
            _tree.Indent = 0;

            _grid = ct.AddGrid(100, 100);
            _grid.AddColumn(0, 150, "", ContentAlignment.MiddleRight, null);
            _grid.CellPaint += _grid_CellPaint;

            label1.Text = node.Text;

            string[] captions = new string[]
            {
                "Сервер", "Тег", "Единица измерения", "Отказ", "Ремонт", "Максимум", "Минимум", "Верхняя аварийная уставка",
                "Верхняя предупредительная уставка", "Нижняя предупредительная уставка", "Нижняя аварийная уставка",
                "Формат", "Апертура"
            };
            // Rows 0..4 (server to repair) by default, 0..10 for Int and DateTime, and all 13 for
            // Float, the only subtype with format and aperture rows.
            int last = 4;
            if (_data is FloatItemData) last = captions.Length - 1;
            else if (_data is IntItemData || _data is DateTimeItemData) last = 10;
            for (int i = 0; i <= last; i++)
            {
                // The number i is the row ID that the cases in _grid_CellPaint and getStr switch
                // on.
                _tree.Add(null, i, captions[i], 0);
            }
            if (_data is BoolItemData || _data is StringItemData || _data is DateTimeItemData)
            {
                // Row 2 holds the unit of measure, which is not shown for these subtypes.
                _tree.Nodes[2].Visible = false;
            }
        }

        KS.ksTree _tree;
        KS.ksGrid _grid;
        ItemData _data;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        void _grid_CellPaint(object sender, KS.CellPaintEventArgs e)
        {
            if (e.Node == null) return;
            switch (e.Node.ID)
            {
                case 3:
                case 4:
                    // Rows 3 and 4 draw a check box from FaultRepair instead of text, with a white
                    // pen on the focused row and black elsewhere.
                    _grid.DrawCheckBox(e.Rect, e.Node.ID == 3 ? FaultRepair.Instance.isFault(_data.device, _data.id) : FaultRepair.Instance.isRepair(_data.device, _data.id),
                        e.Node.Focused ? Pens.White : Pens.Black, true, ContentAlignment.MiddleRight, e.Graphics);
                    return;
            }
            // getStr returns null for rows the subtype has no value for and for extreme-value
            // limits, and the cell then stays empty.
            string text = getStr(e.Node.ID);
            if (text != null)
            {
                _grid.DrawString(text, e.Rect, ContentAlignment.MiddleRight, true, Font,
                           e.Node.Focused ? Brushes.White : Brushes.Black, e.Graphics);
            }
        }

        private string getStr(int id)
        {
            switch (id)
            {
                case 0: return _data.progID;
                case 1: return _data.itemID;
                case 2: return _data.uom;
                default:
                    // A subtype block that has no case for id falls through, so an unmatched id
                    // ends at the final null.
                    var i = _data as IntItemData;
                    if (i != null)
                    {
                        switch (id)
                        {
                            case 5: return getIntValue(i.max);
                            case 6: return getIntValue(i.min);
                            case 7: return getIntValue(i.topAvar);
                            case 8: return getIntValue(i.topPred);
                            case 9: return getIntValue(i.bottomPred);
                            case 10: return getIntValue(i.bottomAvar);
                        }
                    }
                    var f = _data as FloatItemData;
                    if (f != null)
                    {
                        switch (id)
                        {
                            case 5: return getFloatValue(f.max);
                            case 6: return getFloatValue(f.min);
                            case 7: return getFloatValue(f.topAvar);
                            case 8: return getFloatValue(f.topPred);
                            case 9: return getFloatValue(f.bottomPred);
                            case 10: return getFloatValue(f.bottomAvar);
                            case 11: return f.format;
                            case 12:
                                // Only the first archive entry is shown; an aperture of 5 with
                                // aperturePercent set appears as "5%".
                                ArchiveInfo a = f.arhivInfo[0];
                                return a.aperture + (a.aperturePercent ? "%" : "");
                        }
                    }
                    var d = _data as DateTimeItemData;
                    if (d != null)
                    {
                        switch (id)
                        {
                            case 5: return getDateTimeValue(d.max);
                            case 6: return getDateTimeValue(d.min);
                            case 7: return getDateTimeValue(d.topAvar);
                            case 8: return getDateTimeValue(d.topPred);
                            case 9: return getDateTimeValue(d.bottomPred);
                            case 10: return getDateTimeValue(d.bottomAvar);
                        }
                    }
                    return null;
            }
        }

        /// <summary>
        /// In this helper and the two below, both extreme values of the type produce null, so such
        /// limits appear as blank cells.
        /// </summary>
        private string getIntValue(int value)
        {
            if (value == int.MinValue || value == int.MaxValue) return null;
            return value.ToString();
        }

        private string getFloatValue(double value)
        {
            if (value == double.MinValue || value == double.MaxValue) return null;
            return value.ToString();
        }

        private string getDateTimeValue(DateTime value)
        {
            if (value == DateTime.MinValue || value == DateTime.MaxValue) return null;
            return value.ToString();
        }

        /// <summary>
        /// Header panel at the top with label1, whose text the constructor sets to the node text,
        /// and a bottom panel with a close button whose DialogResult.OK closes the form when it is
        /// shown with ShowDialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.button1 = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(395, 27);
            this.panel1.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(395, 27);
            this.panel2.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "label1";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.button1);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(0, 280);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(395, 38);
            this.panel3.TabIndex = 1;
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(311, 7);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "Закрыть";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // PropertiesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(395, 318);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropertiesForm";
            this.Text = "Свойства канала";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
