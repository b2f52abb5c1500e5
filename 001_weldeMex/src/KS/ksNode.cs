using System;
using System.Collections;
using System.Collections.Generic;

namespace weldeMex.KS {
/// <summary>
/// Узел дерева ksTree. Создается только через ksNodes.Add/Insert или ksTree.Add.
/// </summary>
public class ksNode {

   /* Fields */
   internal int id, tag, index, height;
   internal int imageIndex = -1, styleIndex = -1;
   internal string text = "";
   internal object data;
   internal byte state, dataMen = 255;
   internal bool visible, expanded, hasChildren, rowSelect, wordWrap, centering, autoRefresh;
   internal bool enabled = true, autoHeight = true, userBool1, userBool2;
   internal ksNodes owner, children;
   // The display list, rebuilt by the tree on the outermost EndUpdate: the next displayed row and
   // this row's position in tree.visibleNodes (-1 when not displayed).
   internal ksNode nextVisible;
   internal int visIndex = -1;
   // Width of the text as last measured, and whether height/textWidth are still valid.
   internal int textWidth, textHeight;
   internal bool measured;

   internal ksNode() {
   }

   /* Properties */

   public string Text {
      get { return text; }
      set { _setText(value); }
   }

   public object Data {
      get { return data; }
      set { data = value; }
   }

   public int ID {
      get { return id; }
      set { id = value; }
   }

   public int Tag {
      get { return tag; }
      set { tag = value; }
   }

   public int ImageIndex {
      get { return imageIndex; }
      set { _setImageIndex(value); }
   }

   /// <summary>Индекс значка состояния в StateImages стиля</summary>
   public byte State {
      get { return state; }
      set { _setState(value); }
   }

   public int StyleIndex {
      get { return styleIndex; }
      set { _setStyleIndex(value); }
   }

   /// <summary>Индекс набора DataMan в tree.DataMen, 255 - нет</summary>
   public byte DataMen {
      get { return dataMen; }
      set { dataMen = value; }
   }

   public bool UserBool1 {
      get { return userBool1; }
      set { userBool1 = value; }
   }

   public bool UserBool2 {
      get { return userBool2; }
      set { userBool2 = value; }
   }

   public bool Visible {
      get { return visible; }
      set { _setVisible(value); }
   }

   public bool RowSelect {
      get { return rowSelect; }
      set { _setRowSelect(value); }
   }

   public bool Enabled {
      get { return enabled; }
      set { _setEnabled(value); }
   }

   public bool WordWrap {
      get { return wordWrap; }
      set { _setWordWrap(value); }
   }

   public bool Centering {
      get { return centering; }
      set { _setCentering(value); }
   }

   public bool AutoRefresh {
      get { return autoRefresh; }
      set { _setAutoRefresh(value); }
   }

   public bool AutoHeight {
      get { return autoHeight; }
      set { _setAutoHeight(value); }
   }

   /// <summary>Показывать плюс, даже если дочерних узлов еще нет (они загружаются при раскрытии)</summary>
   public bool HasChildren {
      get { return _getHasChildren(); }
      set { _setHasChildren(value); }
   }

   /// <summary>Высота строки; установка отключает AutoHeight</summary>
   public int Height {
      get { return height; }
      set { _setHeight(value); }
   }

   public bool Expanded {
      get { return expanded; }
      set { _setExpanded(value); }
   }

   public bool Focused {
      get { return _getFocused(); }
      set { _setFocused(value); }
   }

   /// <summary>Узел входит в tree.Selected</summary>
   public bool Selected {
      get { return _getSelected(); }
      set { _setSelected(value); }
   }

   public ksTree Tree {
      get { return _getTree(); }
   }

   public ksNodes Owner {
      get { return owner; }
   }

   public ksNode Parent {
      get { return _getParent(); }
   }

   public ksNode Root {
      get { return _getRoot(); }
   }

   public int Level {
      get { return _getLevel(); }
   }

   /// <summary>Позиция в Owner; установка перемещает узел</summary>
   public int Index {
      get { return index; }
      set { _setIndex(value); }
   }

   public ksNodes Children {
      get { return _getChildren(); }
   }

   public ksNode Next {
      get { return _getNext(); }
   }

   public ksNode Prev {
      get { return _getPrev(); }
   }

   public ksNode NextSibling {
      get { return (index + 1 < owner.nodes.Count) ? owner.nodes[index + 1] : null; }
   }

   public ksNode PrevSibling {
      get { return _getPrevSibling(); }
   }

