using System;

using kS=weldeMex.drasaVo;
using k=weldeMex;
using dr=System.Drawing;
using dd2=System.Drawing.Drawing2D;
using cmp=System.ComponentModel;
using w=System.Windows.Forms;

namespace weldeMex.drasaVoEditor
{
	/// <summary>
    /// Форма управления текущими настройками рисования
	/// </summary>
	public class CurrentSettingsForm : w.Form
	{       
        System.ComponentModel.IContainer components;
        w.GroupBox groupBox4;
        w.Label label6;
        w.Label label7;
        internal w.Panel bkgColorBox;
        internal w.TextBox penCustomStyleBox;
        internal w.RadioButton customRadioButton;
        internal w.RadioButton dashDotDotRadioButton;
        internal w.RadioButton dashDotRadioButton;
        internal w.RadioButton dotRadioButton;
        internal w.RadioButton dashRadioButton;
        internal w.RadioButton solidRadioButton;
        internal w.Panel penColorBox;
        internal w.Button fontButton;
        w.FontDialog fontDialog1;
        w.GroupBox groupBox1;
        internal w.Label fontLabel;
        w.Label fontStyleLabel;
        System.Windows.Forms.Label fontSizeLabel;
        System.Windows.Forms.Button solidBkgButton; 
        System.Windows.Forms.ComboBox hatchBox;
        System.Windows.Forms.Button penColorButton;
        System.Windows.Forms.Button hatchColorButton;
        System.Windows.Forms.GroupBox groupBox;
        System.Windows.Forms.CheckBox hatchCheckBox;
        w.ColorDialog _colorDialog;
        System.Windows.Forms.GroupBox groupBox2;
        System.Windows.Forms.GroupBox groupBox3;
        System.Windows.Forms.Button textureButton;
        System.Windows.Forms.CheckBox textureCheckBox;
        protected internal System.Windows.Forms.OpenFileDialog openFileDialog;
        System.Drawing.Bitmap _texture;
        System.Windows.Forms.Panel texturePanel;
        private System.Windows.Forms.ComboBox wrapBox;
        internal System.Windows.Forms.Label label1;
        System.Windows.Forms.GroupBox groupBox5;
        System.Windows.Forms.Button color2Button;
        System.Windows.Forms.Button color1Button;
        System.Windows.Forms.CheckBox gradientCheckBox;
        internal System.Windows.Forms.Panel gradientColor2Panel;
        internal System.Windows.Forms.Panel gradientColor1Panel;
        System.Windows.Forms.CheckBox flipCheckBox;
        System.Windows.Forms.CheckBox pathGradientCheckBox;
        System.Windows.Forms.TextBox penWidthBox;
        System.Windows.Forms.CheckBox smoothBox;
        private dr.Font _font;
        private System.Windows.Forms.CheckBox backgroundDefaultCheckBox;
        private string _textureFileName;
        private kS.Texture _copiedTexture; // текстура, взятая из объекта или установок, когда файла нет
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.CheckBox penDefaultCheckBox;
        private System.Windows.Forms.CheckBox windowCheckBox;

        /// <summary>
        /// Свойство Редактор
        /// </summary>
        public Editor Editor { get; set; }
        
        /// <summary>
        /// Инициализация экземпляра класса
        /// </summary>
        /// <param name="editor">Редактор, вызвавший форму</param>
        public CurrentSettingsForm(Editor editor)
		{
            InitializeComponent();
            
            Editor = editor;
            _colorDialog = new w.ColorDialog() { Color = dr.Color.FromArgb(255, 0, 0, 0) };

            SetFont(CurrentSettings.Instance.Font);

            FillHatchBox();
            FillWrapBox();

            KeyPreview = true;
            KeyDown += CurrentSettingsForm_KeyDown;
        }

        /// <summary>
        /// Копировать параметры рисования из объекта
        /// </summary>
        /// <param name="entity">Объект для копирования параметров</param>
        public void CopyFromEntity(kS.Entity entity)
        {
            ForegroundToControls(entity.Foreground);
            BackgroundsToControls(entity.Background);
            smoothBox.Checked = entity.Smooth;
            kS.StringEntity stringEntity = entity as kS.StringEntity;
            if (stringEntity != null)
                SetFont(stringEntity.Font);
            bkgColorBox.Invalidate();
            texturePanel.Invalidate();
        }

        /// <summary>
        /// Update current settings from controls.
        /// </summary>
        public void ControlsToSettings()
        {
            CurrentSettings.Instance.Foreground = ControlsToForeground();
            CurrentSettings.Instance.Background = ControlsToBackground();
            CurrentSettings.Instance.Font = _font;
            CurrentSettings.Instance.Smooth = smoothBox.Checked;
        }

        /// <summary>
        /// Update contols from current settings.
        /// </summary>
        public void SettingsToControls()
        {
            ForegroundToControls(CurrentSettings.Instance.Foreground);
            BackgroundsToControls(CurrentSettings.Instance.Background);
            SetFont(CurrentSettings.Instance.Font);
            smoothBox.Checked = CurrentSettings.Instance.Smooth;
        }

        /// <summary>
        /// Нажатие кнопки "стиль контура по умолчанию"
        /// </summary>
        /// <param name="sender">Чекбокс "По умолчанию"</param>
        /// <param name="e">Параметры клика мыши</param>
        private void penDefaultCheckBox_Click(object sender, System.EventArgs e)
        {
            CurrentSettings.Instance.Foreground = null;
            SetDefaultForeground();
        }

        /// <summary>
        /// Нажатие кнопки выбора цвета контура
        /// </summary>
        /// <param name="sender">Кнопка выбора цвета контура</param>
        /// <param name="e">Параметры нажатия</param>
        private void penColorButton_Click(object sender, System.EventArgs e)
        {
            _colorDialog.Color = penColorBox.BackColor;
            if (_colorDialog.ShowDialog() == w.DialogResult.OK)
            {
                penColorBox.BackColor = _colorDialog.Color;
                CurrentSettings.Instance.Foreground = ControlsToForeground();
            }
        }

        /// <summary>
        /// Изменение ширины контура
        /// </summary>
        /// <param name="sender">Текстовое поле "Ширина"</param>
        /// <param name="e">Параметры события</param>
        private void penWidthBox_TextChanged(object sender, System.EventArgs e)
        {
          CurrentSettings.Instance.Foreground = ControlsToForeground(); 
        }

