/*
 * Applies the current pen colour from CurrentSettings to the command's entities, skipping string
 * entities. OnCommit reads the colour once and stores it before calling the base commit. Black is
 * treated as the default: it only recolours entities that already have a pen and drops a solid
 * zero-width pen entirely. Any other colour always leaves the entity with a pen. A changed pen is
 * always a clone or a new object rather than the entity's existing one.
 */
using System.Drawing;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    /// <summary>
    /// Set current color of the pen.
    /// </summary>
    public class SetCurrentPenColorCommand : PenCommand
    {
        #region Private fields

        private Color _color;

        #endregion Private fields

        #region Constructors

        public SetCurrentPenColorCommand(DraftEdit draftEdit)
            : base(draftEdit, Command.ID_SET_CURRENT_PEN_COLOR)
        { }

        #endregion Constructors

        #region Protected methods

        /// <summary>
        /// Called when command is committed.
        /// </summary>
        protected override void OnCommit()
        {
            Foreground fore = CurrentSettings.Instance.Foreground;
            // With no foreground setting, black is used. A foreground of another type makes the
            // cast throw.
            _color = fore == null ? Color.Black : ((PenForeground)fore).Color;
            base.OnCommit();
        }

        /// <summary>
        /// Do the command.
        /// </summary>
        protected override void Do()
        {
            foreach (Entity entity in Entities)
            {
                // The StringEntity has its own ForeColor property
                if (entity is StringEntity) continue;

                PenForeground pen = entity.Foreground as PenForeground;
                // With black, an entity that has no pen keeps none.
                if (_color == Color.Black)
                {
                    if (pen != null)
                    {
                        // A solid zero-width pen is removed rather than recoloured, whatever its
                        // colour.
                        if (pen.Style == System.Drawing.Drawing2D.DashStyle.Solid && pen.Width == 0)
                        {
                            //don't keep empty foreground
                            entity.Foreground = null;
                        }
                        else
                        {
                            //modify the foreground
                            pen = (PenForeground)pen.Clone();
                            // The clone is assigned before its colour is set, so the entity's
                            // previous pen object is left unchanged.
                            entity.Foreground = pen;
                            pen.Color = _color;
                        }
                    }
                }
                else
                {
                    if (pen == null)
                    {
                        // An entity without a pen gets a new default pen, which is then given the
                        // colour.
                        entity.Foreground = new PenForeground();
                    }
                    else
                    {
                        entity.Foreground = pen.Clone();
                    }
                    ((PenForeground)entity.Foreground).Color = _color;
                }
            }
        }

        #endregion Protected methods
    }
}
