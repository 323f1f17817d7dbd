/*
 * Fingerprint pattern classes: Unknown through Scar count 0 to 12, and Amputation jumps to 15,
 * leaving 13 and 14 without a name.
 */
using System;
namespace Neurotec.Biometrics
{
	[Serializable]
	public enum NFPatternClass
	{
		Unknown,
		PlainArch,
		TentedArch,
		RadialLoop,
		UlnarLoop,
		PlainWhorl,
		CentralPocketLoop,
		DoubleLoop,
		AccidentalWhorl,
		Whorl,
		RightSlantLoop,
		LeftSlantLoop,
		Scar,
		Amputation = 15
	}
}
