/*
 * Extends the Lua script host so scripts can reach the editor: the base constructor's InitLua
 * calls the overridden registration and import methods, then this constructor sets the editor and
 * draftEdit globals.
 */
using System;
using NLua;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
	public class EditorLua : weldeMex.drasaVo.Lua
	{
		private Editor _editor;

		public EditorLua(Editor editor)
			: base(editor.DraftEdit.Draft)
		{
			_editor = editor;
			// Runs only after _editor is assigned, because the base constructor has already
			// executed InitLua.
			_lua.DoString("editor = GetEditor() draftEdit = editor.DraftEdit");
		}

		// Возвращает редактор
		public Editor GetEditor()
		{
			return _editor;
		}

		// Регистрация функций, которые можно будет вызывать из Lua
		protected override void RegisterFunctions()
		{
			base.RegisterFunctions();

			Type t = this.GetType();

			_lua.RegisterFunction("GetEditor", this, t.GetMethod("GetEditor"));
		}

		// Импортирует в Lua классы, которые будут использоваться
		protected override string ImportTypes()
		{
            string str = base.ImportTypes();

            // The leading -- makes load_assembly a Lua comment, so only the two import_type lines
            // run.
            str += @"
--luanet.load_assembly('weldeMex.drasaVoEditor')
Editor = luanet.import_type('weldeMex.drasaVoEditor.Editor')
DraftEdit = luanet.import_type('weldeMex.drasaVoEditor.DraftEdit')
";
			return str;
		}
	}
}
