/*
 * Serializable record holding only an X, Y position as ushorts.
 */
using System;
namespace Neurotec.Biometrics
{
	[Serializable]
	public struct NFDoubleCore
	{
		public ushort X;
		public ushort Y;
	}
}
