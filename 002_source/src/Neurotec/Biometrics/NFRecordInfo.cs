/*
 * Keeps a reference to an InfoData block of version and size fields, laid out sequentially for
 * marshalling.
 */
using System.Runtime.InteropServices;
namespace Neurotec.Biometrics
{
	public sealed class NFRecordInfo
	{
		[StructLayout(LayoutKind.Sequential)]
		public class InfoData
		{
			public byte MajorVersion;
			public byte MinorVersion;
			public uint Size;
			public byte HeaderSize;
		}
		private InfoData data;
		internal NFRecordInfo(InfoData data, bool ownsData)
		{
			this.data = data;
		}
	}
}
