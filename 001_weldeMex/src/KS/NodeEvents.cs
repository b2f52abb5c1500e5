using System;
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex.KS {

/* ============================================================
				EditedEventArgs
=============================================================== */

public class EditedEventArgs : EventArgs {
	/// <summary>
	/// The text entered in the edit box.
	/// </summary>
	public string Text;
	/// <summary>
	/// Set to false to reject the entered text.
	/// </summary>
	public bool OK;

	public EditedEventArgs(string text, bool ok) {
		Text = text;
		OK = ok;
	}
}

/* ============================================================
				NodeCancelEventArgs
=============================================================== */

public class NodeCancelEventArgs : NodeEventArgs {
	/// <summary>
	/// Set to true to cancel the event.
	/// </summary>
	public bool Cancel;

	public NodeCancelEventArgs(ksNode node) : base(node) {
		Cancel = false;
	}
}

/* ============================================================
				NodeMouseEventArgs
=============================================================== */

public class NodeMouseEventArgs : NodeEventArgs {
	/// <summary>
	/// The mouse event in the tree's client coordinates.
	/// </summary>
	public MouseEventArgs Mouse;

	public NodeMouseEventArgs(ksNode node, MouseEventArgs e) : base(node) {
		Mouse = e;
	}
}

/* ============================================================
				NodeEditedEventArgs
=============================================================== */

public class NodeEditedEventArgs : NodeEventArgs {
	/// <summary>
	/// The new text. Node.Text still holds the old one while the event runs.
	/// </summary>
	public string Text;

	public NodeEditedEventArgs(ksNode node, string text) : base(node) {
		Text = text;
	}
}

/* ============================================================
				NodeDrawEventArgs
=============================================================== */

public class NodeDrawEventArgs : NodeEventArgs {
	public Graphics Graphics;
	/// <summary>
	/// Where the node's parts were drawn, in tree client coordinates.
	/// </summary>
	public NodeGeometry NodeGeometry;

	public NodeDrawEventArgs(ksNode node, Graphics graphics, NodeGeometry geometry) : base(node) {
		Graphics = graphics;
		NodeGeometry = geometry;
	}
}

/* ============================================================
				NodePreExpandEventArgs
=============================================================== */

public class NodePreExpandEventArgs : NodeEventArgs {
	/// <summary>
	/// Set to true to keep the node collapsed.
	/// </summary>
	public bool Cancel;

	public NodePreExpandEventArgs(ksNode node) : base(node) {
	}
}

/* ============================================================
				NodePlusMinusDrawEventArgs
=============================================================== */

public class NodePlusMinusDrawEventArgs : NodeEventArgs {
	public Rectangle PlusMinusRect;
	public Graphics Graphics;
	/// <summary>
	/// Clear to suppress the default plus/minus image.
	/// </summary>
	public bool DoDefaultDraw;

	public NodePlusMinusDrawEventArgs(ksNode node, Rectangle rect, Graphics graphics) : base(node) {
		PlusMinusRect = rect;
		Graphics = graphics;
		DoDefaultDraw = true;
	}
}

/* ============================================================
				PlusMinusDrawEventArgs
=============================================================== */

public class PlusMinusDrawEventArgs : EventArgs {
	public GridColumn Column;
	public Rectangle Rect;
	public Graphics Graphics;
	/// <summary>
	/// Clear to suppress the default plus/minus image.
	/// </summary>
	public bool DoDefaultDraw;

	public PlusMinusDrawEventArgs(GridColumn column, Rectangle rect, Graphics graphics) {
		Column = column;
		Rect = rect;
		Graphics = graphics;
		DoDefaultDraw = true;
	}
}

/* ============================================================
				NodeSetTextEventArgs
=============================================================== */

public class NodeSetTextEventArgs : NodeEventArgs {
	public string Text;

	public NodeSetTextEventArgs(ksNode node, string text) : base(node) {
		Text = text;
	}
}

/* ============================================================
				NodeSetHeightEventArgs
=============================================================== */

public class NodeSetHeightEventArgs : NodeEventArgs {
	/// <summary>
	/// The row height about to be stored; handlers may change it.
	/// </summary>
	public int NewHeight;

	public NodeSetHeightEventArgs(ksNode node, int newHeight) : base(node) {
		NewHeight = newHeight;
	}
}
}
