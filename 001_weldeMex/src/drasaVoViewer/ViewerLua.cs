/*
 * Lua scripting host for a view: scripts run against the view's draft and can call the view's
 * GetViewer method as a global function.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoViewer
	{
	public class ViewerLua : Lua
		{
		#region Свойства

		private ksView _view;

		#endregion

		#region Конструктор

		public ViewerLua(ksView view) : base (view.Draft)
			{
			_view = view;
			Type type = _view.GetType ();
			_lua.RegisterFunction ("GetViewer", _view, type.GetMethod ("GetViewer"));
			}
		#endregion
		}
	}
