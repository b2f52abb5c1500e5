/*
 * Holds two commands that apply the current settings to the selection. The pen style command
 * snapshots the current pen style at commit and then rewrites the foregrounds of non-text
 * entities. The font command narrows the selection to text entities, saves their fonts for undo,
 * and applies the current font.
 */
using System.Collections.Generic;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVoEditor
{
    #region SetCurrentPenStyleCommand

    /// <summary>
    /// Класс команды измениния типа линии
    /// </summary>
    internal class SetCurrentPenStyleCommand : PenCommand
    {
        private DashStyle _style;
        private float[] _pattern;

        //Конструктор
        public SetCurrentPenStyleCommand(DraftEdit draftEdit) : base(draftEdit, 44) { }

        protected override void OnCommit()
        {
            // The style is captured before base.OnCommit, so later changes to the current settings
            // do not affect this command.
            drasaVo.PenForeground pen = CurrentSettings.Instance.Foreground as drasaVo.PenForeground;
            if (pen == null)
                _style = DashStyle.Solid;
            else
            {
                _style = pen.Style;
                if (_style == DashStyle.Custom)
                    _pattern = pen.DashPattern;
            }
            base.OnCommit();
        }

        protected override void Do()
        {
            foreach (drasaVo.Entity e in Entities)
            {
                // Text entities are left out of pen style changes.
                if (e is drasaVo.StringEntity)
                    continue;
                drasaVo.PenForeground pen = e.Foreground as drasaVo.PenForeground;
                if (_style == DashStyle.Solid)
                {
                    if (pen != null)
                    {
                        // A solid pen with zero width and black color is replaced by no foreground
                        // at all. Any other pen is cloned with the new style, and an entity with
                        // no pen stays without one.
                        if (pen.Width == 0 && pen.Color == System.Drawing.Color.Black)
                            e.Foreground = null;
                        else
                        {
                            pen = (drasaVo.PenForeground)pen.Clone();
                            e.Foreground = pen;
                            pen.Style = _style;
                            if (_style == DashStyle.Custom)
                                pen.DashPattern = _pattern;
                        }
                    }
                }
                else
                {
                    // For a non-solid style every entity gets a pen: a new one if it had none,
                    // otherwise a clone, so the entity's earlier pen object is not changed.
                    if (pen == null)
                        e.Foreground = new drasaVo.PenForeground();
                    else
                        e.Foreground = pen.Clone();
                    pen = e.Foreground as drasaVo.PenForeground;
                    pen.Style = _style;
                    if (_style == DashStyle.Custom)
                        pen.DashPattern = _pattern;
                }
            }
        }
    }

    #endregion

    #region SetCurrentFontCommand

    public class SetCurrentFontCommand : EditCommand
    {
        private System.Drawing.Font _font;
        private System.Drawing.Font[] _fonts;

        //Конструктор
        public SetCurrentFontCommand(DraftEdit draftEdit) : base(draftEdit, 45) { }

        public override bool NeedRefreshMarks
        {
            get { return false; }
        }

        protected override void OnCommit()
        {
            // The font is captured once, so redo applies this font even if the current settings
            // change later.
            _font = CurrentSettings.Instance.Font;
            List<drasaVo.StringEntity> entities = new List<drasaVo.StringEntity>();
            foreach (drasaVo.Entity entity in Entities)
            {
                drasaVo.StringEntity stringEntity = entity as drasaVo.StringEntity;
                if (stringEntity != null)
                    entities.Add(stringEntity);
            }

            // Entities is replaced by the text entities only. _fonts uses the same indexes, and
            // undo depends on that order.
            Entities = entities.ToArray();
            _fonts = new System.Drawing.Font[Entities.Length];
            for (int i = 0; i < entities.Count; i++)
                _fonts[i] = entities[i].Font;

            Do();
            base.OnCommit();
        }

        /// <summary>
        /// Each text entity gets back the font it had at commit, matched by index.
        /// </summary>
        protected override void OnUndo()
        {
            for (int i = 0; i < Entities.Length; i++)
                (Entities[i] as drasaVo.StringEntity).Font = _fonts[i];
            base.OnUndo();
        }

        protected override void OnRedo()
        {
            Do();
            base.OnRedo();
        }

        private void Do()
        {
            foreach (drasaVo.Entity entity in Entities)
                (entity as drasaVo.StringEntity).Font = _font;
        }
    }

    #endregion
}
