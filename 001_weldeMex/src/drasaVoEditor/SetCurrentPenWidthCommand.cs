/*
 * Gives the command's entities, except string entities, the pen width of the current settings'
 * foreground. OnCommit reads that width into _width (0 when no foreground is set) before the base
 * commit, and Do applies it to each entity.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    ///<summary>
    ///Команда изменения толщины пера
    ///</summary>
    public class SetCurrentPenWidthCommand : PenCommand
    {
        public SetCurrentPenWidthCommand(DraftEdit draftEdit)
            : base(draftEdit, 42)
        {
        }

        protected override void OnCommit()
        {
            Foreground foreground = CurrentSettings.Instance.Foreground;
            // A non-null current foreground is cast to PenForeground, so it must be one.
            _width = ((foreground == null) ? 0 : ((PenForeground)foreground).Width);
            base.OnCommit();
        }

        protected override void Do()
        {
            PenForeground penForeground;
            foreach (Entity entity in this.Entities)
            {
                if (!(entity is StringEntity))
                {
                    penForeground = entity.Foreground as PenForeground;
                    // A zero-width, solid, black pen matches the defaults of a new PenForeground
                    // and is replaced by no foreground at all. An entity without a foreground is
                    // left unchanged.
                    if (_width == 0.0f)
                    {
                        if (penForeground != null)
                        {
                            if (penForeground.Style == DashStyle.Solid && penForeground.Color == Color.Black)
                                entity.Foreground = null;
                            else
                            {
                                // The pen is cloned and the clone changed, so the former
                                // foreground object itself is never modified.
                                penForeground = (PenForeground)penForeground.Clone();
                                entity.Foreground = penForeground;
                                penForeground.Width = _width;
                            }
                        }
                    }
                    else
                    {
                        // Any other width either creates a default pen or clones the existing one,
                        // then sets the width on the new object.
                        if (penForeground == null)
                            entity.Foreground = new PenForeground();
                        else
                            entity.Foreground = penForeground.Clone();
                        ((PenForeground)entity.Foreground).Width = this._width;
                    }
                }
            }
        }

        private float _width;
    }
}
