/*
 * Serializable record of an X, Y position and one direction.
 */
using System;
namespace Neurotec.Biometrics
{
	[Serializable]
	public struct NFCore
	{
		public ushort X;
		public ushort Y;
		public int Direction;
	}
}
