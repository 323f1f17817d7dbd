/*
 * Kinds of minutia, valued 0 to 2; Unknown is 0, the enum default.
 */
using System;
namespace Neurotec.Biometrics
{
	[Serializable]
	public enum NFMinutiaType
	{
		Unknown,
		End,
		Bifurcation
	}
}
