using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;

namespace weldeMex.drasaVo {
	public class DraftView : IDisposable {
		private static object _lock = new object();
		private RectangleF _rectangle = RectangleF.Empty;
		private float _scale = 1.0f;
		private PointF _offset = new PointF(0, 0);
		private bool _autoscroll = true;

		/// <summary>
		/// Получить или установить расположение чертежной поверхности.
		/// </summary>
		private ContentAlignment _alignment = ContentAlignment.TopLeft;

		private EventHandler _changed;

		private HScrollBar _hBar;
		private VScrollBar _vBar;
		private bool _hBarVisible;
		private bool _vBarVisible;
		private Draft _draft;
		private Control _control;
		private Region _region;
		private Thread _areaInfoThread;
		private Bitmap _bmp;
		private Brush _controlBrush;
		/// <summary>
		/// Создание нового экземпляра класса DraftView.
		/// </summary>
		/// <param name="control">Control, на котором отображаются примитивы чертежа.</param>
		/// <remarks>Примеры использований создания DraftView:
		/// <list bullet="1">
		/// <item>Отображение чертежа в PictureBox.</item>
		/// <item>Отображение чертежа, частью которого является Region.</item>
		/// </list>
		/// </remarks>
		public DraftView(Control control) {
			if (control == null) {
				throw new ArgumentException("Аргумент control не может быть NULL");
			}
			_control = control;
			_control.Paint += new PaintEventHandler(ControlPaint);
			// The scrollbars do not exist yet at this point. This is still fine because Draft is
			// null, IsOK is false, and PostChange does not touch the bars.
			Rectangle = (RectangleF)control.ClientRectangle;
			InitializeScrollBars();
			AreaInfoIsNecessary = true;
		}
		/// <summary>
		/// Получить или установить чертеж.
		/// </summary>
		public Draft Draft {
			get { return _draft; }
			set { _draft = value; PostChange(); }
		}
		
		/// <summary>
		/// Получить или установить размер и положение чертежной поверхности.
		/// </summary>
		public RectangleF Rectangle {
			get { return _rectangle; }
			set { _rectangle = value; PostChange(); }
		}
		
		/// <summary>
		/// Получить или установить чертежную поверхность.
		/// </summary>
		public Region Region {
			get { return _region; }
			set { _region = value; PostChange(); }
		}

		/// <summary>
		/// Получить или установить масштаб чертежа.
		/// </summary>
		public float Scale {
			get { return _scale; }
			set { _scale = value; PostChange(); }
		}
		
		/// <summary>
		/// Получить или установить смещение чертежа.
		/// </summary>
		public PointF Offset {
			get { return _offset; }
			set { _offset = value; PostChange(); }
		}

		/// <summary>
		/// Получить или установить положение чертежной поверхности на Control.
		/// </summary>
		public ContentAlignment Alignment {
			get { return _alignment; }
			set { _alignment = value; PostChange(); }
		}

		/// <summary>
		/// Получить или установить автоматическое отображение полос прокрутки в случае необходимости.
		/// </summary>
		public bool AutoScroll {
			get { return _autoscroll; }
			set { _autoscroll = value; PostChange(); }
		}
		
		/// <summary>
		/// Получить или установить необходимость в перерисовки изображения <seealso cref="ControlPaint"/>.
		/// </summary>
		public bool NeedsRefresh { get; set; }

		/// <summary>
		/// Если равно <code>true</code> то в момент формирования одного Bitmap формируется второй Bitmap с координатами примитивов.
		/// </summary>
		public bool AreaInfoIsNecessary { get; set; }

		/// <summary>
		/// Получить Control на котором отображается чертеж.
		/// </summary>
		public Control Control {
			get { return _control; }
		}

		/// <summary>
		/// Получить или установить объект ассоциированый с объектом.
		/// </summary>
		public object Tag { get; set; } 

		/// <summary>
		/// Добавление/удаление обработчика события, которое возникает после изменения DraftView.
		/// </summary>
		public event EventHandler Changed {
			add {
				EventHandler orig;
				EventHandler comp;
				// The handler list is replaced lock-free. The update is retried until no other
				// thread has replaced _changed between the read and the swap.
				do {
					orig = _changed;
					comp = (EventHandler)Delegate.Combine(orig, value);
				} while (orig != Interlocked.CompareExchange(ref _changed, comp, orig));
			}
			remove {
				EventHandler orig;
				EventHandler comp;
				// Same retry pattern as add, so concurrent removals are not lost.
				do {
					orig = _changed;
					comp = (EventHandler)Delegate.Remove(orig, value);
				} while (orig != Interlocked.CompareExchange(ref _changed, comp, orig));
			}
		}

