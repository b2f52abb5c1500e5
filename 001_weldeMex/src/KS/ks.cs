/*
 * Declares the shared types of the ks tree and grid controls: event handler delegates, an internal
 * struct that holds a node's state, internal enums for the grid's interaction state and for
 * selection operations, and the public ScaleFactor time scale. It contains no executable logic.
 */
using System;

namespace weldeMex.KS
{
	#region Delegates

	/// <summary>
	/// Each delegate takes a sender and an args object, so handlers are attached to events with +=;
	/// the Cancel variants take args through which a handler can veto the action, as
	/// NodeCancelEventArgs.Cancel does for TreeDragger.PreDrag.
	/// </summary>
	public delegate void CellCancelEventHandler(object sender, CellCancelEventArgs e);
	public delegate void CellEventHandler(object sender, CellEventArgs e);
	public delegate void CellMouseEventHandler(object sender, CellMouseEventArgs e);
	public delegate void CellPaintEventHandler(object sender, CellPaintEventArgs e);
	public delegate void ColumnCancelEventHandler(object sender, ColumnCancelEventArgs e);
	public delegate void ColumnCancelSizingEventHandler(object sender, ColumnCancelSizingEventArgs e);
	public delegate void ColumnEventHandler(object sender, ColumnEventArgs e);
	public delegate void ColumnMovingEventHandler(object sender, ColumnMovingEventArgs e);
	public delegate void DataManChildInitEventHandler(object sender, DataManChildInitEventArgs e);
	public delegate void DataManGetChildrenEventHandler(object sender, DataManGetChildrenEventArgs e);
	public delegate void EditedEventHandler(object sender, EditedEventArgs e);
	public delegate void MoveSliderEventHandler(object sender, MoveSliderEventArgs e);
	public delegate void NodeDrawEventHandler(object sender, NodeDrawEventArgs e);
	public delegate void NodeEditedEventHandler(object sender, NodeEditedEventArgs e);
	public delegate void NodeEventHandler(object sender, NodeEventArgs e);
	public delegate void NodeGetPathEventHandler(object sender, NodeGetPathEventArgs e);
	public delegate void NodeMouseEventHandler(object sender, NodeMouseEventArgs e);
	public delegate void NodePlusMunusDrawEventHandler(object sender, NodePlusMinusDrawEventArgs e);
	public delegate void NodePreExpandEventHandler(object sender, NodePreExpandEventArgs e);
	/// <summary>
	/// NodeRowPaint and PlusMinusDraw lack the EventHandler suffix but have the same
	/// sender-and-args shape.
	/// </summary>
	public delegate void NodeRowPaint(object sender, NodeRowPaintEventArgs e);
	public delegate void NodeSetHeightEventHandler(object sender, NodeSetHeightEventArgs e);
	public delegate void NodeSetTextEventHandler(object sender, NodeSetTextEventArgs e);
	public delegate void PlusMinusDraw(object sender, PlusMinusDrawEventArgs e);
	public delegate void PreMoveSliderEventHandler(object sender, PreMoveSliderEventArgs e);
	public delegate void RowCancelSizingEventHandler(object sender, RowCancelSizingEventArgs e);
	public delegate void RowEventHandler(object sender, RowEventArgs e);
	public delegate void ScrollTimeEventHandler(object sender, ScrollTimeEventArgs e);

	#endregion

	#region Structures

	/// <summary>Состояние узла при входе</summary>
	internal struct EnterNode
	{
		/// <summary>
		/// Because EnterNode is a struct, assigning it copies it: the copy shares the node
		/// references but has its own expanded flag and counts.
		/// </summary>
		internal ksNodes nodes;
		internal ksNode node;
		internal ksNode top;
		internal ksNode focused;
		internal bool expanded;
		internal int visibleCount;
		internal int countAll;
	}

	#endregion

	#region Enum values

	/// <summary>Состояние таблицы</summary>
	internal enum GridState
	{
		/// <summary>Нет специального предварительного состояния</summary>
		Normal,

		/// <summary>Выделяются строки или столбцы</summary>
		Selecting,

		/// <summary>Изменение высоты строки</summary>
		RowSizing,

		/// <summary>Изменение ширины столбца</summary>
		ColSizing,

		/// <summary>Перемещение строки</summary>
		RowMoving,

		/// <summary>Перемещение столбца</summary>
		ColMoving
	}

	/// <summary>Операция выделения</summary>
	internal enum SelectionOperation
	{
		/// <summary>Сбрасывает все выделение, выделяет новый набор узлов</summary>
		Replace,

		/// <summary>Добавляет новые узлы в набор выделения, не убирая старое выделение</summary>
		Add,

		/// <summary>Удаляет новые узлы из набора выделения</summary>
		Subtract
	}

	/// <summary>Масштаб</summary>
	public enum ScaleFactor
	{
		/// <summary>
		/// Members take the implicit values 0 to 20 in declaration order, from Year to MSec;
		/// inserting or reordering a member shifts the value of every later one.
		/// </summary>
		Year,
		Quarter,
		Month,
		Week,
		Day,
		Hour6,
		Hour4,
		Hour3,
		Hour1_3,
		Hour1_4,
		Min15,
		Min5,
		Min,
		Sec15,
		Sec5,
		Sec,
		MSec200,
		MSec100,
		MSec20,
		MSec10,
		MSec
	}

	#endregion
}
