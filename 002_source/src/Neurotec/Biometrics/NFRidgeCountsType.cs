using System;
namespace Neurotec.Biometrics
{
	/// <summary>
	/// Ridge count layouts, not flags: values 0, 1, 2, 5, 6, then 132.
	/// </summary>
	[Serializable]
	public enum NFRidgeCountsType
	{
		None,
		FourNeighbors,
		EightNeighbors,
		FourNeighborsWithIndexes = 5,
		EightNeighborsWithIndexes,
		Unspecified = 132
	}
}
