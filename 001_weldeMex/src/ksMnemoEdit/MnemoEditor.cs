/*
 * Extends the drawing editor into a mnemonic-diagram editor whose indicator blocks are bound to
 * data sources by drag and drop. A node dragged from the OPC, measurement-point or dictionary
 * browser is dropped onto a ParameterizedBlock, where ExtractInputs and IsTypeOK find the inputs
 * whose type suits the node. SetLink then writes protocol, path and parameter into that input's
 * first three properties. Browsers are created on demand and only hidden when closed, because
 * links are recognised by comparing a node's tree with each browser's tree. A View menu option
 * paints the bindings of the selected indicators over the panel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using weldeMex.drasaVo;
using weldeMex.drasaVoEditor;
using weldeMex.drasaVoViewer;
using weldeMex.KS;
using weldeMex.ksIndicator;
using weldeMex.ksMnemoView;
using weldeMex.ksOpcBrowser;
using weldeMex.Opc;

namespace weldeMex.ksMnemoEdit
{
	public class MnemoEditor : Editor
	{
		#region Fields

		/// <summary>
		/// Set only by the constructor that reads a saved editor; the other constructor leaves it
		/// null.
		/// </summary>
		private MnemoEditorData _config;
		private OpcBrowser _opcBrowser;
		/// <summary>
		/// Created only by the reader-based constructor from the same stream, so it stays null for
		/// an editor opened with command-line arguments.
		/// </summary>
		private DataBrowser _udpBrowser;
		private DictionaryForm _dictionaryBrowser;
		/// <summary>
		/// Node taken from the drop data; the drop menu's click handlers read this field when an
		/// item is chosen.
		/// </summary>
		private ksNode _dragNode;
		private ContextMenuStrip _dropMenu = new ContextMenuStrip();
	    #endregion

		#region Creation

		public MnemoEditor(string[] args)
			: base(args)
		{
			Text = "Редактор мнемосхем 'КАСКАД'";

			init();
		}

		/// <summary>
		/// Reads in a fixed order that must match the written stream: a string that is discarded,
		/// the editor's node data, then the measurement-point browser state. The viewer passed in
		/// is returned by CreateViewer instead of a new one and is disposed together with this
		/// form.
		/// </summary>
		public MnemoEditor(BinaryReader reader, MnemoViewer viewer) : base(null)
		{
			_dropMenu = new ContextMenuStrip();

			_viewer = viewer;

			reader.ReadString();
			_config = (MnemoEditorData)NodeData.Read(reader);
		    Text = _config.name;

		    init();

			_udpBrowser = new DataBrowser(reader);
			_udpBrowser.Owner = this;
			_udpBrowser.FormClosing += browserFormClosing;

			Disposed += ( sender, e ) =>
				{
					weldeMexForm.Instance.addLogLine( string.Format( "{0}: Ликвидация формы...", _config.name ) );

					// Освободить ресурсы формы
					if ( _viewer != null )
						_viewer.Dispose();

					weldeMexForm.Instance.addLogLine( string.Format( "{0}: Ликвидация формы OK.", _config.name ) );
				};
		}

		/// <summary>
		/// Called by both constructors: it adds the View menu items, enables drops on the drawing
		/// panel and builds the property tree for this editor.
		/// </summary>
		private void init()
		{
			AddMnemoMenuItems();
			_panel.AllowDrop = true;
			_panel.DragOver += dragOver;
			_panel.DragDrop += dragDrop;
			// Созадем дерево свойств
			new MnemoPropertyTree(this);
		}

		void AddMnemoMenuItems()
		{
			viewMenuItem.DropDownItems.Add("-");
			viewMenuItem.DropDownItems.Add(CreateDataBrowsersCall());
			var showAttachmentItem = new ToolStripMenuItem("Показывать привязку индикаторов");
			viewMenuItem.DropDownItems.Add(showAttachmentItem);
			showAttachmentItem.Click += showAttachment_Click;
		}

		ToolStripMenuItem CreateDataBrowsersCall()
		{
			var dataItem = new ToolStripMenuItem("Данные");
			dataItem.DropDown.Items.Add("Точки измерения").Click += opcUdp_Click;
			dataItem.DropDown.Items.Add("OPC серверы").Click += opc_Click;
			var dictItem = new ToolStripMenuItem("Словари");
			dataItem.DropDown.Items.Add(dictItem);
			// The dictionary submenu is rebuilt on every click of the data item from the files in
			// the Dictionaries folder next to the executable. Each item shows the file name
			// without extension (Units.xml shows as Units), and its Tag holds the full path for
			// dictionary_Click.
			dataItem.Click += ( sender, e ) =>
				{
					dictItem.DropDown.Items.Clear();
					try
					{
						var dir = Path.GetDirectoryName(Application.ExecutablePath) + "\\Dictionaries";
						var files = Directory.GetFiles(dir);
						foreach (var file in files)
						{
						    var item = new ToolStripMenuItem(Path.GetFileNameWithoutExtension(file));
							item.Tag = file;
							dictItem.DropDown.Items.Add(item);
							item.Click += dictionary_Click;
						}
					}
					catch
					{
						// Если что-то случилось - просто поменю не будет
					}
				};
			return dataItem;
		}

		#endregion

		#region Browsers

		/// <summary>
		/// The browser is created on first use and reused afterwards; closing it only hides it (see
		/// browserFormClosing).
		/// </summary>
		void opc_Click(object sender, EventArgs e)
		{
			if (_opcBrowser == null)
			{
				_opcBrowser = new OpcBrowser();
				_opcBrowser.Owner = this;
				_opcBrowser.FormClosing += browserFormClosing;
			}

			_opcBrowser.Show();
		}

		void opcUdp_Click(object sender, EventArgs e)
		{
			// Only an editor built from the project's data has measurement points to browse.
			if (_udpBrowser != null)
				_udpBrowser.Show();
		}

        /// <summary>
        /// One dictionary form is shared by all dictionary items, and each click loads the chosen
        /// file into it before showing it.
        /// </summary>
        void dictionary_Click(object sender, EventArgs e)
		{
			if (_dictionaryBrowser == null)
			{
                _dictionaryBrowser = new DictionaryForm();
				_dictionaryBrowser.Owner = this;
				_dictionaryBrowser.FormClosing += browserFormClosing;
			}

			var file = (string)((ToolStripMenuItem)sender).Tag;
			_dictionaryBrowser.OpenFile(file);
			_dictionaryBrowser.Show();
		}

		/// <summary>
		/// Only a close by the user becomes a hide, which keeps the browser and its tree alive so
		/// nodes dragged from it still match in SetLink and IsTypeOK; closes for other reasons,
		/// such as the owner closing, go ahead.
		/// </summary>
		void browserFormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				((Form)sender).Hide();
			}
		}
		#endregion

		#region Drag-and-Drop

		/// <summary>
		/// Allows a copy only over a ParameterizedBlock with at least one input suited to the
		/// dragged node, and shows no-drop everywhere else; the node comes from whichever browser
		/// reports a dragged node.
		/// </summary>
		void dragOver( object sender, DragEventArgs e )
		{
			e.Effect = DragDropEffects.None;
			Point pp = _panel.PointToClient( new Point( e.X, e.Y ) );

			Entity entity = DraftEdit.GetEntityOutlineAt( pp );

			var block = entity as ParameterizedBlock;

			if ( block != null )
			{
				Property[] inputs = ExtractInputs( block, GetDraggedNode() );

				if ( inputs.Length > 0 )
					e.Effect = DragDropEffects.Copy;
			}
		}

		void dragDrop( object sender, System.Windows.Forms.DragEventArgs e )
		{
			Point pp = _panel.PointToClient( new Point( e.X, e.Y ) );

			Entity entity = DraftEdit.GetEntityOutlineAt( pp );
			// Mono delivers the drop after DoDragDrop has returned and the browser's DraggedNode
			// is cleared, so the node is taken from the drag data.
			_dragNode = (ksNode)e.Data.GetData( typeof( ksNode ) );

			var block = entity as ParameterizedBlock;

			if ( block != null )
			{
				Property[] inputs = ExtractInputs( block, _dragNode );

				// A single matching input is linked at once. Its number is the property index
				// divided by INPUT_ITEMS_COUNT, so a type property at index 11 gives input 1.
				// Otherwise a menu lets the user choose, and with no match it holds only the
				// separator and the cancel item.
				if ( inputs.Length == 1 )
				{
					SetLink( block, _dragNode, block.Properties.IndexOf( inputs[0] ) / MnemoIndicator.INPUT_ITEMS_COUNT );
					DraftEdit.Selection.Select( block );
				}
				else
				{
					FillDropMenu( inputs, block, _dragNode );
					_dropMenu.Show( e.X - 10, e.Y - 10 );
				}
			}
		}

		Property[] ExtractInputs( ParameterizedBlock block, ksNode dragNode )
		{
			List<Property> inputs = new List<Property>();
            
			Property[] properties = MnemoIndicator.ExtractInputProperties(block);

			// Each input takes INPUT_ITEMS_COUNT (8) consecutive properties. The one at offset 3 is
			// checked for type, so the inputs are at 3, 11, 19 and so on.
			for ( int i = 3; i < properties.Length; i += MnemoIndicator.INPUT_ITEMS_COUNT )
			{
				if ( IsTypeOK( dragNode, properties[i] ) )
					inputs.Add( properties[i] );
			}

			return inputs.ToArray();
		}

	    /// <summary>
	    /// A node from the dictionary browser fits any input. Otherwise the node's icon index picks
	    /// the accepted types: 0 takes any integer or floating type, 1 takes single or double, 2
	    /// bool, 3 char and 4 enum; any other icon fits nothing.
	    /// </summary>
	    bool IsTypeOK( ksNode dragNode, Property property )
		{
			if (_dictionaryBrowser != null && dragNode.Tree == _dictionaryBrowser._tree) 
				return true;

			switch ( dragNode.ImageIndex )
			{
				case 0: //Аналоговый параметр
                    switch (property.Type)
                    {
                        case Property.TYPE_BYTE:
                        case Property.TYPE_SBYTE:
                        case Property.TYPE_UINT16:
                        case Property.TYPE_INT16:
                        case Property.TYPE_UINT32:
                        case Property.TYPE_INT32:
                        case Property.TYPE_UINT64:
                        case Property.TYPE_INT64:
                        case Property.TYPE_DOUBLE:
                        case Property.TYPE_SINGLE:
                        return true;
                    }
                    break;
				case 1: //Иконка расчетного параметра
                    switch (property.Type)
                    {
                       case Property.TYPE_SINGLE:
                        case Property.TYPE_DOUBLE:
                        return true;
                    }
                    break;
				case 2: //Переменная
                    if (property.Type == Property.TYPE_BOOL)
                        return true;
                    break;
				case 3: //Флаг
                    if (property.Type == Property.TYPE_CHAR)
                        return true;
                    break;
				case 4: //Дискретный параметр
                     if (property.Type == Property.TYPE_ENUM)
                        return true;
                    break;
			}

			return false;
		}

	    bool IsDictionaryTypeOK( ksNode node, Property property )
		{
			var data = (string)node.Data;

			switch ( property.Type )
			{
                case Property.TYPE_CHAR: // Флаг
                    return true;
                case Property.TYPE_BOOL:
					bool b = false;
					return Boolean.TryParse( data, out b );
				case Property.TYPE_BYTE:
					byte c = 0;
					return Byte.TryParse( data, out c );
				case Property.TYPE_SBYTE:
					sbyte d = 0;
					return SByte.TryParse( data, out d );
				case Property.TYPE_UINT16:
					byte e = 0;
					return Byte.TryParse( data, out e );
				case Property.TYPE_INT16:
					byte f = 0;
					return Byte.TryParse( data, out f );
				case Property.TYPE_UINT32:
					byte g = 0;
					return Byte.TryParse( data, out g );
				case Property.TYPE_INT32:
					byte i = 0;
					return Byte.TryParse( data, out i );
				case Property.TYPE_UINT64:
					byte j = 0;
					return Byte.TryParse( data, out j );
				case Property.TYPE_INT64:
					byte k = 0;
					return Byte.TryParse( data, out k );
				case Property.TYPE_DECIMAL:
					byte m = 0;
					return Byte.TryParse( data, out m );
				case Property.TYPE_SINGLE:
					byte n = 0;
					return Byte.TryParse( data, out n );
				case Property.TYPE_DOUBLE:
					byte o = 0;
					return Byte.TryParse( data, out o );
                case Property.TYPE_STRING: // Строковый параметр
					byte p = 0;
					return Byte.TryParse( data, out p );
                case Property.TYPE_ENUM:
					byte r = 0;
					return Byte.TryParse( data, out r );
			}

			return false;
		}

	    void FillDropMenu( Property[] inputs, ParameterizedBlock block, ksNode dragNode )
		{
			// The menu is rebuilt on each drop, so its items always refer to the current block.
			_dropMenu.Items.Clear();

			for ( var n = 0; n < inputs.Length; n++ )
			{
			    var item = new ToolStripMenuItem(inputs[n].Name);

				// Reads the block's input index from Tag rather than from the loop variable n.
				item.Click += ( sender, e ) =>
					{
						int i = (int)( (ToolStripMenuItem)sender ).Tag;

						SetLink( block, _dragNode, i );
						DraftEdit.Selection.Select( block );
					};

				item.Tag = block.Properties.IndexOf( inputs[n] ) / MnemoIndicator.INPUT_ITEMS_COUNT;

				_dropMenu.Items.Add( item );
			}

			_dropMenu.Items.Add( "-" );
			// The cancel item has no handler, so choosing it just closes the menu without linking.
			_dropMenu.Items.Add( "Отмена" );
		}

		/// <summary>
		/// Writes protocol, path and parameter into properties n*8, n*8+1 and n*8+2. For example,
		/// input 2 uses properties 16, 17 and 18. A node from none of the browsers writes empty
		/// strings.
		/// </summary>
		void SetLink( ParameterizedBlock block, ksNode dragNode, int inputIndex )
		{
			var protocol = "";
			var path     = "";
			var param    = "";

			if ( _opcBrowser != null && dragNode.Tree == _opcBrowser.Tree )
			{
				protocol = "OPC";
				path     = ( (ksOpcServer)dragNode.Root.Data ).ProgID;
				param    = ( (OpcItem)dragNode.Data ).ItemID;

			}
			else if ( _udpBrowser != null && dragNode.Tree == _udpBrowser.Tree )
			{
				protocol = "OpcUdp";
				var deviceId = ((DeviceData)dragNode.Root.Data).id;
				var pointId = ( (ItemData)dragNode.Data ).id;
				// Path and parameter combine an id with the node text; device 5 named Pump gives
				// the path (5) Pump.
				path     = string.Format("({0}) {1}", deviceId, dragNode.Root.Text);
				param    = string.Format( "({0}) {1}", pointId, dragNode.Text);
			}
			else if ( _dictionaryBrowser != null && dragNode.Tree == _dictionaryBrowser._tree )
			{
				protocol = "DICTIONARY";
				path     = _dictionaryBrowser.Text;
				// A dictionary root node gives an empty parameter, and a child gives the parent's
				// text, a slash, then its own text.
				param    = dragNode.Parent == null ? "" : string.Concat(dragNode.Parent.Text, '/', dragNode.Text);
			}

			// The three target properties are cast to PropertyString, so the first three items of
			// an input must be string properties.
			var n = inputIndex * MnemoIndicator.INPUT_ITEMS_COUNT;
			((PropertyString)block.Properties[n]).Value = protocol;
			((PropertyString)block.Properties[n + 1]).Value = path;
			((PropertyString)block.Properties[n + 2]).Value = param;
		}

		/// <summary>
		/// Checks the browsers in a fixed order (OPC, measurement points, dictionary) and returns
		/// the first dragged node, or null when none reports one.
		/// </summary>
		ksNode GetDraggedNode()
		{
			ksNode node = null;

			if ( IsOpcBrowserDragged() )
				node = _opcBrowser.DraggedNode;
			else if ( IsOpcUdpDragged() )
				node = _udpBrowser.DraggedNode;
			else if ( IsDictionaryDragged() )
				node = _dictionaryBrowser.DraggedNode;

			return node;
		}

		bool IsOpcBrowserDragged()
		{
			return _opcBrowser != null && _opcBrowser.DraggedNode != null;
		}

		bool IsOpcUdpDragged()
		{
			return _udpBrowser != null && _udpBrowser.DraggedNode != null;
		}

	    bool IsDictionaryDragged()
		{
			return _dictionaryBrowser != null && _dictionaryBrowser.DraggedNode != null;
		}

		#endregion

		#region Menu.View handlers

		/// <summary>
		/// Toggles the overlay by adding or removing the Paint handler; Invalidate repaints at once
		/// so the change shows immediately.
		/// </summary>
		void showAttachment_Click( object sender, EventArgs e )
		{
			var item = (ToolStripMenuItem)sender;
			item.Checked = !item.Checked;

			if ( item.Checked )
				_panel.Paint += _panel_Paint;
			else
				_panel.Paint -= _panel_Paint;

			_panel.Invalidate();
		}

		/// <summary>
		/// Bindings are drawn only for selected entities that are indicators.
		/// </summary>
		void _panel_Paint( object sender, PaintEventArgs e )
		{
			foreach ( Entity entity in DraftEdit.Selection )
				if ( MnemoIndicator.IsIndicator( entity ) )
					DrawLinks( entity as ParameterizedBlock, e.Graphics );
		}

		/// <summary>
		/// Draws one line per input, starting at the block's location in view coordinates, each on
		/// an opaque yellow box sized to its text and moving down 16 pixels per input; a block with
		/// no inputs draws nothing.
		/// </summary>
		void DrawLinks( ParameterizedBlock block, Graphics graphics )
		{
			PointF point = DraftEdit.PointToView( block.Location );
			int count = MnemoIndicator.GetInputsCount( block );

			if ( count > 0 )
				using ( var brush = new SolidBrush( Color.FromArgb( unchecked ( (int)0xFFFFFF00 ) ) ) )
				{
					for ( int i = 0; i < count; i++ )
					{
						string s = GetInputAttachment( block, i );
					    var size = graphics.MeasureString(s, _panel.Font);
						graphics.FillRectangle( brush, point.X, point.Y, size.Width, size.Height );
						graphics.DrawString( s, _panel.Font, Brushes.Navy, point );
						point.Y += 16;
					}
				}
		}

		/// <summary>
		/// Builds one overlay line from the input's three string properties, with ??? for any null
		/// or empty part: protocol OPC, empty path and parameter X give Вход: OPC/???/X.
		/// </summary>
		string GetInputAttachment( ParameterizedBlock block, int inputIndex )
		{
			var n = inputIndex * MnemoIndicator.INPUT_ITEMS_COUNT;
			var protocol = ((PropertyString)block.Properties[n]).Value;
			var path = ((PropertyString)block.Properties[n + 1]).Value;
			var param = ((PropertyString)block.Properties[n + 2]).Value;
			return string.Format("Вход: {0}/{1}/{2}",
				protocol == null || protocol == "" ? "???" : protocol,
				path == null || path == "" ? "???" : path,
				param == null || param == "" ? "???" : param
				);
		}

		#endregion

		/// <summary>
		/// Reuses the viewer given to the reader-based constructor; otherwise it creates one
		/// without arguments on the first call.
		/// </summary>
		protected override Viewer CreateViewer()
		{
			if ( _viewer == null )
				_viewer = new MnemoViewer( (string[])null );

			return _viewer;
		}

	    private void onFormDisposed( object sender, EventArgs e )
	    {
	        weldeMexForm.Instance.addLogLine( string.Format( "{0}: Ликвидация формы...", _config.name ) );

	        // Освободить ресурсы формы
	        if ( _viewer != null )
	            _viewer.Dispose();

	        weldeMexForm.Instance.addLogLine( string.Format( "{0}: Ликвидация формы OK.", _config.name ) );
	    }
	}
}