        /// <summary>
        /// Клик по стилю контура
        /// </summary>
        /// <param name="sender">Кнопка-радиобокс, в зависимости от нажатой</param>
        /// <param name="e">Параметры события</param>
        private void style_Click(object sender, EventArgs e)
        {
          CurrentSettings.Instance.Foreground = ControlsToForeground(); 
        }

        /// <summary>
        /// Вызывается при нажатиии клавиатуры на строке задания произвольного стиля контура
        /// </summary>
        /// <param name="sender">Строка</param>
        /// <param name="e">Параметры клавиатуры</param>
        private void penCustomStyleBox_KeyDown(object sender, w.KeyEventArgs e)
        {
            if (e.KeyCode == w.Keys.Return)
                try
                {
                    if (customRadioButton.Checked)
                      CurrentSettings.Instance.Foreground = ControlsToForeground();
                }
                catch
                {
                }
         }

        private bool IsDefaultForeground(kS.Foreground foreground)
        {
            if(foreground==null) return true;

            kS.PenForeground pen=foreground as weldeMex.drasaVo.PenForeground;
            return pen != null &&
                pen.Color == dr.Color.Black &&
                pen.Width == 0 &&
                pen.Style == dd2.DashStyle.Solid; // если не Pen, то установки по умолчанию false
        }

        // Установкиам по умолчанию соотвтествуют: черный цвет, ширина 0 и сплошная линия
        private bool IsDefaultForeground()
        {
          // Определяем ширину контура
          float width=float.MaxValue;
          try
          {
            width = float.Parse(penWidthBox.Text,weldeMex.drasaVoEditor.Editor.NumberFormat);
          }
          catch 
          {
            return false;
          }

          if (penColorBox.BackColor == dr.Color.Black &&
            width == 0 &&
            solidRadioButton.Checked) return true;

          return false;
        }

        dd2.DashStyle GetPenStyle()
        {
          if(solidRadioButton.Checked)
            return dd2.DashStyle.Solid;
          else if(dashRadioButton.Checked)
            return dd2.DashStyle.Dash;
          else if(dotRadioButton.Checked)
            return dd2.DashStyle.Dot;
          else if(dashDotRadioButton.Checked)
            return dd2.DashStyle.DashDot;
          else if(dashDotDotRadioButton.Checked)
            return dd2.DashStyle.DashDotDot;
          else 
            return dd2.DashStyle.Custom;
        }

        void SetPenStyleButtons(dd2.DashStyle style)
        {
          switch(style)
          {
            case dd2.DashStyle.Solid:
              solidRadioButton.Checked=true;
              break;
            case dd2.DashStyle.Dash:
              dashRadioButton.Checked=true;
              break;
            case dd2.DashStyle.Dot:
              dotRadioButton.Checked=true;
              break;
            case dd2.DashStyle.DashDot:
              dashDotRadioButton.Checked=true;
              break;
            case dd2.DashStyle.DashDotDot:
              dashDotDotRadioButton.Checked=true;
              break;
            case dd2.DashStyle.Custom:
              customRadioButton.Checked=true;
              break;
          }
        }

        private void penColorBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            dr.Rectangle r = new dr.Rectangle(dr.Point.Empty, penColorBox.Size);
            // show transpаrent background
            using (dr.TextureBrush texture = new dr.TextureBrush(weldeMex.Properties.Resources.Transparent_Background))
                e.Graphics.FillRectangle(texture, r);
            using (dr.SolidBrush brush = new dr.SolidBrush(penColorBox.BackColor))
                e.Graphics.FillRectangle(brush, r);
        }

        private void ForegroundToControls(kS.Foreground foreground)
        {
            if (IsDefaultForeground(foreground))
                SetDefaultForeground();
            else
            {
                kS.PenForeground pen = foreground as kS.PenForeground;
                if (pen != null)
                {
                    penColorBox.BackColor = pen.Color;
                    penWidthBox.Text = pen.Width.ToString();
                    SetPenStyleButtons(pen.Style);
                    if (pen.Style == dd2.DashStyle.Custom) // установить произвольный стиль в соотствии с образцом
                        penCustomStyleBox.Text = kS.PenForeground.PenPatternToString(pen.DashPattern);
                }
            }
        }

        kS.Foreground ControlsToForeground()
        {
            if (IsDefaultForeground())
            {
                penDefaultCheckBox.Checked = true;
                return null;
            }
            penDefaultCheckBox.Checked = false;

            kS.PenForeground foreground = new kS.PenForeground();
            foreground.Color = penColorBox.BackColor;
            foreground.Style = GetPenStyle();
            if (foreground.Style == dd2.DashStyle.Custom)
                // парсинг произвольного стиля линии
                try
                {   // пытаемся сделать парсинг и установить стиль
                    foreground.DashPattern = kS.PenForeground.ParsePattern(penCustomStyleBox.Text);
                    penCustomStyleBox.BackColor = dr.Color.White;
                }
                catch // если неправильный формат, то красный фон
                {
                    penCustomStyleBox.BackColor = dr.Color.Red;
                }
            try
            {
                foreground.Width = float.Parse(penWidthBox.Text, weldeMex.drasaVoEditor.Editor.NumberFormat);
                penWidthBox.BackColor = dr.Color.White;
            }
            catch
            {
                penWidthBox.BackColor = dr.Color.Red;
            }

            return foreground;
        }

        private void SetDefaultForeground()
        {
            penDefaultCheckBox.Checked = true;
            penColorBox.BackColor = dr.Color.Black;
            penWidthBox.TextChanged -= new System.EventHandler(penWidthBox_TextChanged);
            penWidthBox.Text = "0";
            penWidthBox.TextChanged += new System.EventHandler(penWidthBox_TextChanged);
            penWidthBox.BackColor = dr.Color.White;
            solidRadioButton.Checked = true;
        }

