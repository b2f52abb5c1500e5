using weldeMex.MacroCode;

namespace weldeMex.Device
{
	/// <summary>
	/// Рассчитываемый параметр: прибор, ID, код расчета (ICalcItem) и апертура
	/// </summary>
	public class CalcItem
	{
		public byte device;
		public ushort id;
		public NETAssemblyCode Code;
		public float Aperture;
		public bool AperturePersent;
	}
}
