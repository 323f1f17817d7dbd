// Stand-in for the Neurotec core library (NLibraryInfo), not the vendor's code.
using System;
using System.Runtime.InteropServices;

namespace Neurotec
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public sealed class NLibraryInfo
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string Title;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string Product;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string Company;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string Copyright;
		public int VersionMajor, VersionMinor, VersionBuild, VersionRevision;

		public static NLibraryInfo Retrieve(Func<NLibraryInfo, int> getInfo)
		{
			NLibraryInfo info = new NLibraryInfo();
			NResult.Check(getInfo(info));
			return info;
		}
	}
}
