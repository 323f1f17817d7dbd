/*
 * Serializable enum whose only declared member is Unknown, equal to zero.
 */
using System;
namespace Neurotec.Biometrics
{
	[Serializable]
	public enum NFPosition
	{
		Unknown = 0
	}
}
