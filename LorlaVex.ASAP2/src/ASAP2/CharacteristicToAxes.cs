using LorlaVex.ASAP2.DataModel;

namespace LorlaVex.ASAP2
{
	/// <summary>
	/// Associates a characteristic with the names of its X and Y axes.
	/// </summary>
	internal class CharacteristicToAxes
	{
		public Characteristic Characteristic;
		public string XAxisName;
		public string YAxisName;

		/// <param name="characteristic">characteristic name</param>
		/// <param name="xAxisName">X axis name</param>
		/// <param name="yAxisName">Y axis name</param>
		public CharacteristicToAxes(Characteristic characteristic, string xAxisName, string yAxisName)
		{
			Characteristic = characteristic;
			XAxisName = xAxisName;
			YAxisName = yAxisName;
		}
	}
}
