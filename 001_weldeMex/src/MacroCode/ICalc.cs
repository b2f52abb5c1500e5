/*
 * Declares a single-method contract mapping one object parameter to an object result.
 */
namespace weldeMex.MacroCode
{
	public interface ICalc
	{
		#region Methods

		object calc(object param);

		#endregion
	}
}
