using System;
namespace Neurotec.Biometrics
{
	[Flags]
	[Serializable]
	public enum NFMinutiaOrder
	{
		Ascending = 1,
		Descending = 2,
		CartesianXY = 4,
		CartesianYX = 8,
		/// <summary>
		/// Angle's 12 has the same bits as CartesianXY and CartesianYX combined, so flag tests
		/// match both.
		/// </summary>
		Angle = 12,
		Polar = 16
	}
}
