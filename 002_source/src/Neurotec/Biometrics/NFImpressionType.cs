/*
 * Names how a fingerprint impression was captured; implicit values run from 0, so Swipe is 8 and
 * the explicit 9 follows it.
 */
using System;
namespace Neurotec.Biometrics
{
	[Serializable]
	public enum NFImpressionType
	{
		LiveScanPlain,
		LiveScanRolled,
		NonliveScanPlain,
		NonliveScanRolled,
		LatentImpression,
		LatentTracing,
		LatentPhoto,
		LatentLift,
		Swipe,
		LiveScanContactless = 9,
	}
}