   public ksNode PrevVisibleSibling {
      get {
         for (int i = index - 1; i >= 0; i--)
            if (owner.nodes[i].visible) return owner.nodes[i];
         return null;
      }
   }

   public ksNode FirstChild {
      get { return (children != null && children.nodes.Count > 0) ? children.nodes[0] : null; }
   }

   public ksNode LastChild {
      get { return (children != null && children.nodes.Count > 0) ? children.nodes[children.nodes.Count - 1] : null; }
   }

   /// <summary>Следующая отображаемая строка дерева</summary>
   public ksNode NextVisible {
      get { return nextVisible; }
   }

   /// <summary>Самый последний потомок, или сам узел, если потомков нет</summary>
   public ksNode LastDescendant {
      get {
         ksNode n = _getLastDescendant();
         return n ?? this;
      }
   }

   /* Methods */

   public void Expand(bool recurse) {
      _doExpand(recurse);
   }

   public void Free() {
      _doFree();
   }

   /// <summary>Копирует все свойства и поддерево узла src (кроме фокуса и выделения)</summary>
   public void Copy(ksNode src) {
      _doCopy(src);
   }

   /// <summary>Узел является предком node</summary>
   public bool IsAncestorTo(ksNode node) {
      for (ksNode n = node == null ? null : node.owner == null ? null : node.owner.owner; n != null;
           n = n.owner == null ? null : n.owner.owner)
         if (n == this) return true;
      return false;
   }

   public void Edit() {
      _doEdit();
   }

   /// <summary>Раскрывает всех предков, чтобы узел стал отображаемым</summary>
   public void ExpandParents() {
      ksTree tree = _getTree();
      if (tree != null) tree.BeginUpdate();
      try {
         for (ksNode p = _getParent(); p != null; p = p._getParent())
            if (!p.expanded) p._setExpanded(true);
      } finally {
         if (tree != null) tree.EndUpdate();
      }
   }

   public void ScrollInView() {
      ksTree tree = _getTree();
      if (tree != null) tree._doScrollInView(this);
   }

   public NodeGeometry GetGeometry() {
      ksTree tree = _getTree();
      return tree == null ? new NodeGeometry() : tree._doGetGeometry(this);
   }

   /// <summary>Тексты узлов от корня до этого узла</summary>
   public string[] GetPath() {
      List<string> path = new List<string>();
      for (ksNode n = this; n != null; n = n._getParent())
         path.Insert(0, n.text);
      return path.ToArray();
   }

   /* Internal property implementations */

   internal ksTree _getTree() {
      return owner == null ? null : owner.tree;
   }

   /// <summary>
   /// Null at the top of the tree's current root collection, so after ksTree.EnterNode the
   /// entered node's children have no parent.
   /// </summary>
   internal ksNode _getParent() {
      if (owner == null || owner._isRoot()) return null;
      return owner.owner;
   }

   internal ksNode _getRoot() {
      ksNode n = this;
      for (ksNode p = _getParent(); p != null; p = p._getParent())
         n = p;
      return n;
   }

   internal int _getLevel() {
      int level = 0;
      for (ksNode p = _getParent(); p != null; p = p._getParent())
         level++;
      return level;
   }

   internal ksNodes _getChildren() {
      if (children == null) {
         children = new ksNodes();
         children.owner = this;
         children.tree = _getTree();
      }
      return children;
   }

   internal bool _getHasChildren() {
      return hasChildren || (children != null && children.nodes.Count > 0);
   }

   /// <summary>
   /// Depth first over all nodes, shown or not: the first child, else the next sibling of this
   /// node or of the nearest ancestor that has one. Null after the last node of the root collection.
   /// </summary>
   internal ksNode _getNext() {
      if (children != null && children.nodes.Count > 0)
         return children.nodes[0];
      for (ksNode n = this; n != null; n = n._getParent()) {
         if (n.owner == null) break;
         if (n.index + 1 < n.owner.nodes.Count)
            return n.owner.nodes[n.index + 1];
      }
      return null;
   }

   internal ksNode _getPrev() {
      if (owner == null) return null;
      if (index == 0) return _getParent();
      ksNode result = owner.nodes[index - 1];
      ksNode last = result._getLastDescendant();
      return last ?? result;
   }

   internal ksNode _getPrevSibling() {
      return (owner != null && index > 0) ? owner.nodes[index - 1] : null;
   }

   /// <summary>Null when the node has no children, unlike LastDescendant.</summary>
   internal ksNode _getLastDescendant() {
      if (children == null || children.nodes.Count == 0) return null;
      ksNode result = children.nodes[children.nodes.Count - 1];
      ksNode last = result._getLastDescendant();
      return last ?? result;
   }

