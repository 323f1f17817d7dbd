/*
 * Serializable minutia record: position, type and four byte-sized attributes.
 */
using System;
namespace Neurotec.Biometrics
{
	[Serializable]
	public struct NFMinutia
	{
		public ushort X;
		public ushort Y;
		public NFMinutiaType Type;
		public byte Direction;
		public byte Curvature;
		public byte Quality;
		public byte G;
	}
}