        private void BackgroundCheckBox_Click(object sender, System.EventArgs e)
        {
            bool check = ((w.CheckBox)sender).Checked;
            UncheckAll();
            if (check)
            {
                ((w.CheckBox)sender).Checked = true;
                if (sender == pathGradientCheckBox)
                    gradientCheckBox.Checked = true;
                else if (sender == backgroundDefaultCheckBox)
                    bkgColorBox.BackColor = System.Drawing.Color.Transparent;
            }
            else if (bkgColorBox.BackColor.A == 0)
                backgroundDefaultCheckBox.Checked = true;
            CurrentSettings.Instance.Background = ControlsToBackground();
            bkgColorBox.Invalidate();
        }
        // Обработчик события нажатия кнопки, выбора цвета фона
        private void solidBkgButton_Click(object sender, System.EventArgs e)
        {
            _colorDialog.Color = bkgColorBox.BackColor; // подобрать начальный
            if (_colorDialog.ShowDialog() == w.DialogResult.OK) // если выбрали
            {
                bkgColorBox.BackColor = _colorDialog.Color; // уход из окна с выбором цвета фона
                if (backgroundDefaultCheckBox.Checked) // если выбран умолчательный фон
                {
                    dr.Color c = _colorDialog.Color;
                    if (c.A != 0) // если вибрали фон не прозрачного цвета
                        backgroundDefaultCheckBox.Checked = false; // отменить умолч. фона
                }
                else if (!hatchCheckBox.Checked && !textureCheckBox.Checked && !gradientCheckBox.Checked && !windowCheckBox.Checked) // если не выбраны ни штриховка, ни текстура, ни градиент, ни окно
                    backgroundDefaultCheckBox.Checked = _colorDialog.Color.A == 0; // выбрать умолч. фон, если выбран прозрачный цвет
                CurrentSettings.Instance.Background = ControlsToBackground();
                bkgColorBox.Invalidate();
            }
        }
        

        private void hatchColorButton_Click(object sender, System.EventArgs e)
        {
            _colorDialog.Color=bkgColorBox.ForeColor;
            if(_colorDialog.ShowDialog()==w.DialogResult.OK)
            {
                bkgColorBox.ForeColor=_colorDialog.Color;
                // уход из окна с выбором цвета штриховки
                CurrentSettings.Instance.Background=ControlsToBackground();
                bkgColorBox.Invalidate();
            }
        }