   internal NodeStyle _getStyle() {
      ksTree tree = _getTree();
      if (tree == null) return ksTree.emptyStyle;
      if (tree.styles != null && styleIndex >= 0 && styleIndex < tree.styles.Count)
         return tree.styles[styleIndex];
      return tree.defaultStyle;
   }

   internal bool _getFocused() {
      ksTree tree = _getTree();
      return tree != null && tree.focusedNode == this;
   }

   /// <summary>Goes through the tree's focus change, so PreChange may veto it.</summary>
   internal void _setFocused(bool value) {
      ksTree tree = _getTree();
      if (tree == null) return;
      if (value) tree._setFocusedNode(this);
      else if (tree.focusedNode == this) tree._setFocusedNode(null);
   }

   internal bool _getSelected() {
      ksTree tree = _getTree();
      return tree != null && tree.selected.Contains(this);
   }

   internal void _setSelected(bool value) {
      ksTree tree = _getTree();
      if (tree != null) tree._doSelect(this, value);
   }

   /// <summary>
   /// Every setter that changes how the row looks runs inside the tree's Begin/EndUpdate, so the
   /// display list is rebuilt and OnEndUpdate reaches the grid and strips.
   /// </summary>
   private ksTree begin() {
      ksTree tree = _getTree();
      if (tree != null) tree.BeginUpdate();
      return tree;
   }

   private static void end(ksTree tree) {
      if (tree != null) tree.EndUpdate();
   }

   internal void _setText(string value) {
      ksTree tree = begin();
      text = value ?? "";
      measured = false;
      end(tree);
   }

   internal void _setImageIndex(int value) {
      ksTree tree = begin();
      imageIndex = value;
      measured = false;
      end(tree);
   }

   internal void _setState(byte value) {
      ksTree tree = begin();
      state = value;
      end(tree);
   }

   internal void _setStyleIndex(int value) {
      ksTree tree = begin();
      styleIndex = value;
      measured = false;
      end(tree);
   }

   internal void _setVisible(bool value) {
      ksTree tree = begin();
      visible = value;
      if (!value && tree != null) tree.leaveHidden(this);
      end(tree);
   }

   internal void _setRowSelect(bool value) {
      ksTree tree = begin();
      rowSelect = value;
      end(tree);
   }

   internal void _setEnabled(bool value) {
      ksTree tree = begin();
      enabled = value;
      end(tree);
   }

   internal void _setWordWrap(bool value) {
      ksTree tree = begin();
      wordWrap = value;
      measured = false;
      end(tree);
   }

   internal void _setCentering(bool value) {
      ksTree tree = begin();
      centering = value;
      end(tree);
   }

   internal void _setAutoRefresh(bool value) {
      autoRefresh = value;
   }

   internal void _setAutoHeight(bool value) {
      ksTree tree = begin();
      autoHeight = value;
      measured = false;
      end(tree);
   }

   internal void _setHasChildren(bool value) {
      ksTree tree = begin();
      hasChildren = value;
      end(tree);
   }

   /// <summary>
   /// The value passes PreSetHeight and is kept in the field height, which ksGrid reads directly.
   /// </summary>
   internal void _setHeight(int value) {
      ksTree tree = begin();
      autoHeight = false;
      height = tree == null ? value : tree.preSetHeight(this, value);
      measured = true;
      end(tree);
   }

   internal void _setExpanded(bool value) {
      ksTree tree = _getTree();
      if (tree == null) expanded = value;
      else tree._doSetExpanded(this, value);
   }

   /// <summary>
   /// Moves the node inside its owner; the index refers to the list after the node is taken out.
   /// </summary>
   internal void _setIndex(int value) {
      if (owner == null || value == index) return;
      ksTree tree = begin();
      ksNodes list = owner;
      list.nodes.RemoveAt(index);
      if (value < 0) value = 0;
      if (value > list.nodes.Count) value = list.nodes.Count;
      list.nodes.Insert(value, this);
      list.reindex(0);
      end(tree);
   }

   internal void _doExpand(bool recurse) {
      ksTree tree = begin();
      try {
         _setExpanded(true);
         if (recurse && children != null)
            foreach (ksNode n in children.nodes)
               n._doExpand(true);
      } finally {
         end(tree);
      }
   }

   internal void _doEdit() {
      ksTree tree = _getTree();
      if (tree != null) tree.editNode(this);
   }

