/*
 * Serializable pairing of an int index with a byte ridge count.
 */
using System;
namespace Neurotec.Biometrics
{
	[Serializable]
	public struct NFMinutiaNeighbor
	{
		public int Index;
		public byte RidgeCount;
	}
}
