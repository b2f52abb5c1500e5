using System;
using System.Collections.Generic;
using NLua;

using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace weldeMex.drasaVo
{
	/// <summary>
	/// Класс для работы с Lua-скриптами
	/// </summary>
	public class Lua : IDisposable
	{
		protected NLua.Lua _lua;
		Draft _draft;

		public Lua(Draft draft)
		{
            if (draft == null) throw new ArgumentException("Аргумент draft не может быть NULL");

			_draft = draft;
			InitLua(draft);
		}

		public void Dispose()
		{
			// After Reset, _lua is the new instance, so Dispose releases the current engine.
			_lua.Dispose();
		}

		public void Reset()
		{
			_lua.Dispose();
			// The engine is rebuilt from the same draft, so ID variables reflect the draft's
			// current contents and any script state is lost.
			InitLua(_draft);
		}

		/// <summary>
		/// Устанавливает переменные среды выполнения
		/// </summary>
		/// <param name="draft"></param>
		public void InitLua(Draft draft)
		{
			// This calls the virtual RegisterFunctions and ImportTypes, and it runs from the base
			// constructor. Overrides therefore run before derived constructors have set their
			// fields.
			_lua = new NLua.Lua();
			RegisterFunctions();

			string str = ImportTypes();
			str += CreateVarsForIDs(draft);

			// Type imports come first because the ID variables use draft, which the import script
			// sets from GetDraft().
			_lua.DoString(str);
		}

		public void ExecuteFile(string path)
		{
			try
			{
				// Script errors are shown to the user and swallowed, so callers never see a
				// failure.
				_lua.DoFile(path);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		public void ExecuteString(string str)
		{
			try
			{
				_lua.DoString(str);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		// Возвращает текущий драфт
		public Draft GetDraft()
		{
			return _draft;
		}

		// Поворот точки вокруг опорной точки
		public PointF RotatePoint(PointF point, PointF center, float angle)
		{
			return Geometry.RotatePoint(point, center, angle);
		}

		// Масштабирование относительно опорной точки
		public PointF ScalePoint(PointF point, PointF center, float scale)
		{
			return Geometry.ScalePoint(point, center, scale);
		}

		// Зеркальное отражение относительно прямой проходящей через 2 точки
		public PointF MirrorPoint(PointF point, PointF point1, PointF point2)
		{
			return Geometry.MirrorPoint(point, point1, point2);
		}

		// Регистрация функций, которые можно будет вызывать из Lua
		protected virtual void RegisterFunctions()
		{
			Type t = this.GetType();

			// Reflection looks up public methods by name; renaming a method or adding an overload
			// breaks this. GetMethod throws AmbiguousMatchException on overloads.
			_lua.RegisterFunction("GetDraft", this, t.GetMethod("GetDraft"));
			_lua.RegisterFunction("RotatePoint", this, t.GetMethod("RotatePoint"));
			_lua.RegisterFunction("ScalePoint", this, t.GetMethod("ScalePoint"));
			_lua.RegisterFunction("MirrorPoint", this, t.GetMethod("MirrorPoint"));
		}

		// Импортирует в Lua классы, которые будут использоваться
		protected virtual string ImportTypes()
		{
			// Под Mono load_assembly находит сборки только по полному имени.
			return @"luanet.load_assembly('" + typeof(Color).Assembly.FullName + @"')
Color  = luanet.import_type('System.Drawing.Color')
PointF = luanet.import_type('System.Drawing.PointF')
RectangleF = luanet.import_type('System.Drawing.RectangleF')
SizeF = luanet.import_type('System.Drawing.SizeF')
Font = luanet.import_type('System.Drawing.Font')

luanet.load_assembly('" + typeof(Draft).Assembly.FullName + @"')

Draft					= luanet.import_type('weldeMex.drasaVo.Draft')
Layer					= luanet.import_type('weldeMex.drasaVo.Layer')
BlockSpecification		= luanet.import_type('weldeMex.drasaVo.BlockSpecification')
ParameterizedBlockSpecification = luanet.import_type('weldeMex.drasaVo.ParameterizedBlockSpecification')
Entity					= luanet.import_type('weldeMex.drasaVo.Entity')

Pline					= luanet.import_type('weldeMex.drasaVo.Pline')
Line					= luanet.import_type('weldeMex.drasaVo.Line')
Curve					= luanet.import_type('weldeMex.drasaVo.Curve')
Bezier					= luanet.import_type('weldeMex.drasaVo.Bezier')
Polygon					= luanet.import_type('weldeMex.drasaVo.Polygon')
Circle					= luanet.import_type('weldeMex.drasaVo.Circle')
RegularPolygon			= luanet.import_type('weldeMex.drasaVo.RegularPolygon')
ksRectangle				= luanet.import_type('weldeMex.drasaVo.ksRectangle')
Ellipse					= luanet.import_type('weldeMex.drasaVo.Ellipse')
Arc						= luanet.import_type('weldeMex.drasaVo.Arc')
Pie						= luanet.import_type('weldeMex.drasaVo.Pie')
Image					= luanet.import_type('weldeMex.drasaVo.ImageEntity')
String					= luanet.import_type('weldeMex.drasaVo.StringEntity')
String2					= luanet.import_type('weldeMex.drasaVo.String2')
MultiText				= luanet.import_type('weldeMex.drasaVo.MultiText')
Block					= luanet.import_type('weldeMex.drasaVo.Block')
ParameterizedBlock		= luanet.import_type('weldeMex.drasaVo.ParameterizedBlock')

Foreground				= luanet.import_type('weldeMex.drasaVo.Foreground')
PenForeground			= luanet.import_type('weldeMex.drasaVo.PenForeground')

Background				= luanet.import_type('weldeMex.drasaVo.Background')
SolidBackground			= luanet.import_type('weldeMex.drasaVo.SolidBackground')
HatchBackground			= luanet.import_type('weldeMex.drasaVo.HatchBackground')
TextureBackground		= luanet.import_type('weldeMex.drasaVo.TextureBackground')
GradientBackground		= luanet.import_type('weldeMex.drasaVo.GradientBackground')
PathGradientBackground	= luanet.import_type('weldeMex.drasaVo.PathGradientBackground')
WindowBackground		= luanet.import_type('weldeMex.drasaVo.WindowBackground')

Property				= luanet.import_type('weldeMex.drasaVo.Property')

draft = GetDraft()
";
		}

		// Создание переменных среды выполнения для объектов с ID
		//
		// Для каждого ID создаётся переменная с этим именем, которая ссылается
		// на элемент draft.Layers[слой][индекс], а если элементов с таким ID
		// несколько, то на таблицу из этих элементов
		private string CreateVarsForIDs(Draft draft)
		{
			string str = "";
			ID_List list = new ID_List(draft);

			foreach (string id in list.GetIDs())
			{
				List<Entity> items = list.GetID(id);

                if (items.Count == 1)
                {
                    Entity e = items[0];
                    // The ID is used as a quoted key of the global table, so any ID text
                    // becomes a Lua global name.
                    str += string.Format("{0} = draft.Layers[{1}][{2}]\n",
                        LuaGlobal(id), draft.Layers.IndexOf(e.Layer), e.Index);
                }
                else
                {
                    // если элементов с одинаковыми ID >= 2
                    StringBuilder s = new StringBuilder(string.Format("{0} = ", LuaGlobal(id)));
                    s.Append("{");

                    foreach (Entity e in items)
                    {
                        s.Append(string.Format("draft.Layers[{0}][{1}],",
                            draft.Layers.IndexOf(e.Layer), e.Index));
                    }

                    // Removes the trailing comma after the last element.
                    s.Remove(s.Length - 1, 1);
                    s.Append("}\n");

                    str += s.ToString();
                }
			}

			return str;
		}

		// Возвращает ссылку на глобальную переменную Lua с именем id
		private static string LuaGlobal(string id)
		{
			StringBuilder sb = new StringBuilder("_G[\"");
			foreach (char c in id)
			{
				if (c == '\\' || c == '"') sb.Append('\\').Append(c);
				else if (c < ' ') sb.Append('\\').Append(((int)c).ToString("000"));
				else sb.Append(c);
			}
			return sb.Append("\"]").ToString();
		}
	}
}
