/*
 * Holds one shared set of drawing defaults (font, foreground, background, smoothing) and copies
 * them onto newly created entities. Replacing a font, foreground or background disposes the
 * previous object, so the settings own whatever is assigned to them. InitEntity hands each entity
 * clones of the foreground and background. Text entities get a font registered in the draft's font
 * collection.
 */
using System.Drawing;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    public class CurrentSettings
    {
        /// <summary>
        /// Created lazily on first access; every caller shares this one instance.
        /// </summary>
        public static CurrentSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CurrentSettings();
                }
                return _instance;
            }
        }

        public Font Font
        {
            get
            {
                return _font;
            }
            set
            {
                // The old value is disposed on replacement, so a Font passed in must not be
                // disposed or replaced elsewhere while the settings hold it.
                if (_font != null)
                {
                    _font.Dispose();
                }
                _font = value;
            }
        }

        public Foreground Foreground
        {
            get
            {
                return _foreground;
            }
            set
            {
                if (_foreground != null)
                {
                    _foreground.Dispose();
                }
                _foreground = value;
            }
        }

        public Background Background
        {
            get
            {
                return _background;
            }
            set
            {
                if (_background != null)
                {
                    _background.Dispose();
                }
                _background = value;
            }
        }

        public bool Smooth { get; set; }

        private Font _font;
        private Foreground _foreground;
        private Background _background;


        private static CurrentSettings _instance;

        private CurrentSettings()
        {
            // The defaults are a generic sans-serif font at 8.25 points, no foreground, no
            // background and no smoothing. Assigning null here goes through the setters, but there
            // is nothing yet to dispose.
            Font = new Font(FontFamily.GenericSansSerif, 8.25f);
            Foreground = null;
            Background = null;
            Smooth = false;
        }

        public void InitEntity(Entity entity, Draft draft)
        {
            // Blocks are left completely untouched.
            if (entity is Block)
            {
                return;
            }
            SetCurrentForeground(entity);
            SetCurrentBackground(entity);
            // Set before the font step on purpose: SetCurrentFont then forces Smooth to true, so
            // text entities always end up smoothed whatever the Smooth setting is.
            entity.Smooth = Smooth;
            StringEntity stringEntity = entity as StringEntity;
            if (stringEntity != null)
            {
                SetCurrentFont(stringEntity, draft);
            }
        }


        private void SetCurrentForeground(Entity entity)
        {
            if (Foreground == null)
            {
                entity.Foreground = null;
            }
            else
            {
                // Each entity receives its own Clone rather than the shared instance, so later
                // disposal of the setting does not reach the entity.
                entity.Foreground = Foreground.Clone();
            }
        }

        private void SetCurrentBackground(Entity entity)
        {
            if (entity is Block)
            {
                return;
            }
            if (Background == null)
            {
                entity.Background = null;
            }
            else
            {
                entity.Background = Background.Clone();
            }
        }

        private void SetCurrentFont(StringEntity entity, Draft draft)
        {
            // AddFont returns an index into draft.Fonts. The entity takes the font at that index
            // and a reference to the whole collection.
            entity.Font = draft.Fonts[draft.Fonts.AddFont(Font)];
            entity.Fonts = draft.Fonts;
            entity.Smooth = true;
        }
    }
}
