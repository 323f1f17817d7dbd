/*
 * Bit flags marking optional fields a minutia carries; HasQuality takes 1 after None's 0.
 */
using System;
namespace Neurotec.Biometrics
{
	[Flags]
	[Serializable]
	public enum NFMinutiaFormat
	{
		None = 0,
		HasQuality,
		HasCurvature = 2,
		HasG = 4
	}
}