   /// <summary>
   /// Removes the node with its subtree. A focus inside the subtree moves to the next sibling,
   /// else the previous one, else the parent, without PostChange.
   /// </summary>
   internal void _doFree() {
      if (owner == null) return;
      ksTree tree = begin();
      try {
         if (tree != null) tree.leaveRemoved(this);
         ksNodes list = owner;
         list.nodes.RemoveAt(index);
         list.reindex(index);
         owner = null;
         if (children != null) children._setTree(null);
      } finally {
         end(tree);
      }
   }

   /// <summary>
   /// Every property, Data and Visible included, and the whole subtree of src are copied; the
   /// source may belong to another tree.
   /// </summary>
   internal void _doCopy(ksNode src) {
      ksTree tree = begin();
      try {
         id = src.id; tag = src.tag; text = src.text; data = src.data;
         imageIndex = src.imageIndex; styleIndex = src.styleIndex;
         state = src.state; dataMen = src.dataMen; height = src.height;
         visible = src.visible; expanded = src.expanded; hasChildren = src.hasChildren;
         rowSelect = src.rowSelect; wordWrap = src.wordWrap; centering = src.centering;
         autoRefresh = src.autoRefresh; enabled = src.enabled; autoHeight = src.autoHeight;
         userBool1 = src.userBool1; userBool2 = src.userBool2;
         measured = false;
         if (src.children != null && src.children != children)
            _getChildren()._doCopy(src.children);
         else if (src.children == null && children != null)
            children._doClear();
      } finally {
         end(tree);
      }
   }
}

/// <summary>
/// Список узлов: корневой список дерева или дочерние узлы узла Owner.
/// </summary>
public class ksNodes : IEnumerable<ksNode> {

   internal ksNode owner;
   internal ksTree tree;
   internal List<ksNode> nodes = new List<ksNode>();

   /* Properties */

   public int Count {
      get { return nodes.Count; }
   }

   public ksNode this[int index] {
      get { return nodes[index]; }
   }

   public ksNode First {
      get { return nodes.Count > 0 ? nodes[0] : null; }
   }

   public ksNode Last {
      get { return nodes.Count > 0 ? nodes[nodes.Count - 1] : null; }
   }

   /// <summary>Самый последний узел списка вместе с потомками, null для пустого списка</summary>
   public ksNode LastDescendant {
      get { ksNode last = Last; return last == null ? null : last.LastDescendant; }
   }

   /// <summary>Узел, которому принадлежит список; null для корневого списка дерева</summary>
   public ksNode Owner {
      get { return owner; }
   }

   /* Methods */

   /// <summary>Добавляет скрытый узел (Visible = RowSelect = false)</summary>
   public ksNode Add() {
      return _doInsert(nodes.Count);
   }

   public ksNode Insert(int index) {
      return _doInsert(index);
   }

   public void RemoveAt(int index) {
      nodes[index]._doFree();
   }

   public void Clear() {
      _doClear();
   }

   public IEnumerator<ksNode> GetEnumerator() {
      return nodes.GetEnumerator();
   }

   IEnumerator IEnumerable.GetEnumerator() {
      return nodes.GetEnumerator();
   }

   /* Internal routines */

   /// <summary>True for the tree's current root collection or a detached one.</summary>
   internal bool _isRoot() {
      return owner == null || (tree != null && tree.nodes == this);
   }

   internal void reindex(int from) {
      for (int i = from; i < nodes.Count; i++)
         nodes[i].index = i;
   }

   internal void _setTree(ksTree value) {
      tree = value;
      foreach (ksNode n in nodes)
         if (n.children != null) n.children._setTree(value);
   }

   internal ksNode _doInsert(int index) {
      if (tree != null) tree.BeginUpdate();
      ksNode node = new ksNode();
      node.owner = this;
      nodes.Insert(index, node);
      reindex(index);
      if (tree != null) tree.EndUpdate();
      return node;
   }

   internal void _doClear() {
      if (tree != null) tree.BeginUpdate();
      try {
         for (int i = nodes.Count; i > 0; i--)
            nodes[i - 1]._doFree();
      } finally {
         if (tree != null) tree.EndUpdate();
      }
   }

   /// <summary>Replaces the list's nodes with deep copies of the nodes of src.</summary>
   internal void _doCopy(ksNodes src) {
      if (tree != null) tree.BeginUpdate();
      try {
         _doClear();
         foreach (ksNode n in src.nodes)
            _doInsert(nodes.Count)._doCopy(n);
      } finally {
         if (tree != null) tree.EndUpdate();
      }
   }
}
}
