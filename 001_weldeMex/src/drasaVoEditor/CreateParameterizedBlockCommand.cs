/*
 * A block-creation variant that first shows a parameterized block dialog. If a parameterized
 * definition with the typed name exists, its code, properties, insert mode and default size
 * prefill the form. On OK the normal block commit runs while the form is still alive, so
 * CreateBlockSpecification can build from it. On any other result the command rolls back. The form
 * is disposed in every case.
 */
using weldeMex.drasaVo;
using System;
#nullable disable
namespace weldeMex.drasaVoEditor;

public class CreateParameterizedBlockCommand : CreateBlockCommand
{
	private ParameterizedBlockForm _form;

	public CreateParameterizedBlockCommand(Entity[] entities, DraftEdit draftEdit)
		: base(draftEdit, 33)
	{
		Entities = entities;
	}

	public CreateParameterizedBlockCommand(DraftEdit draftEdit)
		: base(draftEdit, 33)
	{
	}

	public override void Commit()
	{
		_form = new ParameterizedBlockForm(Editor);
		try
		{
			_name = ((PropertyString)Inputs[1].Property).Value;
			// The lookup uses the typed name, and only a ParameterizedBlockSpecification fills the
			// form; a plain block of that name leaves it empty.
			if (DraftEdit.Draft.Blocks.Find(_name) is ParameterizedBlockSpecification parameterizedBlockSpecification)
			{
				_form.SetProperties(parameterizedBlockSpecification.Code, parameterizedBlockSpecification.Properties, parameterizedBlockSpecification.InsertAs, parameterizedBlockSpecification.DefaultSize);
			}
			if (_form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				Layers = null;
				base.Commit();
			}
			else
			{
				Rollback();
			}
		}
		finally
		{
			if (_form != null)
			{
				((IDisposable)_form).Dispose();
			}
		}
		_form = null;
	}

	protected override BlockSpecification CreateBlockSpecification()
	{
		// The form supplies the definition in place of a plain BlockSpecification. Each entity is
		// added and then shifted by minus the insertion point, the same as in the base.
		BlockSpecification blockSpecification = _form.CreateSpecification();
		blockSpecification.ID = _name;
		Entity[] entities = Entities;
		foreach (Entity entity in entities)
		{
			blockSpecification.Add(entity);
			entity.Move(0f - _point.X, 0f - _point.Y);
		}
		return blockSpecification;
	}

	protected override Block CreateBlock()
	{
		return base.CreateBlock();
	}
}
