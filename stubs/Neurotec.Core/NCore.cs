// Stand-in for the Neurotec core library (NCore), not the vendor's code.
using System;
using System.Runtime.InteropServices;

namespace Neurotec
{
	public static class NCore
	{
		public static byte[] PtrToArray(IntPtr ptr, int length)
		{
			byte[] result = new byte[length];
			Marshal.Copy(ptr, result, 0, length);
			return result;
		}

		// Frees memory the native libraries allocated (C heap).
		public static unsafe void Free(IntPtr ptr)
		{
			NativeMemory.Free((void*)ptr);
		}

		public static Array PtrToStructureArray(IntPtr ptr, uint count, Type type)
		{
			Array result = Array.CreateInstance(type, count);
			int size = Marshal.SizeOf(type);
			for (int i = 0; i < count; i++) result.SetValue(Marshal.PtrToStructure(ptr + i * size, type), i);
			return result;
		}
	}
}
