/*
 * Serializable record of an X, Y position and three directions.
 */
using System;
namespace Neurotec.Biometrics
{
	[Serializable]
	public struct NFDelta
	{
		public ushort X;
		public ushort Y;
		public int Direction1;
		public int Direction2;
		public int Direction3;
	}
}