		/// <summary>
		/// Освобождает занимаемые DraftView ресурсы.
		/// </summary>
		public virtual void Dispose() {
			_control.Paint -= new PaintEventHandler(ControlPaint);
			if (_bmp != null) {
				_bmp.Dispose();
			}
			_vBar.Dispose();
			_hBar.Dispose();
		}

		/// <summary>
		/// Преобразование точки окна в точку чертежа.
		/// </summary>
		/// <param name="point">Точка в координатах Windows.</param>
		/// <returns>Точка в координатах чертежа.</returns>
		public PointF PointToDraft(PointF point) {
			return PointToDraft(point.X, point.Y);
		}

		/// <summary>
		/// Преобразование точки окна в точку чертежа.
		/// </summary>
		/// <param name="x">Cмещение по X.</param>
		/// <param name="y">Cмещение по Y.</param>
		/// <returns>Точка в координатах чертежа.</returns>
		public PointF PointToDraft(float x, float y) {
			// This is the inverse of PointToView. Example: surface X 10, scale 2 and offset X 5
			// map window X 30 to drawing X 15.
			return Offset + new SizeF((x - Rectangle.X) / Scale, (y - Rectangle.Y) / Scale);
		}

		/// <summary>
		/// Преобразование точки из чертежа в точку окна.
		/// </summary>
		/// <param name="point">Точка в координатах чертежа.</param>
		/// <returns>Точка в координатах windows.</returns>
		public PointF PointToView(PointF point) {
			return PointToView(point.X, point.Y);
		}

		/// <summary>
		/// Преобразование точки из чертежа в точку окна.
		/// </summary>
		/// <param name="x">Координата X.</param>
		/// <param name="y">Координата Y.</param>
		/// <returns>Точка в координатах windows.</returns>
		public PointF PointToView(float x, float y) {
			// Drawing X 15 maps back to window X 10 + (15 - 5) * 2 = 30.
			float a = Rectangle.X + (x - Offset.X) * Scale;
			float b = Rectangle.Y + (y - Offset.Y) * Scale;
			return new PointF(a, b);
		}

		/// <summary>
		/// Преобразование rectangle из окна в чертеж.
		/// </summary>
		/// <param name="location">Точка нормализованного rectangle в координатах окна.</param>
		/// <param name="size">Размер нормализованного rectangle в координатах окна.</param>
		/// <returns>Нормализованный прямоугольник в координатах чертежа.</returns>
		public RectangleF RectangleToDraft(PointF location, SizeF size) {
			// Both corners are mapped and then normalized, so the result is still valid if a
			// corner flips.
			var p = PointToDraft(location.X + size.Width, location.Y + size.Height);
			var o = PointToDraft(location);
			var rect = Geometry.NormalizeRectangle(o.X, o.Y, p.X, p.Y);
			return rect;
		}

		/// <summary>
		/// Преобразование rectangle из чертежа в окно.
		/// </summary>
		/// <param name="location">Точка нормализованного rectangle в координатах чертежа.</param>
		/// <param name="size">Размер нормализованного rectangle в координатах чертежа.</param>
		/// <returns>Нормализованный прямоугольник в координатах Windows.</returns>
		public RectangleF RectangleToView(PointF location, SizeF size) {
			var p = PointToView(location.X + size.Width, location.Y + size.Height);
			var o = PointToView(location);
			var rect = Geometry.NormalizeRectangle(o.X, o.Y, p.X, p.Y);
			return rect;
		}

		/// <summary>
		/// Подгоняет масштаб чертежа так, чтобы чертеж вписался в Rectangle.
		/// </summary>
		public void Fit() {
			if (IsOK()) {
				// One pixel is subtracted so the last row and column stay inside the bitmap. The
				// smaller ratio is used so both sides fit. Example: surface 401x301 and drawing
				// 200x100 give ratios 2 and 3, so the scale is 2.
				float a = (Rectangle.Width - 1) / Draft.Width;
				float b = (Rectangle.Height - 1) / Draft.Height;
				// The field is set directly, bypassing PostChange. The bars are hidden before
				// alignment so that alignment measures the full width and height.
				_scale = a < b ? a : b;
				if (_hBar != null)
					_hBar.Visible = false;
				if (_vBar != null)
					_vBar.Visible = false;
				_hBarVisible = _vBarVisible = false;
				AlignVert();
				AlignHorz();
				OnChanged(EventArgs.Empty);
				NeedsRefresh = true;
			}
		}

