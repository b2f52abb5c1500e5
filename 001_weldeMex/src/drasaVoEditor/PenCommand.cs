using System;
using System.Drawing.Drawing2D;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
	/// <summary>
	/// Абстрактный класс для команд, устанавливающих свойство "Перо"
	/// </summary>
	public abstract class PenCommand : EditCommand
	{
		/// <summary>
		/// Массив для хранения текущих перьев объектов
		/// </summary>
		private Foreground[] _foregrounds;

		/// <summary>
		/// A pen change keeps positions the same, so the selection marks need no refresh.
		/// </summary>
		public override bool NeedRefreshMarks
		{
			get { return false;  }
		}

		/// <summary>
		/// Создает команду
		/// </summary>
		/// <param name="draftEdit">Редактор чертежей, в котором будет выполняться команда</param>
		protected PenCommand(DraftEdit draftEdit, Int32 id) : base(draftEdit, id) { }
		
		protected override void OnCommit()
		{
			// Old pens are saved before Do changes them, so undo can restore each shape's own pen.
			StoreForegrounds();
			Do();

			base.OnCommit();
		}

		protected override void OnUndo()
		{
			// Slots for StringEntity are left empty when saving, so they are skipped again here.
			for (Int32 i = 0; i < this.Entities.Length; i++)
				if (!(this.Entities[i] is StringEntity))
					this.Entities[i].Foreground = this._foregrounds[i];

			base.OnUndo();
		}

		protected override void OnRedo()
		{
			Do();

			base.OnRedo();
		}

		/// <summary>
		/// Выполняет команду
		/// </summary>
		protected virtual void Do()
		{
		}

		/// <summary>
		/// Сохраняет перья редактируемых объектов - они нужны, чтобы вернуть старые, если пользователь передумал
		/// </summary>
		protected void StoreForegrounds()
		{
			// The array is indexed like Entities, so the order of Entities must not change between
			// commit and undo.
			this._foregrounds = new Foreground[this.Entities.Length];
			for (Int32 i = 0; i < this.Entities.Length; i++)
				if (!(this.Entities[i] is StringEntity))
					this._foregrounds[i] = this.Entities[i].Foreground;
		}
	}
}
