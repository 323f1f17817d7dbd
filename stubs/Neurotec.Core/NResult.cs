// Stand-in for the Neurotec core library (NResult), not the vendor's code.
using System.Runtime.InteropServices;

namespace Neurotec
{
	public static class NResult
	{
		// Neurotec calls return a negative code on error, zero or more on success.
		public static void Check(int result)
		{
			if (result < 0) throw new ExternalException("Neurotec error " + result, result);
		}
	}
}