        private void hatchBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if(hatchCheckBox.Checked) 
            {// уход из окна с выбором штриховки
                CurrentSettings.Instance.Background=ControlsToBackground();
                bkgColorBox.Invalidate();
            }
        }

        private void textureButton_Click(object sender, System.EventArgs e)
        {
            if(openFileDialog.ShowDialog() == w.DialogResult.OK)
            {
                _texture = new dr.Bitmap(openFileDialog.FileName);
                _textureFileName = openFileDialog.FileName;
                textureCheckBox.Enabled = true; // включить кнопку "Текстура", т.к. после создания объекта она отключена
                texturePanel.Invalidate();
                if (textureCheckBox.Checked)
                {// уход из окна с выбором текстуры
                    CurrentSettings.Instance.Background = ControlsToBackground();
                    bkgColorBox.Invalidate();
                }
            }
        }

        private void wrapBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (textureCheckBox.Checked && _texture != null)
            {// уход из окна с выбором текстуры
                CurrentSettings.Instance.Background = ControlsToBackground();
                bkgColorBox.Invalidate();
            }
        }

        private void flipCheckBox_Click(object sender, System.EventArgs e)
        {
            CurrentSettings.Instance.Background = ControlsToBackground();
            bkgColorBox.Invalidate();
        }

        private void color1Button_Click(object sender, System.EventArgs e)
        {
            _colorDialog.Color=gradientColor1Panel.BackColor;
            if(_colorDialog.ShowDialog()==w.DialogResult.OK)
            {
                gradientColor1Panel.BackColor=_colorDialog.Color;
                if(gradientCheckBox.Checked) // уход из окна с цветом №1
                {
                    CurrentSettings.Instance.Background=ControlsToBackground();
                    bkgColorBox.Invalidate();
                }
            }
        }

        private void color2Button_Click(object sender, System.EventArgs e)
        {
            _colorDialog.Color=gradientColor2Panel.BackColor;
            if(_colorDialog.ShowDialog()==w.DialogResult.OK)
            {
                gradientColor2Panel.BackColor=_colorDialog.Color;
                if(gradientCheckBox.Checked) // уход из окна с цветом №2
                {
                    CurrentSettings.Instance.Background=ControlsToBackground();
                    bkgColorBox.Invalidate();
                }
            }
        }

        private bool IsDefaultBackground(kS.Background background)
        {
            if(background  == null) return true; // если фон отсутствует, то считать умолчательным, т.к. в BackgroundToControls фон по умолчанию соотествует Background==null

            kS.SolidBackground solid = background as kS.SolidBackground;
            return solid != null && // если не солид, то установки false
                solid.Color.A == 0;
        }
        private bool IsDefaultBackground()
        {
            // если прозрачность 0, не выбраны ни штриховка, ни текстура, ни градиент, ни окно - по умолчанию
            if (bkgColorBox.BackColor.A != 0 || 
                hatchCheckBox.Checked || 
                textureCheckBox.Checked || 
                gradientCheckBox.Checked ||
                windowCheckBox.Checked)
                return false;
            return true;
        }

        private void ClearCheckBoxes()
        {
            hatchCheckBox.Checked = textureCheckBox.Checked = gradientCheckBox.Checked = windowCheckBox.Checked = false;
        }

        private void SetDefaultBackground()
        {
            backgroundDefaultCheckBox.Checked = true;
            ClearCheckBoxes();
            bkgColorBox.BackColor = dr.Color.Transparent;
        }

        private void BackgroundsToControls(kS.Background background)
        {
            if (IsDefaultBackground(background))
                SetDefaultBackground(); // выбрать фон по умолчанию
            else // значит фон не по умолчанию
            {
                backgroundDefaultCheckBox.Checked = false;
                ClearCheckBoxes();

                kS.SolidBackground solid = background as weldeMex.drasaVo.SolidBackground; 
                if (solid != null)
                    bkgColorBox.BackColor = solid.Color;// цвет задний фон солидным цветом
                else
                {
                    kS.HatchBackground hatch = background as weldeMex.drasaVo.HatchBackground;
                    if (hatch != null)
                    {
                        hatchCheckBox.Checked = true; // отметить штриховку
                        bkgColorBox.BackColor = hatch.BackColor; // цвет штриховки
                        bkgColorBox.ForeColor = hatch.ForeColor;
                        hatchBox.SelectedIndex = (int)hatch.Style;
                    }
                    else
                    {
                        kS.TextureBackground texture = background as weldeMex.drasaVo.TextureBackground;
                        if (texture != null)
                        {
                            wrapBox.SelectedIndex = (int)texture.Wrap;
                            textureCheckBox.Checked = true;
                            _texture = texture.Texture.Bitmap;
                            _copiedTexture = texture.Texture;
                            _textureFileName = null;
                        }
                        else
                        {
                            kS.GradientBackground gradient = background as weldeMex.drasaVo.GradientBackground;
                            if (gradient != null)
                            {
                                gradientCheckBox.Checked = true;
                                pathGradientCheckBox.Checked = false;
                                gradientColor1Panel.BackColor = gradient.Color1;
                                gradientColor2Panel.BackColor = gradient.Color2;
                                flipCheckBox.Checked = gradient.WrapMode == dr.Drawing2D.WrapMode.TileFlipX;
                            }
                            else
                            {
                                kS.PathGradientBackground pathGradient = background as weldeMex.drasaVo.PathGradientBackground;
                                if (pathGradient != null)
                                {
                                    gradientCheckBox.Checked = pathGradientCheckBox.Checked = true;
                                    gradientColor1Panel.BackColor = pathGradient.CenterColor;
                                    gradientColor2Panel.BackColor = pathGradient.SurroundColors[0];
                                }
                                else
                                {
                                    kS.WindowBackground window = background as weldeMex.drasaVo.WindowBackground;
                                    if (window != null)
                                        windowCheckBox.Checked = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        kS.Background ControlsToBackground()
        {
            if (IsDefaultBackground()) // если фон умолчательный
                return null;
            else
            {
                if (hatchCheckBox.Checked) // выбрана штриховка
                    return new kS.HatchBackground()
                    {
                        BackColor = bkgColorBox.BackColor,
                        ForeColor = bkgColorBox.ForeColor,
                        Style = (dd2.HatchStyle)hatchBox.SelectedIndex
                    };
                else
                {
                    if (textureCheckBox.Checked) // выбрана текстура
                    {
                        kS.Texture texture = _textureFileName == null ? _copiedTexture : new kS.Texture(_textureFileName);
                        kS.Texture exists=this.Editor.DraftEdit.Draft.Textures.Find(texture);
                        if(exists==null)
                        {
                            this.Editor.DraftEdit.Draft.Textures.Add(texture);
                        }
                        else
                        {
                            texture=exists;
                        }
                        return new kS.TextureBackground()
                        {
                            Texture = texture,
                            Textures=this.Editor.DraftEdit.Draft.Textures,
                            Wrap = (dd2.WrapMode)wrapBox.SelectedIndex
                        };
                    }
                    else
                    {
                        if (gradientCheckBox.Checked) // выбран градиент
                        {
                            if (pathGradientCheckBox.Checked) // выбран PATH градиент
                                return new kS.PathGradientBackground()
                                {
                                    CenterColor = gradientColor1Panel.BackColor,
                                    SurroundColors = new dr.Color[] { gradientColor2Panel.BackColor }
                                };
                            else
                                return new kS.GradientBackground()
                                {
                                    Color1 = gradientColor1Panel.BackColor,
                                    Color2 = gradientColor2Panel.BackColor,
                                    WrapMode = flipCheckBox.Checked ? dr.Drawing2D.WrapMode.TileFlipX : dr.Drawing2D.WrapMode.Tile
                                };
                        }
                        else
                        {
                            if(windowCheckBox.Checked)
                                return new kS.WindowBackground();
                            else // выбирается солидный фон
                                return new kS.SolidBackground() { Color = bkgColorBox.BackColor };
                        }
                    }
                }
            }
        }
        
        private dr.Brush GetBrush()
        {
            if (hatchCheckBox.Checked) // -- если выбрана штриховка
                return new dr.Drawing2D.HatchBrush((dd2.HatchStyle)hatchBox.SelectedIndex, bkgColorBox.ForeColor, bkgColorBox.BackColor);
            else
                if (textureCheckBox.Checked && _texture != null) // выбрана текстура
                    return new dr.TextureBrush(_texture, (dd2.WrapMode)wrapBox.SelectedIndex);
                else
                    if (gradientCheckBox.Checked) // выбран градиент
                    {
                        if (pathGradientCheckBox.Checked) // выбрана градиентная штриховка
                        {
                            using (dd2.GraphicsPath path = new dd2.GraphicsPath())
                            {
                                path.AddRectangle(new System.Drawing.Rectangle(dr.Point.Empty, bkgColorBox.Size));
                                dd2.PathGradientBrush brush = new dd2.PathGradientBrush(path);
                                brush.CenterColor = gradientColor1Panel.BackColor;
                                brush.SurroundColors = new dr.Color[] { gradientColor2Panel.BackColor };
                                return brush;
                            }
                        }
                        else
                        {
                            dd2.LinearGradientBrush brush = new dd2.LinearGradientBrush(
                                new System.Drawing.Point(0, 0),
                                new System.Drawing.Point(bkgColorBox.Width / 2, 0),
                                gradientColor1Panel.BackColor,
                                gradientColor2Panel.BackColor);
                            brush.WrapMode = flipCheckBox.Checked ? dd2.WrapMode.TileFlipXY : dd2.WrapMode.Tile;
                            return brush;
                        }
                    }
                    else // не выбрана ни штриховка, ни мозаика - солидный фон
                        return new dr.SolidBrush(bkgColorBox.BackColor);
        }

        private void bkgColorBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            dr.Rectangle r=new System.Drawing.Rectangle(new System.Drawing.Point(0,0),bkgColorBox.Size);
            // show transparent background
            using(dr.TextureBrush texture=new dr.TextureBrush(weldeMex.Properties.Resources.Transparent_Background))
                e.Graphics.FillRectangle(texture,r);
             // заполнить прямоугольником под текущим цветом
            using (dr.Brush brush = GetBrush())
              e.Graphics.FillRectangle(brush, r);
        }

        private void texturePanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if(_texture!=null)
              e.Graphics.DrawImage(
                _texture,
                (texturePanel.Width-_texture.Width)/2,
                (texturePanel.Height-_texture.Height)/2
                );
        }

        private void UncheckAll()
        {
            backgroundDefaultCheckBox.Checked =
            hatchCheckBox.Checked = textureCheckBox.Checked = gradientCheckBox.Checked = pathGradientCheckBox.Checked = windowCheckBox.Checked = false;
        }

        private void SetFont(dr.Font font)
        {
            _font = new dr.Font(font.FontFamily, font.Size, font.Style);
            fontLabel.Text = font.FontFamily.Name;
            fontSizeLabel.Text = font.Size.ToString();
            fontStyleLabel.Text = font.Style.ToString();
        }

        private void fontButton_Click(object sender, EventArgs e)
        {
            if (fontDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                CurrentSettings.Instance.Font = fontDialog1.Font;
                SetFont(fontDialog1.Font);
            }
        }

        void smoothBox_CheckedChanged(object sender, System.EventArgs e)
        {
            CurrentSettings.Instance.Smooth=smoothBox.Checked;
        }

        void FillHatchBox()
        {
            for (dd2.HatchStyle hs = dd2.HatchStyle.Horizontal; hs <= dd2.HatchStyle.SolidDiamond; hs++)
                hatchBox.Items.Add((hs).ToString());
            hatchBox.SelectedIndex=0;
        }
        void FillWrapBox()
        {
            for (int i = 0; i < 5; i++)
                wrapBox.Items.Add(((dr.Drawing2D.WrapMode)i).ToString());
            wrapBox.SelectedIndex=0;
        }

        protected override void Dispose(bool disposing)
        {
            if ( disposing )
            {
                if(components != null)
                {
                    components.Dispose(); // компоненты контролов
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
				
		private void InitializeComponent()
		{
            this.bkgColorBox = new System.Windows.Forms.Panel();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.penCustomStyleBox = new System.Windows.Forms.TextBox();
            this.customRadioButton = new System.Windows.Forms.RadioButton();
            this.solidRadioButton = new System.Windows.Forms.RadioButton();
            this.dashDotDotRadioButton = new System.Windows.Forms.RadioButton();
            this.dashRadioButton = new System.Windows.Forms.RadioButton();
            this.dashDotRadioButton = new System.Windows.Forms.RadioButton();
            this.dotRadioButton = new System.Windows.Forms.RadioButton();
            this.smoothBox = new System.Windows.Forms.CheckBox();
            this.penWidthBox = new System.Windows.Forms.TextBox();
            this.penColorButton = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.penColorBox = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            this.fontButton = new System.Windows.Forms.Button();
            this.fontDialog1 = new System.Windows.Forms.FontDialog();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.fontStyleLabel = new System.Windows.Forms.Label();
            this.fontSizeLabel = new System.Windows.Forms.Label();
            this.fontLabel = new System.Windows.Forms.Label();
            this.hatchColorButton = new System.Windows.Forms.Button();
            this.hatchBox = new System.Windows.Forms.ComboBox();
            this.solidBkgButton = new System.Windows.Forms.Button();
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.windowCheckBox = new System.Windows.Forms.CheckBox();
            this.backgroundDefaultCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.flipCheckBox = new System.Windows.Forms.CheckBox();
            this.pathGradientCheckBox = new System.Windows.Forms.CheckBox();
            this.gradientColor2Panel = new System.Windows.Forms.Panel();
            this.gradientColor1Panel = new System.Windows.Forms.Panel();
            this.color2Button = new System.Windows.Forms.Button();
            this.color1Button = new System.Windows.Forms.Button();
            this.gradientCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.wrapBox = new System.Windows.Forms.ComboBox();
            this.texturePanel = new System.Windows.Forms.Panel();
            this.textureButton = new System.Windows.Forms.Button();
            this.textureCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.hatchCheckBox = new System.Windows.Forms.CheckBox();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.penDefaultCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox4.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.SuspendLayout();
            // 
            // bkgColorBox
            // 
            this.bkgColorBox.BackColor = System.Drawing.Color.Transparent;
            this.bkgColorBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.bkgColorBox.ForeColor = System.Drawing.Color.Black;
            this.bkgColorBox.Location = new System.Drawing.Point(12, 52);
            this.bkgColorBox.Name = "bkgColorBox";
            this.bkgColorBox.Size = new System.Drawing.Size(130, 52);
            this.bkgColorBox.TabIndex = 24;
            this.bkgColorBox.Paint += new System.Windows.Forms.PaintEventHandler(this.bkgColorBox_Paint);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.penCustomStyleBox);
            this.groupBox4.Controls.Add(this.customRadioButton);
            this.groupBox4.Controls.Add(this.solidRadioButton);
            this.groupBox4.Controls.Add(this.dashDotDotRadioButton);
            this.groupBox4.Controls.Add(this.dashRadioButton);
            this.groupBox4.Controls.Add(this.dashDotRadioButton);
            this.groupBox4.Controls.Add(this.dotRadioButton);
            this.groupBox4.Location = new System.Drawing.Point(10, 133);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(127, 152);
            this.groupBox4.TabIndex = 55;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Стиль";
            // 
            // penCustomStyleBox
            // 
            this.penCustomStyleBox.Location = new System.Drawing.Point(30, 121);
            this.penCustomStyleBox.Name = "penCustomStyleBox";
            this.penCustomStyleBox.Size = new System.Drawing.Size(64, 20);
            this.penCustomStyleBox.TabIndex = 43;
            this.penCustomStyleBox.Text = "10 2 4 2";
            this.penCustomStyleBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.penCustomStyleBox_KeyDown);
            // 
            // customRadioButton
            // 
            this.customRadioButton.AutoSize = true;
            this.customRadioButton.Location = new System.Drawing.Point(10, 123);
            this.customRadioButton.Name = "customRadioButton";
            this.customRadioButton.Size = new System.Drawing.Size(14, 13);
            this.customRadioButton.TabIndex = 5;
            this.customRadioButton.Tag = "6";
            this.customRadioButton.UseVisualStyleBackColor = true;
            this.customRadioButton.Click += new System.EventHandler(this.style_Click);
            // 
            // solidRadioButton
            // 
            this.solidRadioButton.AutoSize = true;
            this.solidRadioButton.Checked = true;
            this.solidRadioButton.Location = new System.Drawing.Point(10, 20);
            this.solidRadioButton.Name = "solidRadioButton";
            this.solidRadioButton.Size = new System.Drawing.Size(48, 17);
            this.solidRadioButton.TabIndex = 0;
            this.solidRadioButton.TabStop = true;
            this.solidRadioButton.Tag = "1";
            this.solidRadioButton.Text = "Solid";
            this.solidRadioButton.UseVisualStyleBackColor = true;
            this.solidRadioButton.Click += new System.EventHandler(this.style_Click);
            // 
            // dashDotDotRadioButton
            // 
            this.dashDotDotRadioButton.AutoSize = true;
            this.dashDotDotRadioButton.Location = new System.Drawing.Point(10, 100);
            this.dashDotDotRadioButton.Name = "dashDotDotRadioButton";
            this.dashDotDotRadioButton.Size = new System.Drawing.Size(84, 17);
            this.dashDotDotRadioButton.TabIndex = 4;
            this.dashDotDotRadioButton.Tag = "5";
            this.dashDotDotRadioButton.Text = "DashDotDot";
            this.dashDotDotRadioButton.UseVisualStyleBackColor = true;
            this.dashDotDotRadioButton.Click += new System.EventHandler(this.style_Click);
            // 
            // dashRadioButton
            // 
            this.dashRadioButton.AutoSize = true;
            this.dashRadioButton.Location = new System.Drawing.Point(10, 40);
            this.dashRadioButton.Name = "dashRadioButton";
            this.dashRadioButton.Size = new System.Drawing.Size(50, 17);
            this.dashRadioButton.TabIndex = 1;
            this.dashRadioButton.Tag = "2";
            this.dashRadioButton.Text = "Dash";
            this.dashRadioButton.UseVisualStyleBackColor = true;
            this.dashRadioButton.Click += new System.EventHandler(this.style_Click);
            // 
            // dashDotRadioButton
            // 
            this.dashDotRadioButton.AutoSize = true;
            this.dashDotRadioButton.Location = new System.Drawing.Point(10, 80);
            this.dashDotRadioButton.Name = "dashDotRadioButton";
            this.dashDotRadioButton.Size = new System.Drawing.Size(67, 17);
            this.dashDotRadioButton.TabIndex = 3;
            this.dashDotRadioButton.Tag = "4";
            this.dashDotRadioButton.Text = "DashDot";
            this.dashDotRadioButton.UseVisualStyleBackColor = true;
            this.dashDotRadioButton.Click += new System.EventHandler(this.style_Click);
            // 
            // dotRadioButton
            // 
            this.dotRadioButton.AutoSize = true;
            this.dotRadioButton.Location = new System.Drawing.Point(10, 60);
            this.dotRadioButton.Name = "dotRadioButton";
            this.dotRadioButton.Size = new System.Drawing.Size(42, 17);
            this.dotRadioButton.TabIndex = 2;
            this.dotRadioButton.Tag = "3";
            this.dotRadioButton.Text = "Dot";
            this.dotRadioButton.UseVisualStyleBackColor = true;
            this.dotRadioButton.Click += new System.EventHandler(this.style_Click);
            // 
            // smoothBox
            // 
            this.smoothBox.AutoSize = true;
            this.smoothBox.Location = new System.Drawing.Point(16, 51);
            this.smoothBox.Name = "smoothBox";
            this.smoothBox.Size = new System.Drawing.Size(87, 17);
            this.smoothBox.TabIndex = 58;
            this.smoothBox.Text = "Сглаживать";
            this.smoothBox.UseVisualStyleBackColor = true;
            this.smoothBox.CheckedChanged += new System.EventHandler(this.smoothBox_CheckedChanged);
            // 
            // penWidthBox
            // 
            this.penWidthBox.Location = new System.Drawing.Point(74, 106);
            this.penWidthBox.Name = "penWidthBox";
            this.penWidthBox.Size = new System.Drawing.Size(36, 20);
            this.penWidthBox.TabIndex = 57;
            this.penWidthBox.Text = "0 ";
            this.penWidthBox.TextChanged += new System.EventHandler(this.penWidthBox_TextChanged);
            // 
            // penColorButton
            // 
            this.penColorButton.Location = new System.Drawing.Point(98, 75);
            this.penColorButton.Name = "penColorButton";
            this.penColorButton.Size = new System.Drawing.Size(24, 22);
            this.penColorButton.TabIndex = 56;
            this.penColorButton.Text = "...";
            this.penColorButton.UseVisualStyleBackColor = true;
            this.penColorButton.Click += new System.EventHandler(this.penColorButton_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 109);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(56, 13);
            this.label6.TabIndex = 25;
            this.label6.Text = "Толщина:";
            // 
            // penColorBox
            // 
            this.penColorBox.BackColor = System.Drawing.Color.Black;
            this.penColorBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.penColorBox.Location = new System.Drawing.Point(54, 77);
            this.penColorBox.Name = "penColorBox";
            this.penColorBox.Size = new System.Drawing.Size(44, 20);
            this.penColorBox.TabIndex = 22;
            this.penColorBox.Paint += new System.Windows.Forms.PaintEventHandler(this.penColorBox_Paint);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(13, 80);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(35, 13);
            this.label7.TabIndex = 23;
            this.label7.Text = "Цвет:";
            // 
            // fontButton
            // 
            this.fontButton.Location = new System.Drawing.Point(8, 19);
            this.fontButton.Name = "fontButton";
            this.fontButton.Size = new System.Drawing.Size(64, 24);
            this.fontButton.TabIndex = 52;
            this.fontButton.Text = "Выбрать";
            this.fontButton.UseVisualStyleBackColor = true;
            this.fontButton.Click += new System.EventHandler(this.fontButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.fontStyleLabel);
            this.groupBox1.Controls.Add(this.fontSizeLabel);
            this.groupBox1.Controls.Add(this.fontLabel);
            this.groupBox1.Controls.Add(this.fontButton);
            this.groupBox1.Location = new System.Drawing.Point(2, 301);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(140, 103);
            this.groupBox1.TabIndex = 57;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Шрифт";
            // 
            // fontStyleLabel
            // 
            this.fontStyleLabel.AutoSize = true;
            this.fontStyleLabel.Location = new System.Drawing.Point(6, 66);
            this.fontStyleLabel.Name = "fontStyleLabel";
            this.fontStyleLabel.Size = new System.Drawing.Size(35, 13);
            this.fontStyleLabel.TabIndex = 55;
            this.fontStyleLabel.Text = "label3";
            // 
            // fontSizeLabel
            // 
            this.fontSizeLabel.AutoSize = true;
            this.fontSizeLabel.Location = new System.Drawing.Point(6, 85);
            this.fontSizeLabel.Name = "fontSizeLabel";
            this.fontSizeLabel.Size = new System.Drawing.Size(35, 13);
            this.fontSizeLabel.TabIndex = 54;
            this.fontSizeLabel.Text = "label1";
            // 
            // fontLabel
            // 
            this.fontLabel.AutoSize = true;
            this.fontLabel.Location = new System.Drawing.Point(6, 47);
            this.fontLabel.Name = "fontLabel";
            this.fontLabel.Size = new System.Drawing.Size(35, 13);
            this.fontLabel.TabIndex = 53;
            this.fontLabel.Text = "label1";
            // 
            // hatchColorButton
            // 
            this.hatchColorButton.Location = new System.Drawing.Point(136, 17);
            this.hatchColorButton.Name = "hatchColorButton";
            this.hatchColorButton.Size = new System.Drawing.Size(44, 22);
            this.hatchColorButton.TabIndex = 58;
            this.hatchColorButton.Text = "Цвет";
            this.hatchColorButton.UseVisualStyleBackColor = true;
            this.hatchColorButton.Click += new System.EventHandler(this.hatchColorButton_Click);
            // 
            // hatchBox
            // 
            this.hatchBox.FormattingEnabled = true;
            this.hatchBox.Location = new System.Drawing.Point(6, 17);
            this.hatchBox.Name = "hatchBox";
            this.hatchBox.Size = new System.Drawing.Size(124, 21);
            this.hatchBox.TabIndex = 57;
            this.hatchBox.SelectedIndexChanged += new System.EventHandler(this.hatchBox_SelectedIndexChanged);
            // 
            // solidBkgButton
            // 
            this.solidBkgButton.Location = new System.Drawing.Point(148, 51);
            this.solidBkgButton.Name = "solidBkgButton";
            this.solidBkgButton.Size = new System.Drawing.Size(44, 22);
            this.solidBkgButton.TabIndex = 55;
            this.solidBkgButton.Text = "Цвет";
            this.solidBkgButton.UseVisualStyleBackColor = true;
            this.solidBkgButton.Click += new System.EventHandler(this.solidBkgButton_Click);
            // 
            // groupBox
            // 
            this.groupBox.Controls.Add(this.windowCheckBox);
            this.groupBox.Controls.Add(this.backgroundDefaultCheckBox);
            this.groupBox.Controls.Add(this.groupBox5);
            this.groupBox.Controls.Add(this.groupBox3);
            this.groupBox.Controls.Add(this.groupBox2);
            this.groupBox.Controls.Add(this.solidBkgButton);
            this.groupBox.Controls.Add(this.bkgColorBox);
            this.groupBox.Location = new System.Drawing.Point(152, 8);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(202, 396);
            this.groupBox.TabIndex = 60;
            this.groupBox.TabStop = false;
            this.groupBox.Text = "Фон";
            // 
            // windowCheckBox
            // 
            this.windowCheckBox.AutoSize = true;
            this.windowCheckBox.Location = new System.Drawing.Point(12, 369);
            this.windowCheckBox.Name = "windowCheckBox";
            this.windowCheckBox.Size = new System.Drawing.Size(52, 17);
            this.windowCheckBox.TabIndex = 65;
            this.windowCheckBox.Text = "Окно";
            this.windowCheckBox.UseVisualStyleBackColor = true;
            this.windowCheckBox.Click += new System.EventHandler(this.BackgroundCheckBox_Click);
            // 
            // backgroundDefaultCheckBox
            // 
            this.backgroundDefaultCheckBox.AutoSize = true;
            this.backgroundDefaultCheckBox.Checked = true;
            this.backgroundDefaultCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.backgroundDefaultCheckBox.Location = new System.Drawing.Point(12, 19);
            this.backgroundDefaultCheckBox.Name = "backgroundDefaultCheckBox";
            this.backgroundDefaultCheckBox.Size = new System.Drawing.Size(99, 17);
            this.backgroundDefaultCheckBox.TabIndex = 64;
            this.backgroundDefaultCheckBox.Text = "По умолчанию";
            this.backgroundDefaultCheckBox.UseVisualStyleBackColor = true;
            this.backgroundDefaultCheckBox.Click += new System.EventHandler(this.BackgroundCheckBox_Click);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.flipCheckBox);
            this.groupBox5.Controls.Add(this.pathGradientCheckBox);
            this.groupBox5.Controls.Add(this.gradientColor2Panel);
            this.groupBox5.Controls.Add(this.gradientColor1Panel);
            this.groupBox5.Controls.Add(this.color2Button);
            this.groupBox5.Controls.Add(this.color1Button);
            this.groupBox5.Controls.Add(this.gradientCheckBox);
            this.groupBox5.Location = new System.Drawing.Point(6, 264);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(191, 95);
            this.groupBox5.TabIndex = 62;
            this.groupBox5.TabStop = false;
            // 
            // flipCheckBox
            // 
            this.flipCheckBox.AutoSize = true;
            this.flipCheckBox.ForeColor = System.Drawing.Color.Black;
            this.flipCheckBox.Location = new System.Drawing.Point(144, 22);
            this.flipCheckBox.Name = "flipCheckBox";
            this.flipCheckBox.Size = new System.Drawing.Size(42, 17);
            this.flipCheckBox.TabIndex = 63;
            this.flipCheckBox.Text = "Flip";
            this.flipCheckBox.UseVisualStyleBackColor = true;
            this.flipCheckBox.Click += new System.EventHandler(this.flipCheckBox_Click);
            // 
            // pathGradientCheckBox
            // 
            this.pathGradientCheckBox.AutoSize = true;
            this.pathGradientCheckBox.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.pathGradientCheckBox.Location = new System.Drawing.Point(26, 72);
            this.pathGradientCheckBox.Name = "pathGradientCheckBox";
            this.pathGradientCheckBox.Size = new System.Drawing.Size(104, 17);
            this.pathGradientCheckBox.TabIndex = 60;
            this.pathGradientCheckBox.Text = "PATH градиент";
            this.pathGradientCheckBox.UseVisualStyleBackColor = true;
            this.pathGradientCheckBox.Click += new System.EventHandler(this.BackgroundCheckBox_Click);
            // 
            // gradientColor2Panel
            // 
            this.gradientColor2Panel.BackColor = System.Drawing.Color.White;
            this.gradientColor2Panel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.gradientColor2Panel.Location = new System.Drawing.Point(80, 19);
            this.gradientColor2Panel.Name = "gradientColor2Panel";
            this.gradientColor2Panel.Size = new System.Drawing.Size(56, 20);
            this.gradientColor2Panel.TabIndex = 24;
            // 
            // gradientColor1Panel
            // 
            this.gradientColor1Panel.BackColor = System.Drawing.Color.Black;
            this.gradientColor1Panel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.gradientColor1Panel.Location = new System.Drawing.Point(16, 19);
            this.gradientColor1Panel.Name = "gradientColor1Panel";
            this.gradientColor1Panel.Size = new System.Drawing.Size(57, 20);
            this.gradientColor1Panel.TabIndex = 23;
            // 
            // color2Button
            // 
            this.color2Button.Location = new System.Drawing.Point(79, 44);
            this.color2Button.Name = "color2Button";
            this.color2Button.Size = new System.Drawing.Size(57, 22);
            this.color2Button.TabIndex = 62;
            this.color2Button.Text = "Цвет 2";
            this.color2Button.UseVisualStyleBackColor = true;
            this.color2Button.Click += new System.EventHandler(this.color2Button_Click);
            // 
            // color1Button
            // 
            this.color1Button.Location = new System.Drawing.Point(16, 45);
            this.color1Button.Name = "color1Button";
            this.color1Button.Size = new System.Drawing.Size(57, 22);
            this.color1Button.TabIndex = 61;
            this.color1Button.Text = "Цвет 1";
            this.color1Button.UseVisualStyleBackColor = true;
            this.color1Button.Click += new System.EventHandler(this.color1Button_Click);
            // 
            // gradientCheckBox
            // 
            this.gradientCheckBox.AutoSize = true;
            this.gradientCheckBox.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.gradientCheckBox.Location = new System.Drawing.Point(10, -1);
            this.gradientCheckBox.Name = "gradientCheckBox";
            this.gradientCheckBox.Size = new System.Drawing.Size(73, 17);
            this.gradientCheckBox.TabIndex = 60;
            this.gradientCheckBox.Text = "Градиент";
            this.gradientCheckBox.UseVisualStyleBackColor = true;
            this.gradientCheckBox.Click += new System.EventHandler(this.BackgroundCheckBox_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.wrapBox);
            this.groupBox3.Controls.Add(this.texturePanel);
            this.groupBox3.Controls.Add(this.textureButton);
            this.groupBox3.Controls.Add(this.textureCheckBox);
            this.groupBox3.Location = new System.Drawing.Point(6, 168);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(191, 88);
            this.groupBox3.TabIndex = 61;
            this.groupBox3.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(100, 43);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(54, 13);
            this.label1.TabIndex = 56;
            this.label1.Text = "Укладка:";
            // 
            // wrapBox
            // 
            this.wrapBox.FormattingEnabled = true;
            this.wrapBox.Location = new System.Drawing.Point(96, 59);
            this.wrapBox.Name = "wrapBox";
            this.wrapBox.Size = new System.Drawing.Size(84, 21);
            this.wrapBox.TabIndex = 60;
            this.wrapBox.SelectedIndexChanged += new System.EventHandler(this.wrapBox_SelectedIndexChanged);
            // 
            // texturePanel
            // 
            this.texturePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.texturePanel.Location = new System.Drawing.Point(25, 24);
            this.texturePanel.Name = "texturePanel";
            this.texturePanel.Size = new System.Drawing.Size(48, 48);
            this.texturePanel.TabIndex = 61;
            this.texturePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.texturePanel_Paint);
            // 
            // textureButton
            // 
            this.textureButton.Location = new System.Drawing.Point(96, 18);
            this.textureButton.Name = "textureButton";
            this.textureButton.Size = new System.Drawing.Size(84, 22);
            this.textureButton.TabIndex = 60;
            this.textureButton.Text = "Выбрать";
            this.textureButton.UseVisualStyleBackColor = true;
            this.textureButton.Click += new System.EventHandler(this.textureButton_Click);
            // 
            // textureCheckBox
            // 
            this.textureCheckBox.AutoSize = true;
            this.textureCheckBox.Enabled = false;
            this.textureCheckBox.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.textureCheckBox.Location = new System.Drawing.Point(10, -1);
            this.textureCheckBox.Name = "textureCheckBox";
            this.textureCheckBox.Size = new System.Drawing.Size(73, 17);
            this.textureCheckBox.TabIndex = 60;
            this.textureCheckBox.Text = "Текстура";
            this.textureCheckBox.UseVisualStyleBackColor = true;
            this.textureCheckBox.Click += new System.EventHandler(this.BackgroundCheckBox_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.hatchCheckBox);
            this.groupBox2.Controls.Add(this.hatchBox);
            this.groupBox2.Controls.Add(this.hatchColorButton);
            this.groupBox2.Location = new System.Drawing.Point(6, 115);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(191, 44);
            this.groupBox2.TabIndex = 60;
            this.groupBox2.TabStop = false;
            // 
            // hatchCheckBox
            // 
            this.hatchCheckBox.AutoSize = true;
            this.hatchCheckBox.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.hatchCheckBox.Location = new System.Drawing.Point(10, -1);
            this.hatchCheckBox.Name = "hatchCheckBox";
            this.hatchCheckBox.Size = new System.Drawing.Size(81, 17);
            this.hatchCheckBox.TabIndex = 59;
            this.hatchCheckBox.Text = "Штриховка";
            this.hatchCheckBox.UseVisualStyleBackColor = true;
            this.hatchCheckBox.Click += new System.EventHandler(this.BackgroundCheckBox_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Файлы изображений|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.emf;*.wmf;*.ico";
            this.openFileDialog.FilterIndex = 0;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.penWidthBox);
            this.groupBox6.Controls.Add(this.groupBox4);
            this.groupBox6.Controls.Add(this.smoothBox);
            this.groupBox6.Controls.Add(this.penColorButton);
            this.groupBox6.Controls.Add(this.label6);
            this.groupBox6.Controls.Add(this.penDefaultCheckBox);
            this.groupBox6.Controls.Add(this.penColorBox);
            this.groupBox6.Controls.Add(this.label7);
            this.groupBox6.Location = new System.Drawing.Point(2, 8);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(140, 292);
            this.groupBox6.TabIndex = 61;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Контур";
            // 
            // penDefaultCheckBox
            // 
            this.penDefaultCheckBox.AutoSize = true;
            this.penDefaultCheckBox.Checked = true;
            this.penDefaultCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.penDefaultCheckBox.Location = new System.Drawing.Point(16, 19);
            this.penDefaultCheckBox.Name = "penDefaultCheckBox";
            this.penDefaultCheckBox.Size = new System.Drawing.Size(99, 17);
            this.penDefaultCheckBox.TabIndex = 56;
            this.penDefaultCheckBox.Text = "По умолчанию";
            this.penDefaultCheckBox.UseVisualStyleBackColor = true;
            this.penDefaultCheckBox.Click += new System.EventHandler(this.penDefaultCheckBox_Click);
            // 
            // CurrentSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(358, 407);
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this.groupBox);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "CurrentSettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Текущие установки рисования";
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox.ResumeLayout(false);
            this.groupBox.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
        private void CurrentSettingsForm_KeyDown(object sender, w.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Escape:
                    Hide(); // прятать
                    break;
                case System.Windows.Forms.Keys.Z:
                    if (e.Control)
                        Editor.DraftEdit.UndoRedo.Undo();
                    break;
                case System.Windows.Forms.Keys.Y:
                    if (e.Control)
                        Editor.DraftEdit.UndoRedo.Redo();
                    break;
            }
        }
     }
}