		/// <summary>
		/// Метод возвращает значение true в том случае, если чертеж можно увеличить.
		/// </summary>
		/// <returns>Значение true в том случае, если чертеж можно увеличить.</returns>
		public bool CanBeLarger() {
			if (IsOK()) {
				// This returns true only when the scaled drawing is smaller than the surface in
				// both directions.
				if (_draft.Width * Scale >= Rectangle.Width)
					return false;
				if (_draft.Height * Scale >= Rectangle.Height)
					return false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Масштабирование чертежи так, чтобы точка point не сместилась от положения курсора.
		/// </summary>
		/// <param name="point">Точка в координатах Windows.</param>
		/// <param name="scale">Масштаб чертежа.</param>
		public void ScaleAtPoint(PointF point, float scale) {
			if (!IsOK())
				return;
			// This is the drawing point under the cursor, taken at the old scale before _scale
			// changes.
			var a = PointToDraft(point.X, point.Y);
			_scale = scale;
			if (_autoscroll) {
				AjustScrollBars();
				// Under autoscroll, the zoom point is held only when a bar is shown. Otherwise the
				// alignment applied by AjustScrollBars stands. Example: scale 1 to 2, point X 100,
				// surface X 0, offset 0. Then a.X is 100 and p1.X is 50, so Scroll gets -100 and
				// the offset becomes 50. The point then maps back to 100.
				if (_hBar.Visible || _vBar.Visible) {
					var p1 = PointToDraft(point.X, point.Y);
					float x = (p1.X - a.X) * _scale;
					float y = (p1.Y - a.Y) * _scale;
					Scroll(new SizeF(x, y));
				}
			} else {
				var p1 = PointToDraft(point.X, point.Y);
				float x = (p1.X - a.X) * _scale;
				float y = (p1.Y - a.Y) * _scale;
				Scroll(new SizeF(x, y));
			}
			NeedsRefresh = true;
			_control.Invalidate();
		}

		/// <summary>
		/// Прокручивает чертеж на заданное смещение
		/// </summary>
		/// <param name="size">Смещение в пикселах в координатах окна</param>
		public void Scroll(SizeF size) {
			_offset -= new SizeF(size.Width / _scale, size.Height / _scale);
			if (_autoscroll) {
				// AjustScrollBars re-runs alignment, which can overwrite _offset. The scrolled
				// offset is kept and put back, and the bar adjusters then clamp it to the bar
				// range.
				PointF offset = _offset;
				AjustScrollBars();
				_offset = offset;
				if (_hBar.Visible)
					AjustHorzBar();
				if (_vBar.Visible)
					AjustVertBar();
			}
			OnChanged(EventArgs.Empty);
			NeedsRefresh = true;
		}

		/// <summary>
		/// Возвращает все примитивы пересекающиеся с заданной прямоугольной областью.
		/// </summary>
		/// <param name="rectangle">Прямоугольная область</param>
		/// <returns>Массив примитивов пересекающихся с заданной прямоугольной областью</returns>
		public Entity[] GetCrossedPrimitives(Rectangle rectangle) {
			List<Entity> list = new List<Entity>();
			foreach (var layer in Draft.Layers) {
				if (layer.Visible && layer.Selectable) {
					foreach (var primitive in layer) {
						if (primitive.IsCrossed(rectangle))
							list.Add(primitive);
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Возвращает все пересейкаемые примитивы данной прямоугольной областью
		/// </summary>
		/// <param name="rectangle">Прямоугольная область</param>
		/// <returns>Массив примитивов пересекающихся с заданной прямоугольной областью</returns>
		public Entity[] GetOverlappedPrivitives(Rectangle rectangle) {
			List<Entity> list = new List<Entity>();
			foreach (var layer in Draft.Layers) {
				if (layer.Visible && layer.Selectable) {
					foreach (var primitive in layer) {
						if (primitive.IsOverlapped(rectangle))
							list.Add(primitive);
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Проверка находится ли точка на обводке примитива выделенного из чертежа
		/// </summary>
		/// <param name="point">проверяемая точка в координатах windows</param>
		/// <returns>выделеный из чертежа примитив, NULL если примитив не найден</returns>
		public Entity GetEntityOutlineAt(PointF point) {
			// The pen width of 8 sets how far from the outline a point may be and still count as a
			// hit.
			using (Pen p = new Pen(Color.Black, 8 / 1f)) {
				return Draft.Layers.GetEntityOutlineAt(point, p);
			}
		}
		
		/// <summary>
		/// Поиск среди залитых примитивов, примитива по точке point
		/// </summary>
		/// <param name="point">проверяемая точка в координатах windows</param>
		/// <returns>выделеный из чертежа примитив, NULL если примитив не найден</returns>
		public Entity GetEntityAt(PointF point) {
			lock (_lock) {
				return Draft.Layers.GetEntityAt(point);
			}
		}

		/// <summary>
		/// Поиск среди всех примитивов, примитива по точке point
		/// </summary>
		/// <param name="point">проверяемая точка в координатах windows</param>
		/// <returns>выделеный из чертежа примитив, NULL если примитив не найден</returns>
		public Entity EntityAt(PointF point) {
			using (Pen p = new Pen(Color.Black, 8 / 1f)) {
				return Draft.Layers.EntityAt(point, p);
			}
		}

		/// <summary>
		/// Вызывает событие Changed
		/// </summary>
		/// <param name="e">Данные события</param>
		protected virtual void OnChanged(EventArgs e) {
			// The delegate is copied to a local so that a concurrent removal cannot null it
			// between the check and the call.
			EventHandler h = _changed;
			if (h != null)
				h(this, e);
		}

		/// <summary>
		/// Перерисовывает весь Control.
		/// </summary>
		/// <param name="sender">Control.</param>
		/// <param name="e">Графические данные для отображения.</param>
		protected virtual void ControlPaint(object sender, PaintEventArgs e) {
			if (!IsOK())
				return;
			// The bitmap is rebuilt only after a change has set NeedsRefresh. Otherwise the cached
			// one is redrawn.
			if (NeedsRefresh) {
				if (_bmp != null) {
					_bmp.Dispose();
					_bmp = null;
				}
				_bmp = GetSingleBitmap();
				NeedsRefresh = false;
			}
			// The caller's clip is always restored. When Region is null, the clip region is
			// created here and disposed here. A Region set through the property is not disposed.
			Region old = e.Graphics.Clip;
			try {
				Region ownRegion = Region == null ? Geometry.CalcRegion(Rectangle, 0f) : null;
				e.Graphics.Clip = Region ?? ownRegion;
				try {
					e.Graphics.DrawImage(_bmp, Rectangle.X, Rectangle.Y);
					DrawRightBottomSquare(e.Graphics);
				} finally {
					if (ownRegion != null) {
						ownRegion.Dispose();
					}
				}
			} finally {
				e.Graphics.Clip = old;
			}
		}
		
		/// <summary>
		/// Создает Bitmap для заданного слоя.
		/// </summary>
		/// <param name="layer">Создаваемый слой.</param>
		/// <returns>Созданный Bitmap.</returns>
		/// <remarks>В случае если ширина или высота чертежной поверхности равна нулю метод возвращает NULL.</remarks>
		public Bitmap GetLayerBitmap(Layer layer) {
			return DrawLayers(new[] { layer });
		}

		/// <summary>
		/// Создает Bitmap для каждого слоя чертежа (Draft.Layers).
		/// </summary>
		/// <returns>Массив созданных Bitmap.</returns>
		/// <remarks>В случае если чертеж равен NULL метод возвращает NULL.</remarks>
		public Bitmap[] GetLayersBitmaps() {
			if (Draft != null) {
				// The array has one slot per layer in order. Slots for invisible layers stay null.
				Bitmap[] bitmaps = new Bitmap[Draft.Layers.Count];
				int i = 0;
				foreach (Layer layer in Draft.Layers) {
					if (layer.Visible) {
						bitmaps[i] = GetLayerBitmap(layer);
					}
					i++;
				}
				return bitmaps;
			}
			return null;
		}

		/// <summary>
		/// Создает один Bitmap для всех видимых слоев (layer.Visible).
		/// </summary>
		/// <returns>Созданный Bitmap.</returns>
		/// <remarks>В случае если ширина или высота чертежной поверхности равна нулю метод возвращает NULL.</remarks>
		public Bitmap GetSingleBitmap() {
			// The lock is static, so it is shared by every DraftView. A running area thread is
			// stopped before the new layers are drawn, because a fresh one is started for them.
			// GetEntityAt takes the same lock.
			lock (_lock) {
				if (_areaInfoThread != null) {
					_areaInfoThread.Abort();
					_areaInfoThread = null;
				}

				var layers = Draft.Layers.GetVisibleLayers();
				var bitmap = DrawLayers(layers);
				if (AreaInfoIsNecessary) {
					StartAreaInfoThread(layers);
				}
				return bitmap;
			}
		}

		private Bitmap CreateBitmap() {
			float w = Rectangle.Width, h = Rectangle.Height;
			// Returns null when the width or height is zero. Fractional sizes are truncated by the
			// cast.
			if (w != 0 && h != 0) {
				return new Bitmap((int)w, (int)h);
			}
			return null;
		}
		
		/// <summary>
		/// Создает Bitmap из массива слоев.
		/// </summary>
		/// <param name="layers">Примитивы этого слоя будут нарисованы на возвращаемом Bitmap.</param>
		/// <returns>Созданый Bitmap.</returns>
		/// <remarks>Метод возвращает NULL в случае если ширина или высота чертежной поверхности равна нулю.</remarks>
		private Bitmap DrawLayers(Layer[] layers) {
			Bitmap newBmp = CreateBitmap();
			if (newBmp != null) {
				using (Graphics g = Graphics.FromImage(newBmp)) {
					using (Region r = Region != null ? Region.Clone() : new Region(Rectangle)) {
						float x = Rectangle.X, y = Rectangle.Y;
						// Rendering works in bitmap coordinates, so the surface origin is set to
						// zero while the layers are drawn. The region is shifted by the same
						// amount, and the finally block restores the origin. PointToView and the
						// other transforms then map straight onto the bitmap.
						_rectangle.X = 0;
						_rectangle.Y = 0;
						r.Translate(-x, -y);
						try {
							g.Clear(Color.Transparent);
							RectangleF bounds = new RectangleF(0, 0, Rectangle.Width, Rectangle.Height);
							int i = 0;
							foreach (Layer layer in layers) {
								// The first directly rendered layer is always drawn with
								// RenderLayer. A later layer that holds a WindowBackground
								// primitive is drawn into its own bitmap and then copied over. The
								// nested call gets a one-layer array where i is 0, so it renders
								// directly and does not recurse again. i counts only directly
								// rendered layers.
								if (i != 0 && ContainsWindows(layer)) {
									using (Bitmap bitmap = GetLayerBitmap(layer)) {
										g.DrawImage(bitmap, 0, 0);
									}
									continue;
								}
								Draft.RenderLayer(g, layer, bounds, r, 0, Scale, Offset);
								i++;
							}
						} finally {
							_rectangle.X = x;
							_rectangle.Y = y;
						}
					}
				}
			}
			return newBmp;
		}

		private bool ContainsWindows(Layer layer) {
			foreach (var p in layer) {
				if (p.Background != null && p.Background is WindowBackground) {
					return true;
				}
			}
			return false;
		}

		private void DrawRightBottomSquare(Graphics graphics) {
			if (_hBar.Visible && _vBar.Visible) {
				if (_controlBrush == null) {
					_controlBrush = new SolidBrush(_control.BackColor);
				}
				graphics.FillRectangle(_controlBrush, new RectangleF(_vBar.Location.X, _hBar.Location.Y, _vBar.Width, _hBar.Height));
			}
		}

		/// <summary>
		/// Если свойства Draft и Rectangle установлены, то метод вернет True. Иначе метод вернет False.
		/// </summary>
		/// <returns>Если свойства Draft и Rectangle установлены, то метод вернет True. Иначе метод вернет False.</returns>
		protected bool IsOK() {
			return Draft != null && Rectangle != RectangleF.Empty;
		}

		/// <summary>
		/// Run new thread
		/// </summary>
		private void StartAreaInfoThread(Layer[] layers) {
			if (_areaInfoThread != null) {
				_areaInfoThread.Abort();
			}
			_areaInfoThread = new Thread(AreaInfoThread);
			_areaInfoThread.Start(layers);
		}

		/// <summary>
		/// Запоминает области примитивов заданных слоев.
		/// </summary>
		private void AreaInfoThread(object o) {
			var layers = (Layer[])o;
			for (int i = 0; i < layers.Length; i++) {
				int iterator = 0;
				while (true) {
					try {
						// iterator is advanced before an entity is processed. If an entity throws,
						// the loop resumes at the next entity, so the failing entity is skipped.
						while (iterator < layers[i].Count) {
							var entity = layers[i][iterator++];
							var path = entity._areaInfo.AreaPath;
							entity._areaInfo.RememberRegions(path, entity.GetPen(Draft._matrix));
						}
					} catch {
						continue;
					}
					break;
				}
			}
			// The thread clears its own field when all layers are done.
			_areaInfoThread = null;
		}

		protected HScrollBar HScrollBar {
			get { return _hBar; }
		}

		protected VScrollBar VScrollBar {
			get { return _vBar; }
		}

		/// <summary>
		/// Инициализирует объекты VScrollBar и HScrollBar.
		/// </summary>
		private void InitializeScrollBars() {
			_hBar = new HScrollBar();
			_hBar.Visible = false;
			_hBar.Parent = _control;
			_hBar.Scroll += new ScrollEventHandler(Bar_Scroll);
			_vBar = new VScrollBar();
			_vBar.Visible = false;
			_vBar.Parent = _control;
			_vBar.Scroll += new ScrollEventHandler(Bar_Scroll);
		}

		/// <summary>
		/// Метод определяет, появится ли полоса прокрутки и какая именно.
		/// </summary>
		/// <param name="horzVisible">Если этот параметр true, то появится горизонтальная сторока.</param>
		/// <param name="vertVisible">Если этот параметр true, то появится вертикальная сторока.</param>
		private void WhichBarIsNeeded(out bool horzVisible, out bool vertVisible) {
			vertVisible = horzVisible = false;
			// The scaled size is truncated to whole pixels before it is compared with the surface.
			int draftWidth = (int)(Draft.Width * Scale);
			int draftHeight = (int)(Draft.Height * Scale);
			// No bar is needed when the scaled drawing fits in both directions. Otherwise each bar
			// shrinks the other direction's room, so the two decisions are checked against each
			// other.
			if (draftWidth <= Rectangle.Width && draftHeight <= Rectangle.Height) {
				return;
			}
			vertVisible = Rectangle.Height < draftHeight + _hBar.Height;
			horzVisible = Rectangle.Width < draftWidth + (vertVisible ? _vBar.Width : 0);
			if (!horzVisible && !vertVisible) {
				horzVisible = Rectangle.Width < draftWidth + _vBar.Width;
				vertVisible = Rectangle.Height < draftHeight + (horzVisible ? _hBar.Height : 0);
				if (!vertVisible) {
					horzVisible = Rectangle.Width < draftWidth;
				}
			}
		}

		/// <summary>
		/// Обработчик события прокрутки полос.
		/// </summary>
		/// <param name="sender">Полоса прокрутки, вызывающая событие.</param>
		/// <param name="e">Данные события.</param>
		private void Bar_Scroll(object sender, ScrollEventArgs e) {
			if (sender == _hBar)
				_offset.X = e.NewValue / _scale;
			else
				_offset.Y = e.NewValue / _scale;
			OnChanged(EventArgs.Empty);
			NeedsRefresh = true;
			_control.Invalidate();
		}
		
		/// <summary>
		/// Включает обе ползунка прокрутки при необходимости.
		/// </summary>
		private void AjustScrollBars() {
			_hBarVisible = _vBarVisible = false;
			if (AutoScroll) {
				WhichBarIsNeeded(out _hBarVisible, out _vBarVisible);
			}
			if (_hBarVisible) {
				AjustHorzBar();
			} else {
				_hBar.Value = 0;
			}
			AlignHorz();
			_hBar.Visible = _hBarVisible;
			if (_vBarVisible) {
				AjustVertBar();
			} else {
				_vBar.Value = 0;
			}
			AlignVert();
			_vBar.Visible = _vBarVisible;
		}

		/// <summary>
		/// Подстраивает ползунок горизонтальной прокрутки.
		/// </summary>
		private void AjustHorzBar() {
			_hBar.Maximum = (int)(Draft.Width * _scale);
			// The bar is shortened by the vertical bar's width, leaving the corner that
			// DrawRightBottomSquare fills.
			_hBar.LargeChange = (int)Rectangle.Width - (_vBarVisible ? _vBar.Width : 0);
			// The value is clamped to the range 0 to Maximum minus LargeChange. _offset is written
			// back so the offset and the thumb always agree.
			int v = (int)(_offset.X * _scale);
			if (v < 0) {
				v = 0;
				_offset.X = 0;
			} else if (v + _hBar.LargeChange > _hBar.Maximum) {
				v = _hBar.Maximum - _hBar.LargeChange;
				_offset.X = v / _scale;
			}
			_hBar.Value = v;
			_hBar.Location = new Point((int)Rectangle.X, (int)Rectangle.Bottom - _hBar.Height);
			_hBar.Size = new Size(_hBar.LargeChange, _hBar.Height);
		}

		/// <summary>
		/// Подстраивает ползунок вертикальной прокрутки.
		/// </summary>
		private void AjustVertBar() {
			_vBar.Maximum = (int)(Draft.Height * _scale);
			// The bar is shortened by the horizontal bar's height, leaving the same corner free.
			_vBar.LargeChange = (int)Rectangle.Height - (_hBarVisible ? _hBar.Height : 0);
			int v = (int)(_offset.Y * _scale);
			if (v < 0) {
				v = 0;
				_offset.Y = 0;
			} else if (v + _vBar.LargeChange > _vBar.Maximum) {
				v = _vBar.Maximum - _vBar.LargeChange;
				_offset.Y = v / _scale;
			}
			_vBar.Value = v;
			_vBar.Location = new Point((int)Rectangle.Right - _vBar.Width, (int)Rectangle.Y);
			_vBar.Size = new Size(_vBar.Width, _vBar.LargeChange);
		}

		/// <summary>
		/// Выравнивает чертеж по горизонтали в соответствии со значением свойства Alignment.
		/// </summary>
		private void AlignHorz() {
			switch (_alignment) {
				case ContentAlignment.TopLeft:
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.BottomLeft:
					// With the bar shown the offset stays where AjustHorzBar put the thumb.
					if (!_hBarVisible)
						_offset.X = 0;
					return;
			}
			float visWidth = (Rectangle.Width - (_vBarVisible ? _vBar.Width : 0)) / Scale;
			// max is the offset that puts the drawing's far edge at the visible edge, plus one
			// pixel. Center uses half of it. Example: width 400, no bar, scale 2 and drawing 300
			// give a visible width of 200 and max 100.5, so center is 50.25.
			float max = Draft.Width - visWidth + 1 / Scale;
			switch (_alignment) {
				case ContentAlignment.TopCenter:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.BottomCenter:
					_offset.X = max / 2;
					if (_hBarVisible)
						_hBar.Value = (_hBar.Maximum - _hBar.LargeChange) / 2;
					break;
				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					_offset.X = max;
					if (_hBarVisible)
						_hBar.Value = _hBar.Maximum - _hBar.LargeChange;
					break;
			}
		}

		/// <summary>
		/// Выравнивает чертеж по вертикали в соответствии со значением свойства Alignment.
		/// </summary>
		private void AlignVert() {
			switch (_alignment) {
				case ContentAlignment.TopLeft:
				case ContentAlignment.TopCenter:
				case ContentAlignment.TopRight:
					if (!_vBarVisible)
						_offset.Y = 0;
					return;
			}
			float visHeight = (Rectangle.Height - (_hBarVisible ? _hBar.Height : 0)) / Scale;
			// Same as the horizontal case: max puts the bottom edge at the visible bottom, and
			// center uses half.
			float max = Draft.Height - visHeight + 1 / Scale;
			switch (_alignment) {
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.MiddleRight:
					_offset.Y = max / 2;
					if (_vBarVisible)
						_vBar.Value = (_vBar.Maximum - _vBar.LargeChange) / 2;
					break;
				case ContentAlignment.BottomLeft:
				case ContentAlignment.BottomCenter:
				case ContentAlignment.BottomRight:
					_offset.Y = max;
					if (_vBarVisible)
						_vBar.Value = _vBar.Maximum - _vBar.LargeChange;
					break;
			}
		}
		
		/// <summary>
		/// Метод вызывает событие Changed.
		/// </summary>
		private void PostChange() {
			OnChanged(EventArgs.Empty);
			// Changed fires even before a drawing or surface is set. Bars and refresh are only
			// updated once both are present.
			if (IsOK()) {
				AjustScrollBars();
				NeedsRefresh = true;
			}
		}
	}
}
