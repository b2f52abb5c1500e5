/*
 * Applies the editor's current style settings to every entity in the command's entity set, with
 * undo. String entities receive only the current font. All other entities receive the foreground,
 * background and smoothing flag. The previous values are kept in arrays whose indexes match the
 * entity array, so undo restores each entity from the same position. The old values are recorded
 * when the command is committed.
 */
using System.Drawing;

namespace weldeMex.drasaVoEditor
{
    public class SetCurrentSettingsCommand : EditCommand
    {
        #region Поля

        /// <summary>
        /// Parallel to Entities: for string entities only the _fonts slot is filled, and for all
        /// others only the foreground, background and smooth slots are.
        /// </summary>
        private weldeMex.drasaVo.Foreground[] _foregrounds;
        private weldeMex.drasaVo.Background[] _backgrounds;
        private Font[] _fonts;
        private bool[] _smooth;

        #endregion

        #region Создание

        public SetCurrentSettingsCommand(DraftEdit draftEdit)
            : base(draftEdit, 41)
        {
        }

        #endregion

        #region Методы

        public override void Commit()
        {
            // Captures the existing values before the base commit, so undo has the pre-change
            // state.
            Remember();
            base.Commit();
        }

        protected override void OnCommit()
        {
            Do();
            base.OnCommit();
        }

        protected override void OnUndo()
        {
            for (int i = 0; i < Entities.Length; i++)
            {
                var entity = Entities[i];
                var stringEntity = entity as weldeMex.drasaVo.StringEntity;

                if (stringEntity == null)
                {
                    entity.Foreground = _foregrounds[i];
                    entity.Background = _backgrounds[i];
                    entity.Smooth = _smooth[i];
                }
                else
                {
                    stringEntity.Font = _fonts[i];
                }
            }

            base.OnUndo();
        }

        protected override void OnRedo()
        {
            Do();
            base.OnRedo();
        }

        private void Do()
        {
            foreach (var entity in Entities)
            {
                var currentSettings = CurrentSettings.Instance;
                var stringEntity = entity as weldeMex.drasaVo.StringEntity;

                if (stringEntity == null)
                {
                    // Clones the current foreground and background so that entities do not share
                    // one settings object. A null setting is assigned as null.
                    entity.Foreground = currentSettings.Foreground == null ? null : currentSettings.Foreground.Clone();
                    entity.Background = currentSettings.Background == null ? null : currentSettings.Background.Clone();
                    entity.Smooth = currentSettings.Smooth;
                }
                else
                {
                    // Unlike foreground and background, the font is cloned with no null check.
                    stringEntity.Font = (Font)currentSettings.Font.Clone();
                }
            }
        }

        private void Remember()
        {
            // The arrays are rebuilt on every commit, so they always match the current length of
            // Entities.
            var n = Entities.Length;
            _foregrounds = new weldeMex.drasaVo.Foreground[n];
            _backgrounds = new weldeMex.drasaVo.Background[n];
            _fonts = new Font[n];
            _smooth = new bool[n];

            for (int i = 0; i < n; i++)
            {
                var e = Entities[i];
                var stringEntity = e as weldeMex.drasaVo.StringEntity;

                if (stringEntity == null)
                {
                    _foregrounds[i] = e.Foreground;
                    _backgrounds[i] = e.Background;
                    _smooth[i] = e.Smooth;
                }
                else
                {
                    _fonts[i] = stringEntity.Font;
                }
            }
        }

        #endregion
    }
}
