// Stand-in for the Neurotec core library (NParameters and its delegates), not the vendor's code.
using System;
using System.Runtime.InteropServices;

namespace Neurotec
{
	public delegate int NGetParameter(IntPtr handle, uint parameterId, IntPtr pValue);
	public delegate int NSetParameter(IntPtr handle, uint parameterId, IntPtr pValue);

	public static class NParameters
	{
		// Getting parameterId | TypeIdCode answers the parameter's type id (an int: 10 byte, 30 uint, 31 int, 80 bool).
		public const uint TypeIdCode = 1u << 16;

		private static Type ParameterType(IntPtr handle, ushort parameterId, NGetParameter getParameter)
		{
			switch ((int)Get(handle, TypeIdCode | parameterId, getParameter))
			{
				case 10: return typeof(byte);
				case 30: return typeof(uint);
				case 31: return typeof(int);
				case 80: return typeof(bool);
				default: throw new NotSupportedException("Parameter " + parameterId + " has an unsupported type");
			}
		}

		private static long Get(IntPtr handle, uint parameterId, NGetParameter getParameter)
		{
			IntPtr p = Marshal.AllocHGlobal(8);
			try
			{
				Marshal.WriteInt64(p, 0);
				NResult.Check(getParameter(handle, parameterId, p));
				return Marshal.ReadInt64(p);
			}
			finally
			{
				Marshal.FreeHGlobal(p);
			}
		}

		public static object GetValue(IntPtr handle, ushort parameterId, NGetParameter getParameter)
		{
			Type type = ParameterType(handle, parameterId, getParameter);
			long value = Get(handle, parameterId, getParameter);
			return type == typeof(int) ? (int)value : Convert.ChangeType(value, type);
		}

		public static void SetValue(IntPtr handle, ushort parameterId, object value, NGetParameter getParameter, NSetParameter setParameter)
		{
			long v = Convert.ToInt64(Convert.ChangeType(value, ParameterType(handle, parameterId, getParameter)));
			IntPtr p = Marshal.AllocHGlobal(8);
			try
			{
				Marshal.WriteInt64(p, v);
				NResult.Check(setParameter(handle, parameterId, p));
			}
			finally
			{
				Marshal.FreeHGlobal(p);
			}
		}
	}
}
