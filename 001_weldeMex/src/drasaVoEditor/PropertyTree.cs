using System;
using weldeMex.KS;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    /// <summary>
    /// Builds the property tree for a drawing element. The single instance is created on first
    /// access, with no locking.
    /// </summary>
    public class PropertyTree
    {
        /// <summary>
        /// Возвращает экземпляр текущего класса (singleton)
        /// </summary>
        public static PropertyTree Instance
        {
            get { return (_instance == null ? _instance = new PropertyTree() : _instance); }
        }

        protected static PropertyTree _instance;

        /// <summary>
        /// Конструктор
        /// </summary>
        protected PropertyTree()
        {
        }

        /// <summary>
        /// Создает узлы дерева по сущности
        /// </summary>
        /// <param name="draftEdit">Редактор чертежа</param>
        /// <param name="entity">Сущность</param>
        /// <param name="root">Корневой узел</param>
        public void EntityToNode(DraftEdit draftEdit, Entity entity, ksNode root)
        {
            root.Data = entity;
            if (entity is Block)
            {
                root.Text = string.Format("БЛОК '{0}'", ((Block)entity).SpecificationID);
            }
            else
            {
                root.Text = entity.Name.ToUpper();
            }

            // создаем узлы
            CreatePropertyNodes(entity, root);

            if (entity is ParameterizedBlock)
            {
                CreateParamBlockNodes((ParameterizedBlock)entity, root);
            }

            if ((entity is StringEntity))
            {
                // This hides a child found by its position, so it depends on the order of the
                // properties from GetProperties. That position is 7 for MultiString and 5 for
                // other string entities.
                int idx = (entity is MultiString ? 7 : 5);
                root.Children[idx].Visible = false;
            }

            CreateForegroundNodes(draftEdit, entity, root);
            // ID 36 marks the background group, which FindBackgroundNode looks for.
            ksNode n = root.Tree.Add(root, Property.ID_BACKGROUND, "Фон", 0);
            CreateBackgroundsNodes(entity, n);
            // Groups are expanded only when a single element is selected.
            if (draftEdit.Selection.Count == 1) n.Expand(false);

            // устанавливаем видимость
            ShowBackground(draftEdit, root.Tree, entity);

            if (entity is Pline)
            {
                SetPlineLastSegmentParamsVisibility(draftEdit, root.Tree, (Pline)entity);
            }
        }

        /// <summary>
        /// Создает узлы дерева, соответствующие свойствам параметризованного блока.
        /// </summary>
        /// <param name="block">Параметризованный блок</param>
        /// <param name="root">Корневой узел</param>
        protected virtual void CreateParamBlockNodes(ParameterizedBlock block, ksNode root)
        {
            foreach (Property p in block.Properties)
            {
                ksNode node = root.Tree.Add(root, 0, p.Name, 0);
                node.Data = p;
                node.StyleIndex = 0;
            }
        }

        /// <summary>
        /// Создает узлы дерева, соответствующие свойствам сущности
        /// </summary>
        /// <param name="entity">Сущность, для которой создаются свойства</param>
        /// <param name="root">Корневой узел</param>
        private void CreatePropertyNodes(Entity entity, ksNode root)
        {
            AddNodes(entity.GetProperties(), root);
            // Vertex captions count from 1, while the tag holds the zero-based vertex index. For
            // the third vertex the caption shows 3 and the tag is 2.
            int index = 1;

            foreach (ksNode n in root.Children)
            {
                switch (n.ID)
                {
                    case Property.ID_LOCATION: // база.точка вставки
                        AddXY(Property.ID_LOCATION_X, Property.ID_LOCATION_Y, n);
                        break;
                    case Property.ID_POINT: // полилиния.вершины
                        n.Text += ' ' + index.ToString();
                        AddXY(Property.ID_POINT_X, Property.ID_POINT_Y, n);
                        n.Tag = n.Children[0].Tag = n.Children[1].Tag = index - 1; // индекс вершины
                        index++;
                        break;
                    case Property.ID_PLINE_SEGMENT_BULGE:
                    case Property.ID_PLINE_SEGMENT_START_WIDTH:
                    case Property.ID_PLINE_SEGMENT_END_WIDTH:
                    case Property.ID_PLINE_SEGMENT_RADIUS:
                        // A last-segment node takes the vertex index from the node just before it.
                        // These properties must therefore follow a vertex node.
                        n.Tag = n.PrevSibling.Tag; // устанавливаем номер вершины в тэг
                        break;
                }
            }
        }

        /// <summary>
        /// Создает узлы, соответствующие переднему фону сущности
        /// </summary>
        /// <param name="draftEdit">Редактор чертежа</param>
        /// <param name="entity">Сущность, для которой создаются свойства</param>
        /// <param name="root">Корневой узел</param>
        private void CreateForegroundNodes(DraftEdit draftEdit, Entity entity, ksNode root)
        {
            ksNode n = root.Tree.Add(root, Property.ID_FOREGROUND, "Линия", 0);
            AddNodes(GetForegroundProperties(), n);
            n.Children[0].Text = "По умолчанию";
            if (draftEdit.Selection.Count == 1) n.Expand(false);
        }

        /// <summary>
        /// Создает узлы, соответствующие фону сущности
        /// </summary>
        /// <param name="entity">Сущность, для которой создаются свойства</param>
        /// <param name="node">Корневой узел</param>
        private void CreateBackgroundsNodes(Entity entity, ksNode node)
        {
            // Item 38 in the list (solid) does not get a group. Its color, 44, is added directly
            // instead. The children are then, in order: 37, 44, hatch, texture, gradient, path
            // gradient and window, at indexes 0 to 6. ShowBackground relies on these indexes.
            int[] ids = GetBackgrounds();
            {
                int id = ids[0];
                node.Tree.Add(node, id, Property.Properties[id].Name, 0);
            }
            {
                int id = Property.ID_BACKGROUND_SOLID_COLOR;
                node.Tree.Add(node, id, Property.Properties[id].Name, 0);
            }

            for (int i = 2; i < ids.Length; i++)
            {
                int id = ids[i];

                ksNode t = node.Tree.Add(node, id, Property.Properties[id].Name, 0);
                AddNodes(GetBackgroundProperties(id), t);

                switch (id)
                {
                    case Property.ID_BACKGROUND_GRADIENT: // градиент - смещения
                        // These child indexes follow the order in GetGradientBackgroundProperties.
                        AddXY(Property.ID_BACKGROUND_GRADIENT_POINT1X, Property.ID_BACKGROUND_GRADIENT_POINT1Y, t.Children[2]);
                        AddXY(Property.ID_BACKGROUND_GRADIENT_POINT2X, Property.ID_BACKGROUND_GRADIENT_POINT2Y, t.Children[3]);
                        break;
                    case Property.ID_BACKGROUND_PATH_GRADIENT: // замкн.гради
                        AddXY(Property.ID_BACKGROUND_PATH_GRADIENT_CENTER_X, Property.ID_BACKGROUND_PATH_GRADIENT_CENTER_Y, t.Children[0]);

                        // This runs before the window group is added. The path gradient group is
                        // already at index 5, which is where SetPathSurroundColorsNodes looks.
                        SetPathSurroundColorsNodes(node.Tree, entity);
                        break;
                }
            }
        }

        /// <summary>
        /// Добавляет подчиненные узлы, соответствующие свойствам
        /// </summary>
        /// <param name="ids">Идентификаторы свойств</param>
        /// <param name="root">Корневой узел</param>
        private void AddNodes(int[] ids, ksNode root)
        {
            foreach (int id in ids)
            {
                root.Tree.Add(root, id, Property.Properties[id].Name, 0);
            }
        }

        /// <summary>
        /// Добавляет узлы со свойствами по координате X и по координате Y
        /// </summary>
        /// <param name="idx">Идентификатор свойства по X</param>
        /// <param name="idy">Идентификатор свойства по Y</param>
        /// <param name="node">Родительский узел</param>
        private void AddXY(int idx, int idy, ksNode node)
        {
            node.Tree.Add(node, idx, "X", 0);
            node.Tree.Add(node, idy, "Y", 0);
        }

        /// <summary>
        /// Устанавливает видимость последнего сегмента рассматриваемой полилинии.
        /// </summary>
        /// <param name="draftEdit">Редактор чертежа</param>
        /// <param name="tree">Дерево по узлам которого осуществляется поиск последнего сегмента</param>
        /// <param name="pline">Рассматриваемая полилиния</param>
        public void SetPlineLastSegmentParamsVisibility(DraftEdit draftEdit, ksTree tree, Pline pline)
        {
            // ищем сегмент
            foreach (ksNode n in tree.Nodes)
            {
                if (n.Data == pline)
                {
                    foreach (ksNode n2 in n.Children)
                    {
                        // первое свойство - отклонения в текущем сегменте
                        if (n2.ID == Property.ID_CLOSED)
                        {
                            // When the polyline is not closed, this hides the four nodes just
                            // before property 9.
                            for (int i = 1; i < 5; i++) // перебираем от первого свойства текущего сегмента до свойства цвета вершины
                            {
                                // узел вершины
                                n2.Parent.Children[n2.Index - i].Visible = pline.Closed;
                            }
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Скрывает все узлы вида заливки и устанавливает видимость соответствующим фонам,
        /// в зависимости от вида фона сущности
        /// </summary>
        /// <param name="draftEdit">Редактор чертежа</param>
        /// <param name="tree">Дерево свойств</param>
        /// <param name="entity">Сущность</param>
        public void ShowBackground(DraftEdit draftEdit, ksTree tree, Entity entity)
        {
            ksNode node = FindBackgroundNode(tree.Nodes, entity);
            tree.BeginUpdate();
            foreach (ksNode n in node.Children)
            {
                foreach (ksNode n2 in n.Children)
                {
                    n2.Visible = false;
                }
            }

            int idx = -1;
            if (entity.Background is HatchBackground)
            {
                idx = 2;
            }
            else if (entity.Background is TextureBackground)
            {
                idx = 3;
                SetTextureNodeHeight(node.Children[idx].Children[0]);
            }
            else if (entity.Background is GradientBackground)
            {
                idx = 4;
            }
            else if (entity.Background is PathGradientBackground)
            {
                idx = 5;
            }

            if (idx != -1)
            {
                foreach (ksNode n in node.Children[idx].Children)
                {
                    n.Visible = true;
                }
                if (draftEdit.Selection.Count == 1) node.Children[idx].Expand(false);
            }

            if (entity.Background is WindowBackground) idx = 6;
            // The solid color row shows only when none of the other fills applies. A window
            // background sets idx to 6 just to hide that row.
            node.Children[1].Visible = (idx == -1);
            // The third child of the path gradient group is always hidden here, whatever the fill.
            node.Children[5].Children[2].Visible = false; // доп.цвета окружения - замкн.гради
            tree.EndUpdate();
        }

        /// <summary>
        /// Поиск узла, отвечающего за свойства вида заливки
        /// </summary>
        /// <param name="nodes">Перечень узлов, среди которых осуществляется поиск</param>
        /// <param name="entity">Сущность, которая содержится в искомом узле</param>
        /// <returns>Узел, который соответствует корневому узлу свойств фона сущности</returns>
        public ksNode FindBackgroundNode(ksNodes nodes, Entity entity)
        {
            foreach (ksNode node in nodes)
            {
                if (node.Data == entity)
                {
                    foreach (ksNode bgroot in node.Children)
                    {
                        if (bgroot.ID == Property.ID_BACKGROUND)
                        {
                            return bgroot;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Поиск узла, отвечающего за свойство вида заливки
        /// </summary>
        /// <param name="nodes">Перечень узлов, среди которых осуществляется поиск</param>
        /// <param name="entity">Сущность, для которой осуществляется поиск</param>
        /// <returns>Узел, который соответствует свойству вида заливки</returns>
        public ksNode FindTextureNode(ksNodes nodes, Entity entity)
        {
            if (entity.Background is TextureBackground)
            {
                ksNode bg = FindBackgroundNode(nodes, entity);
                foreach (ksNode fill in bg.Children)
                {
                    if (fill.ID == Property.ID_BACKGROUND_TEXTURE)
                    {
                        return fill.Children[0];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Задает размер и положение узла, отвечающего за свойство вид заливки (строку изображения),
        /// такие, чтобы было видно изображение-заливку.
        /// </summary>
        /// <param name="node">Узел вида заливки (строка изображения)</param>
        public void SetTextureNodeHeight(ksNode node)
        {
            Entity e = (Entity)node.Root.Data;
            TextureBackground tb = e.Background as TextureBackground;
            if (tb == null)
            {
                node.AutoHeight = true;
                return;
            }

            if (tb.Texture != null && tb.Texture.Bitmap != null)
            {
                node.AutoHeight = false;
                // The row is one pixel taller than the bitmap and capped at 48. A 100-pixel image
                // gives 48, and a 16-pixel image gives 17.
                node.Height = tb.Texture.Bitmap.Height + 1;

                if (node.Height > 48) // Картинка имет большую высоту. Ерунда какаято, обрезаем.
                {
                    node.Height = 48;
                    return;
                }
            }
            else
            {
                node.AutoHeight = true;
            }
        }

        /// <summary>
        /// Задает размер и положение подчиненного узла шрифта
        /// такие, чтобы была видна строка шрифта
        /// </summary>
        /// <param name="node">Подчиненный узел шрифта</param>
        public void SetFontNodeHeight(ksNode node)
        {
            PropertyFont pf = node.Data as PropertyFont;
            if (pf != null)
            {
                node.AutoHeight = false;
                node.Centering = true;
                // The row height is the font size plus 4, with a minimum of 18. A size of 10 gives
                // 18, and a size of 20 gives 24.
                node.Height = (int)pf.Value.Size + 4;
                if (node.Height < 18)
                    node.Height = 18;
            }
        }

        /// <summary>
        /// Устанавливает видимость и создает узлы доп.цвета окружения
        /// </summary>
        /// <param name="tree">Дерево свойств</param>
        /// <param name="entity">Сущность со свойствами</param>
        public void SetPathSurroundColorsNodes(ksTree tree, Entity entity)
        {
            tree.BeginUpdate();
            ksNode n = FindBackgroundNode(tree.Nodes, entity).Children[5];
            // This keeps the three fixed properties and drops the color rows added on earlier
            // calls, so calling it again does not duplicate rows.
            while (n.Children.Count > 3)
            {
                n.Children.RemoveAt(n.Children.Count - 1);
            }

            PropertyColor property = (PropertyColor)Property.Properties[63];
            tree.Add(n, property.ID, property.Name, 0);

            PathGradientBackground pgb = entity.Background as PathGradientBackground;
            if (pgb != null)
            {
                // The first surround color uses the untagged row. Each further color gets a
                // numbered row tagged with its index, so three colors give rows numbered 2 and 3
                // with tags 1 and 2.
                for (int i = 1; i < pgb.SurroundColors.Length; i++)
                {
                    tree.Add(n, property.ID, property.Name + " " + (i + 1), 0).Tag = i;
                }
            }
            tree.EndUpdate();
        }

        /// <summary>
        /// Идентификаторы свойств, соответствующих переднему фону
        /// </summary>
        private int[] GetForegrounds()
        {
            return new int[] { Property.ID_FOREGROUND_PEN };
        }

        private int[] GetForegroundProperties()
        {
            return new int[] { Property.ID_FOREGROUND_PEN, Property.ID_FOREGROUND_PEN_WIDTH, Property.ID_FOREGROUND_PEN_COLOR, Property.ID_FOREGROUND_PEN_STYLE, Property.ID_SMOOTH };
        }

        private int[] GetBackgrounds()
        {
            return new int[] { Property.ID_BACKGROUND_DEFAULT, Property.ID_BACKGROUND_SOLID, Property.ID_BACKGROUND_HATCH, Property.ID_BACKGROUND_TEXTURE, Property.ID_BACKGROUND_GRADIENT, Property.ID_BACKGROUND_PATH_GRADIENT, Property.ID_BACKGROUND_WINDOW };
        }

        private int[] GetBackgroundProperties(int id)
        {
            switch (id)
            {
                case Property.ID_BACKGROUND_SOLID: return GetSolidBackgroundProperties();
                case Property.ID_BACKGROUND_HATCH: return GetHatchBackgroundProperties();
                case Property.ID_BACKGROUND_TEXTURE: return GetTextureBackgroundProperties();
                case Property.ID_BACKGROUND_GRADIENT: return GetGradientBackgroundProperties();
                case Property.ID_BACKGROUND_PATH_GRADIENT: return GetPathGradientBackgroundProperties();
            }
            // Fills with no properties of their own, such as 37 and 43, get no child rows.
            return new int[0];
        }

        private int[] GetSolidBackgroundProperties()
        {
            return new int[] { Property.ID_BACKGROUND_SOLID_COLOR };
        }

        private int[] GetHatchBackgroundProperties()
        {
            return new int[] { Property.ID_BACKGROUND_HATCH_STYLE, Property.ID_BACKGROUND_HATCH_BACKCOLOR, Property.ID_BACKGROUND_HATCH_FORECOLOR };
        }

        private int[] GetTextureBackgroundProperties()
        {
            return new int[] { Property.ID_BACKGROUND_TEXTURE_IMAGE, Property.ID_BACKGROUND_TEXTURE_WRAP, Property.ID_BACKGROUND_TEXTURE_ANGLE, Property.ID_BACKGROUND_TEXTURE_SCALE };
        }

        /// <summary>
        /// Свойства линейного градиента.
        /// </summary>
        private int[] GetGradientBackgroundProperties()
        {
            return new int[] { Property.ID_BACKGROUND_GRADIENT_COLOR1, Property.ID_BACKGROUND_GRADIENT_COLOR2, Property.ID_BACKGROUND_GRADIENT_POINT1, Property.ID_BACKGROUND_GRADIENT_POINT2, Property.ID_BACKGROUND_GRADIENT_FLIP };
        }

        /// <summary>
        /// Свойства замкнутого градиента.
        /// </summary>
        private int[] GetPathGradientBackgroundProperties()
        {
            return new int[] { Property.ID_BACKGROUND_PATH_GRADIENT_CENTER, Property.ID_BACKGROUND_PATH_GRADIENT_CENTRAL_COLOR, Property.ID_BACKGROUND_PATH_GRADIENT_COLOR_COUNT };
        }
    }
}
