// Stand-in for the Neurotec core library (NIndexPair), not the vendor's code.
namespace Neurotec
{
	public struct NIndexPair
	{
		public int Index1;
		public int Index2;
	}
}
