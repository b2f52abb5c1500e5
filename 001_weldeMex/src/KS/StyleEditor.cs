/*
 * Property editors for tree and grid settings. StyleEditor and StylesEditor work on clones of
 * NodeStyle, so closing with Cancel leaves the caller's style objects as they were, though image
 * lists stay shared. StylesEditor builds a fresh NodeStyles, tied to the same tree, only when it
 * closes with OK. ksEditorButtons adds the shared OK/Cancel strip and makes its buttons the form's
 * accept and cancel buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace weldeMex.KS
{
	/// <summary>
	/// Редактор свойства ksGrid.Columns: открывает ColumnsEditor и по OK возвращает его столбцы.
	/// </summary>
	public class _ColumnsEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			GridColumns cols = value as GridColumns;
			// Anything that is not a GridColumns, null included, goes back unchanged.
			if (cols == null) return value;
			using (ColumnsEditor editor = new ColumnsEditor(cols))
			{
				// With a provider that offers IWindowsFormsEditorService the dialog is shown
				// through it; otherwise it falls back to a plain modal ShowDialog.
				IWindowsFormsEditorService service = provider == null ? null :
					(IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				DialogResult res = service != null ? service.ShowDialog(editor) : editor.ShowDialog();
				// On any result but OK the original value is returned.
				return res == DialogResult.OK ? editor.grid.columns : value;
			}
		}
	}

	/// <summary>
	/// Диалог одного стиля узлов: свойства стиля и выбор списка значков из Images. Style по OK -
	/// измененная копия.
	/// </summary>
	public class StyleEditor : Form
	{
		private PropertyGrid props;
		private ComboBox imagesBox;
		private NodeStyle style;

		public NodeStyle Style
		{
			get { return style; }
			// Null becomes a fresh default style, and the grid is pointed at the stored copy so
			// edits land there.
			set { style = value == null ? new NodeStyle() : value.Clone(); props.SelectedObject = style; }
		}

		/// <summary>Списки значков, из которых выбирается Images стиля</summary>
		public List<ImageList> Images { get; set; }

		public StyleEditor()
		{
			Text = "Стиль узла";
			ClientSize = new Size(320, 360);
			StartPosition = FormStartPosition.CenterParent;
			imagesBox = new ComboBox();
			imagesBox.DropDownStyle = ComboBoxStyle.DropDownList;
			imagesBox.Dock = DockStyle.Top;
			imagesBox.SelectedIndexChanged += delegate(object sender, EventArgs e)
			{
				// Ignored until a style and an Images list exist and an entry is selected.
				if (style != null && Images != null && imagesBox.SelectedIndex >= 0)
				{
					style.Images = Images[imagesBox.SelectedIndex];
					props.Refresh();
				}
			};
			props = new PropertyGrid();
			props.Dock = DockStyle.Fill;
			// props is added first because WinForms docks controls from the last added to the
			// first, so the Fill grid gets only the space left by the top combo box and the bottom
			// buttons.
			Controls.Add(props);
			Controls.Add(imagesBox);
			Controls.Add(ksEditorButtons.Create(this));
			style = new NodeStyle();
			props.SelectedObject = style;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			imagesBox.Items.Clear();
			if (Images != null)
				for (int i = 0; i < Images.Count; i++)
				{
					imagesBox.Items.Add("Значки " + (i + 1));
					// Matches the style's current list by reference; with no match nothing is
					// selected. Images and Style must be set before the form is shown, since this
					// runs on load.
					if (Images[i] == style.Images) imagesBox.SelectedIndex = i;
				}
		}
	}

	/// <summary>
	/// Диалог списка стилей узлов. По OK в value - новый NodeStyles с копиями стилей.
	/// </summary>
	public class StylesEditor : Form
	{
		/// <summary>
		/// Holds the passed-in collection until an OK close replaces it; after Cancel it is still
		/// the original.
		/// </summary>
		public object value;

		private ListBox list;
		private PropertyGrid props;
		private List<NodeStyle> items = new List<NodeStyle>();
		private ksTree tree;

		public StylesEditor(NodeStyles styles, ITypeDescriptorContext context)
		{
			Text = "Стили узлов";
			ClientSize = new Size(480, 360);
			StartPosition = FormStartPosition.CenterParent;
			value = styles;
			if (styles != null)
			{
				// The owning tree is carried over to the result, and each style is cloned so edits
				// stay out of the original until OK.
				tree = styles.tree;
				for (int i = 0; i < styles.Count; i++)
					items.Add(styles[i].Clone());
			}

			list = new ListBox();
			list.Dock = DockStyle.Left;
			list.Width = 160;
			list.SelectedIndexChanged += delegate(object sender, EventArgs e)
			{
				props.SelectedObject = list.SelectedIndex >= 0 ? items[list.SelectedIndex] : null;
			};
			props = new PropertyGrid();
			props.Dock = DockStyle.Fill;
			// Refilling after any property change lets a renamed style show its new Name.
			props.PropertyValueChanged += delegate(object s, PropertyValueChangedEventArgs e) { fill(); };

			ToolStrip tools = new ToolStrip();
			tools.Items.Add("Добавить", null, delegate(object sender, EventArgs e)
			{
				NodeStyle st = new NodeStyle();
				// Default names count from the list size: with two styles the new one is Style3.
				st.Name = "Style" + (items.Count + 1);
				items.Add(st);
				fill();
				list.SelectedIndex = items.Count - 1;
			});
			tools.Items.Add("Удалить", null, delegate(object sender, EventArgs e)
			{
				if (list.SelectedIndex < 0) return;
				items.RemoveAt(list.SelectedIndex);
				fill();
			});

			Controls.Add(props);
			Controls.Add(list);
			Controls.Add(tools);
			Controls.Add(ksEditorButtons.Create(this));
			fill();
		}

		private void fill()
		{
			int sel = list.SelectedIndex;
			list.Items.Clear();
			foreach (NodeStyle st in items)
				list.Items.Add(st.Name);
			// The old index is reselected only if it still exists. After a middle deletion the
			// next style takes its place; after deleting the last one the selection stays cleared.
			if (sel < list.Items.Count) list.SelectedIndex = sel;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// The result reuses the cloned style objects in items rather than copying them again.
			if (DialogResult == DialogResult.OK)
			{
				NodeStyles result = new NodeStyles(tree);
				// AddRange on the inner list bypasses NodeStyles.Add, so no BeginUpdate/EndUpdate
				// or remeasure runs here.
				result.styles.AddRange(items);
				value = result;
			}
			base.OnFormClosing(e);
		}
	}

	/// <summary>OK/Cancel panel of the style dialogs.</summary>
	internal static class ksEditorButtons
	{
		internal static Panel Create(Form form)
		{
			Panel panel = new Panel();
			panel.Dock = DockStyle.Bottom;
			panel.Height = 36;
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			// Positions come from the form's client width at creation, so Create must run after
			// ClientSize is set; with width 320, OK sits at x 150 and Cancel at 232.
			ok.SetBounds(form.ClientSize.Width - 170, 6, 75, 24);
			ok.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			Button cancel = new Button();
			cancel.Text = "Отмена";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(form.ClientSize.Width - 88, 6, 75, 24);
			cancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			panel.Controls.Add(ok);
			panel.Controls.Add(cancel);
			form.AcceptButton = ok;
			form.CancelButton = cancel;
			return panel;
		}
	}
}
