/*
 * Wraps a native record, reached through a handle into NFRecord.dll, that holds minutiae with
 * their neighbors, cores, deltas and double cores, plus header values such as size, resolution,
 * position and quality. A record is either created empty from dimensions or parsed from a
 * serialized buffer. It is written back with Save or SaveV1, after sizing with GetSize or
 * GetSizeV1. Static helpers read single header values straight from a buffer without building a
 * record. Every native call returns a code that NResult.Check turns into an exception, and is
 * followed by GC.KeepAlive on the wrapper that owns the handle. The five nested collections keep
 * no data of their own: each reads and writes through the owner's handle and keeps a version
 * counter that its enumerator compares to stop iteration after a change.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Neurotec.Biometrics
{
	/// <summary>
	/// Managed wrapper around one native record handle; ownership of the handle goes through the
	/// NObject base, with FreeHandle supplying the native release call.
	/// </summary>
	public class NFRecord : NObject, ICloneable
	{
		/// <summary>
		/// Library name shared by every DllImport in this class and its nested collections, so all
		/// entry points bind to the same native module.
		/// </summary>
		public const string DllName = "NFRecord.dll";

		public const ushort Resolution = 500;
		public const ushort MaxDimension = 2047;
		public const int BlockSize = 16;
		public const ushort MaxBlockedOrientsDimension = 128;
		public const int MaxMinutiaCount = 255;
		public const int MaxCoreCount = 15;
		public const int MaxDeltaCount = 15;
		public const int MaxDoubleCoreCount = 15;

		/// <summary>
		/// Bit flags passed to the native create, size and save calls; each is a single bit above
		/// the low 16 bits, so they can be combined with bitwise OR.
		/// </summary>
		public const uint FlagSkipRidgeCounts = 0x00010000u;
		public const uint FlagSkipSingularPoints = 0x00020000u;
		public const uint FlagSkipBlockedOrients = 0x00040000u;
		/// <summary>
		/// Same bit value as FlagSkipBlockedOrients, so the native call receives an identical flag
		/// word whichever of the two names is used.
		/// </summary>
		public const uint FlagSaveBlockedOrients = 0x00040000u;
		public const uint FlagSkipQualities = 0x00100000u;
		public const uint FlagSkipCurvatures = 0x00200000u;
		public const uint FlagSkipGs = 0x00400000u;

		/// <summary>
		/// The collection wrappers are created once in the protected constructor and live as long
		/// as the record; every access goes through this record's handle.
		/// </summary>
		private MinutiaCollection minutiae;
		public MinutiaCollection Minutiae { get { return minutiae; } }

		private MinutiaNeighborsCollection minutiaeNeighbors;
		public MinutiaNeighborsCollection MinutiaeNeighbors { get { return minutiaeNeighbors; } }

		private CoreCollection cores;
		public CoreCollection Cores { get { return cores; } }

		private DeltaCollection deltas;
		public DeltaCollection Deltas { get { return deltas; } }

		private DoubleCoreCollection doubleCores;
		public DoubleCoreCollection DoubleCores { get { return doubleCores; } }

		/// <summary>
		/// Fills a library info object; GetInfo hands this entry point to NLibraryInfo.Retrieve
		/// rather than calling it directly.
		/// </summary>
		[DllImport(DllName, CharSet = CharSet.Unicode)]
		private static extern int NFRecordGetInfo(NLibraryInfo value);

		/// <summary>
		/// Takes element counts only, no record handle, so a size bound can be asked for before any
		/// record exists.
		/// </summary>
		[DllImport(DllName)]
		private static extern int NFRecordGetMaxSize(NFMinutiaFormat minutiaFormat, int minutiaCount, NFRidgeCountsType ridgeCountsType, int coreCount, int deltaCount, int doubleCoreCount, int boWidth, int boHeight, out UIntPtr size);

		[DllImport(DllName)]
		private static extern int NFRecordGetMaxSizeV1(NFMinutiaFormat minutiaFormat, int minutiaCount, int coreCount, int deltaCount, int doubleCoreCount, int boWidth, int boHeight, out UIntPtr size);

		[DllImport(DllName)]
		private static extern int NFRecordCheck(IntPtr buffer, UIntPtr bufferSize);

		/// <summary>
		/// The Mem entry points take a raw buffer and its length and read one header field without
		/// creating a record handle.
		/// </summary>
		[DllImport(DllName)]
		private static extern int NFRecordGetWidthMem(IntPtr buffer, UIntPtr bufferSize, out ushort value);

		[DllImport(DllName)]
		private static extern int NFRecordGetHeightMem(IntPtr buffer, UIntPtr bufferSize, out ushort value);

		[DllImport(DllName)]
		private static extern int NFRecordGetHorzResolutionMem(IntPtr buffer, UIntPtr bufferSize, out ushort value);

		[DllImport(DllName)]
		private static extern int NFRecordGetVertResolutionMem(IntPtr buffer, UIntPtr bufferSize, out ushort value);

		[DllImport(DllName)]
		private static extern int NFRecordGetPositionMem(IntPtr buffer, UIntPtr bufferSize, out NFPosition value);

		[DllImport(DllName)]
		private static extern int NFRecordGetImpressionTypeMem(IntPtr buffer, UIntPtr bufferSize, out NFImpressionType value);

		[DllImport(DllName)]
		private static extern int NFRecordGetPatternClassMem(IntPtr buffer, UIntPtr bufferSize, out NFPatternClass value);

		[DllImport(DllName)]
		private static extern int NFRecordGetQualityMem(IntPtr buffer, UIntPtr bufferSize, out byte value);

		[DllImport(DllName)]
		private static extern int NFRecordGetGMem(IntPtr buffer, UIntPtr bufferSize, out byte value);

		[DllImport(DllName)]
		private static extern int NFRecordGetCbeffProductTypeMem(IntPtr buffer, UIntPtr bufferSize, out ushort value);

		/// <summary>
		/// Writes the new handle to hRecord; the managed wrapper takes ownership of it in the
		/// constructors below.
		/// </summary>
		[DllImport(DllName)]
		private static extern int NFRecordCreate(ushort width, ushort height, ushort horzResolution, ushort vertResolution, uint flags, out IntPtr hRecord);

		/// <summary>
		/// info is marshalled as a pointer to an InfoData object that the native side fills; the
		/// overloads that don't need it pass null.
		/// </summary>
		[DllImport(DllName)]
		private static extern int NFRecordCreateFromMemory(IntPtr buffer, UIntPtr bufferSize, uint flags, [Out, MarshalAs(UnmanagedType.LPStruct)] NFRecordInfo.InfoData info, out IntPtr hRecord);

		/// <summary>
		/// Release call used by FreeHandle; it returns no status code, so nothing is checked after
		/// it.
		/// </summary>
		[DllImport(DllName)]
		private static extern void NFRecordFree(IntPtr hRecord);

		[DllImport(DllName)]
		private static extern int NFRecordClone(IntPtr hRecord, out IntPtr hClonedRecord);

		[DllImport(DllName)]
		private static extern int NFRecordGetSize(IntPtr hRecord, uint flags, out UIntPtr size);

		[DllImport(DllName)]
		private static extern int NFRecordGetSizeV1(IntPtr hRecord, uint flags, out UIntPtr size);

		[DllImport(DllName)]
		private static extern int NFRecordSaveToMemory(IntPtr hRecord, IntPtr buffer, UIntPtr bufferSize, uint flags, out UIntPtr size);

		[DllImport(DllName)]
		private static extern int NFRecordSaveToMemoryV1(IntPtr hRecord, IntPtr buffer, UIntPtr bufferSize, uint flags, out UIntPtr size);

		[DllImport(DllName)]
		private static extern int NFRecordSortMinutiae(IntPtr hRecord, NFMinutiaOrder order);

		[DllImport(DllName)]
		private static extern int NFRecordTruncateMinutiaeByQuality(IntPtr hRecord, byte threshold, int maxCount);

		[DllImport(DllName)]
		private static extern int NFRecordTruncateMinutiae(IntPtr hRecord, int maxCount);

		[DllImport(DllName)]
		private static extern int NFRecordGetWidth(IntPtr hRecord, out ushort value);

		[DllImport(DllName)]
		private static extern int NFRecordGetHeight(IntPtr hRecord, out ushort value);

		[DllImport(DllName)]
		private static extern int NFRecordGetHorzResolution(IntPtr hRecord, out ushort value);

		[DllImport(DllName)]
		private static extern int NFRecordGetVertResolution(IntPtr hRecord, out ushort value);

		[DllImport(DllName)]
		private static extern int NFRecordGetPosition(IntPtr hRecord, out NFPosition value);

		[DllImport(DllName)]
		private static extern int NFRecordSetPosition(IntPtr hRecord, NFPosition value);

		[DllImport(DllName)]
		private static extern int NFRecordGetImpressionType(IntPtr hRecord, out NFImpressionType value);

		[DllImport(DllName)]
		private static extern int NFRecordSetImpressionType(IntPtr hRecord, NFImpressionType value);

		[DllImport(DllName)]
		private static extern int NFRecordGetPatternClass(IntPtr hRecord, out NFPatternClass value);

		[DllImport(DllName)]
		private static extern int NFRecordSetPatternClass(IntPtr hRecord, NFPatternClass value);

		[DllImport(DllName)]
		private static extern int NFRecordGetQuality(IntPtr hRecord, out byte value);

		[DllImport(DllName)]
		private static extern int NFRecordSetQuality(IntPtr hRecord, byte value);

		[DllImport(DllName)]
		private static extern int NFRecordGetG(IntPtr hRecord, out byte value);

		[DllImport(DllName)]
		private static extern int NFRecordSetG(IntPtr hRecord, byte value);

		[DllImport(DllName)]
		private static extern int NFRecordGetCbeffProductType(IntPtr hRecord, out ushort value);

		[DllImport(DllName)]
		private static extern int NFRecordSetCbeffProductType(IntPtr hRecord, ushort value);

		[DllImport(DllName)]
		private static extern int NFRecordGetRidgeCountsType(IntPtr hRecord, out NFRidgeCountsType value);

		[DllImport(DllName)]
		private static extern int NFRecordSetRidgeCountsType(IntPtr hRecord, NFRidgeCountsType value);

		[DllImport(DllName)]
		private static extern int NFRecordGetMinutiaFormat(IntPtr hRecord, out NFMinutiaFormat value);

		[DllImport(DllName)]
		private static extern int NFRecordSetMinutiaFormat(IntPtr hRecord, NFMinutiaFormat value);

		/// <summary>
		/// Runs while the constructor's arguments are evaluated, so a failing native create throws
		/// before any wrapper is given a handle.
		/// </summary>
		private static IntPtr Create(ushort width, ushort height, ushort horzResolution, ushort vertResolution, uint flags)
		{
			IntPtr h;
			NResult.Check(NFRecordCreate(width, height, horzResolution, vertResolution, flags, out h));
			return h;
		}

		private static IntPtr Create(IntPtr buffer, int bufferSize, uint flags, out NFRecordInfo info)
		{
			// The size is cast to uint below, so a negative value would become a huge length (-1
			// becomes 4294967295); rejecting it here keeps the native call from being told the
			// buffer is that large.
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", "bufferSize is less than zero");
			}

			// A fresh InfoData is handed to the native call to fill. It is wrapped in NFRecordInfo
			// only after NResult.Check succeeds, so on failure the exception propagates before
			// info is built.
			NFRecordInfo.InfoData data = new NFRecordInfo.InfoData();
			IntPtr h;
			NResult.Check(NFRecordCreateFromMemory(buffer, new UIntPtr((uint)bufferSize), flags, data, out h));
			info = new NFRecordInfo(data, true);
			return h;
		}

		private static IntPtr Create(byte[] buffer, uint flags, out NFRecordInfo info)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			// Pinned so the garbage collector cannot move the array while native code reads from
			// its address; the finally releases the pin even when the parse throws.
			GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return Create(gcHandle.AddrOfPinnedObject(), buffer.Length, flags, out info);
			}
			finally
			{
				gcHandle.Free();
			}
		}

		/// <summary>
		/// Same as the overload above, but passes null for the info output.
		/// </summary>
		private static IntPtr Create(IntPtr buffer, int bufferSize, uint flags)
		{
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", "bufferSize is less than zero");
			}

			IntPtr h;
			NResult.Check(NFRecordCreateFromMemory(buffer, new UIntPtr((uint)bufferSize), flags, null, out h));
			return h;
		}

		/// <summary>
		/// Byte-array form without info: null is rejected, then the array is pinned for the
		/// duration of the parse only.
		/// </summary>
		private static IntPtr Create(byte[] buffer, uint flags)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return Create(gcHandle.AddrOfPinnedObject(), buffer.Length, flags);
			}
			finally
			{
				gcHandle.Free();
			}
		}

		#region Converters

		/// <summary>
		/// Angles are stored in a byte as units of 1/256 of a full turn: the value times PI/128
		/// gives radians, so 64 gives PI/2 and 128 gives PI.
		/// </summary>
		internal static double AngleToDouble(byte value)
		{
			return value * Math.PI / 128.0;
		}

		/// <summary>
		/// Inverse of AngleToDouble, rounded to the nearest unit with Math.Round's half-to-even
		/// rule. The int-to-byte cast wraps outside 0..255 in an unchecked context: 2*PI gives 256
		/// and becomes 0, and -PI/2 gives -64 and becomes 192.
		/// </summary>
		internal static byte AngleFromDouble(double value)
		{
			return (byte)(int)Math.Round(value * 128 / Math.PI);
		}

		/// <summary>
		/// Variant with a no-angle marker: any value outside 0..255, such as -1, maps to NaN
		/// instead of an angle.
		/// </summary>
		internal static double AngleToDoubleN(int value)
		{
			if (value < 0 || value >= 256)
			{
				return Double.NaN;
			}
			return value * Math.PI / 128.0;
		}

		/// <summary>
		/// NaN maps to -1, the marker that AngleToDoubleN and AngleToString treat as no angle. Any
		/// other finite value is rounded and wrapped to 0..255 like AngleFromDouble, so a non-NaN
		/// input does not return -1.
		/// </summary>
		internal static int AngleFromDoubleN(double value)
		{
			if (Double.IsNaN(value))
			{
				return -1;
			}
			return (byte)(int)Math.Round(value * 128 / Math.PI);
		}

		/// <summary>
		/// Returns the raw number for values outside -1..255, "None" for -1, and otherwise degrees
		/// rounded to one decimal: 64 gives 90°, and 1 gives 1.40625, which rounds to 1.4°. The
		/// double is formatted with the current culture, so the decimal separator can vary.
		/// </summary>
		internal static string AngleToString(int value)
		{
			if (value < -1 || value >= 256)
			{
				return value.ToString();
			}
			if (value == -1)
			{
				return "None";
			}
			return Math.Round(AngleToDouble((byte)value) * 180 / Math.PI * 10) / 10 + "°";
		}

		#endregion

		#region Public static methods

		/// <summary>
		/// NLibraryInfo.Retrieve performs the native call with the entry point passed here.
		/// </summary>
		public static NLibraryInfo GetInfo()
		{
			return NLibraryInfo.Retrieve(NFRecordGetInfo);
		}

		/// <summary>
		/// Shorthand that passes zero for boWidth and boHeight.
		/// </summary>
		public static int GetMaxSize(NFMinutiaFormat minutiaFormat, int minutiaCount, NFRidgeCountsType ridgeCountsType, int coreCount, int deltaCount, int doubleCoreCount)
		{
			return GetMaxSize(minutiaFormat, minutiaCount, ridgeCountsType, coreCount, deltaCount, doubleCoreCount, 0, 0);
		}

		/// <summary>
		/// The native size comes back as UIntPtr and is narrowed through ToUInt32 to int.
		/// </summary>
		public static int GetMaxSize(NFMinutiaFormat minutiaFormat, int minutiaCount, NFRidgeCountsType ridgeCountsType, int coreCount, int deltaCount, int doubleCoreCount, int boWidth, int boHeight)
		{
			UIntPtr size;
			NResult.Check(NFRecordGetMaxSize(minutiaFormat, minutiaCount, ridgeCountsType, coreCount, deltaCount, doubleCoreCount, boWidth, boHeight, out size));
			return (int)size.ToUInt32();
		}

		/// <summary>
		/// V1 counterpart, which takes no ridge-counts-type argument; it also passes zero for
		/// boWidth and boHeight.
		/// </summary>
		public static int GetMaxSizeV1(NFMinutiaFormat minutiaFormat, int minutiaCount, int coreCount, int deltaCount, int doubleCoreCount)
		{
			return GetMaxSizeV1(minutiaFormat, minutiaCount, coreCount, deltaCount, doubleCoreCount, 0, 0);
		}

		public static int GetMaxSizeV1(NFMinutiaFormat minutiaFormat, int minutiaCount, int coreCount, int deltaCount, int doubleCoreCount, int boWidth, int boHeight)
		{
			UIntPtr size;
			NResult.Check(NFRecordGetMaxSizeV1(minutiaFormat, minutiaCount, coreCount, deltaCount, doubleCoreCount, boWidth, boHeight, out size));
			return (int)size.ToUInt32();
		}

		/// <summary>
		/// Validates a serialized record in place. A failed check surfaces as the exception from
		/// NResult.Check; success returns nothing.
		/// </summary>
		public static void Check(IntPtr buffer, int bufferSize)
		{
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", "bufferSize is less than zero");
			}
			NResult.Check(NFRecordCheck(buffer, new UIntPtr((uint)bufferSize)));
		}

		/// <summary>
		/// Pins the array and reuses the pointer overload, so the array length is the buffer size
		/// the native code sees.
		/// </summary>
		public static void Check(byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				Check(gcHandle.AddrOfPinnedObject(), buffer.Length);
			}
			finally
			{
				gcHandle.Free();
			}
		}

		/// <summary>
		/// Reads one header field from a serialized buffer without creating a record. The same
		/// negative-size guard, pointer call and byte-array pinning wrapper repeat for each field
		/// getter down to GetCbeffProductType.
		/// </summary>
		public static ushort GetWidth(IntPtr buffer, int bufferSize)
		{
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", "bufferSize is less than zero");
			}
			ushort value;
			NResult.Check(NFRecordGetWidthMem(buffer, new UIntPtr((uint)bufferSize), out value));
			return value;
		}

		/// <summary>
		/// Null is rejected before pinning; the pin is released in the finally whether or not the
		/// native read succeeds.
		/// </summary>
		public static ushort GetWidth(byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return GetWidth(gcHandle.AddrOfPinnedObject(), buffer.Length);
			}
			finally
			{
				gcHandle.Free();
			}
		}

		public static ushort GetHeight(IntPtr buffer, int bufferSize)
		{
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", "bufferSize is less than zero");
			}
			ushort value;
			NResult.Check(NFRecordGetHeightMem(buffer, new UIntPtr((uint)bufferSize), out value));
			return value;
		}

		public static ushort GetHeight(byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return GetHeight(gcHandle.AddrOfPinnedObject(), buffer.Length);
			}
			finally
			{
				gcHandle.Free();
			}
		}

		public static ushort GetHorzResolution(IntPtr buffer, int bufferSize)
		{
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", "bufferSize is less than zero");
			}
			ushort value;
			NResult.Check(NFRecordGetHorzResolutionMem(buffer, new UIntPtr((uint)bufferSize), out value));
			return value;
		}

		public static ushort GetHorzResolution(byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return GetHorzResolution(gcHandle.AddrOfPinnedObject(), buffer.Length);
			}
			finally
			{
				gcHandle.Free();
			}
		}

		public static ushort GetVertResolution(IntPtr buffer, int bufferSize)
		{
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", "bufferSize is less than zero");
			}
			ushort value;
			NResult.Check(NFRecordGetVertResolutionMem(buffer, new UIntPtr((uint)bufferSize), out value));
			return value;
		}

		public static ushort GetVertResolution(byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return GetVertResolution(gcHandle.AddrOfPinnedObject(), buffer.Length);
			}
			finally
			{
				gcHandle.Free();
			}
		}

		/// <summary>
		/// The native call writes the NFPosition value directly into the out parameter; no
		/// conversion is done here.
		/// </summary>
		public static NFPosition GetPosition(IntPtr buffer, int bufferSize)
		{
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", "bufferSize is less than zero");
			}
			NFPosition value;
			NResult.Check(NFRecordGetPositionMem(buffer, new UIntPtr((uint)bufferSize), out value));
			return value;
		}

		public static NFPosition GetPosition(byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return GetPosition(gcHandle.AddrOfPinnedObject(), buffer.Length);
			}
			finally
			{
				gcHandle.Free();
			}
		}

		public static NFImpressionType GetImpressionType(IntPtr buffer, int bufferSize)
		{
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", "bufferSize is less than zero");
			}
			NFImpressionType value;
			NResult.Check(NFRecordGetImpressionTypeMem(buffer, new UIntPtr((uint)bufferSize), out value));
			return value;
		}

		public static NFImpressionType GetImpressionType(byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return GetImpressionType(gcHandle.AddrOfPinnedObject(), buffer.Length);
			}
			finally
			{
				gcHandle.Free();
			}
		}

		public static NFPatternClass GetPatternClass(IntPtr buffer, int bufferSize)
		{
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", "bufferSize is less than zero");
			}
			NFPatternClass value;
			NResult.Check(NFRecordGetPatternClassMem(buffer, new UIntPtr((uint)bufferSize), out value));
			return value;
		}

		public static NFPatternClass GetPatternClass(byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return GetPatternClass(gcHandle.AddrOfPinnedObject(), buffer.Length);
			}
			finally
			{
				gcHandle.Free();
			}
		}

		/// <summary>
		/// Single-byte header value read with the same guard and pinning scheme as the getters
		/// above.
		/// </summary>
		public static byte GetQuality(IntPtr buffer, int bufferSize)
		{
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", "bufferSize is less than zero");
			}
			byte value;
			NResult.Check(NFRecordGetQualityMem(buffer, new UIntPtr((uint)bufferSize), out value));
			return value;
		}

		public static byte GetQuality(byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return GetQuality(gcHandle.AddrOfPinnedObject(), buffer.Length);
			}
			finally
			{
				gcHandle.Free();
			}
		}

		public static byte GetG(IntPtr buffer, int bufferSize)
		{
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", "bufferSize is less than zero");
			}
			byte value;
			NResult.Check(NFRecordGetGMem(buffer, new UIntPtr((uint)bufferSize), out value));
			return value;
		}

		public static byte GetG(byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return GetG(gcHandle.AddrOfPinnedObject(), buffer.Length);
			}
			finally
			{
				gcHandle.Free();
			}
		}

		/// <summary>
		/// Last of the buffer getters; the value is returned exactly as the native call reports it.
		/// </summary>
		public static ushort GetCbeffProductType(IntPtr buffer, int bufferSize)
		{
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", "bufferSize is less than zero");
			}
			ushort value;
			NResult.Check(NFRecordGetCbeffProductTypeMem(buffer, new UIntPtr((uint)bufferSize), out value));
			return value;
		}

		public static ushort GetCbeffProductType(byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return GetCbeffProductType(gcHandle.AddrOfPinnedObject(), buffer.Length);
			}
			finally
			{
				gcHandle.Free();
			}
		}

		/// <summary>
		/// Defaults ownsHandle to true, so the new wrapper is told it owns the handle.
		/// </summary>
		public static NFRecord FromHandle(IntPtr handle)
		{
			return FromHandle(handle, true);
		}

		/// <summary>
		/// The handle value is not checked here; it goes straight to the protected constructor.
		/// </summary>
		public static NFRecord FromHandle(IntPtr handle, bool ownsHandle)
		{
			return new NFRecord(handle, ownsHandle);
		}
		#endregion

		/// <summary>
		/// Every public constructor funnels here after its static Create helper has produced a
		/// handle. The collections are built after the base has stored the handle, so their owner
		/// reference is usable at once.
		/// </summary>
		protected NFRecord(IntPtr handle, bool ownsHandle)
			: base(handle, ownsHandle)
		{
			minutiae = new MinutiaCollection(this);
			minutiaeNeighbors = new MinutiaNeighborsCollection(this);
			cores = new CoreCollection(this);
			deltas = new DeltaCollection(this);
			doubleCores = new DoubleCoreCollection(this);
		}

		/// <summary>
		/// flags 0 means no flag bits are set for the native create.
		/// </summary>
		public NFRecord(ushort width, ushort height, ushort horzResolution, ushort vertResolution)
			: this(width, height, horzResolution, vertResolution, 0)
		{
		}

		public NFRecord(ushort width, ushort height, ushort horzResolution, ushort vertResolution, uint flags)
			: this(Create(width, height, horzResolution, vertResolution, flags), true)
		{
		}

		/// <summary>
		/// Parses a serialized record from raw memory; bufferLength must be non-negative or Create
		/// throws.
		/// </summary>
		public NFRecord(IntPtr buffer, int bufferLength)
			: this(Create(buffer, bufferLength, 0), true)
		{
		}

		public NFRecord(IntPtr buffer, int bufferLength, uint flags)
			: this(Create(buffer, bufferLength, flags), true)
		{
		}

		/// <summary>
		/// Overloads with an out NFRecordInfo also return what the native parser filled in about
		/// the buffer.
		/// </summary>
		public NFRecord(IntPtr buffer, int bufferLength, out NFRecordInfo info)
			: this(buffer, bufferLength, 0, out info)
		{
		}

		public NFRecord(IntPtr buffer, int bufferLength, uint flags, out NFRecordInfo info)
			: this(Create(buffer, bufferLength, flags, out info), true)
		{
		}

		/// <summary>
		/// The byte-array overloads pin the array only while the native parse runs; the pin is
		/// released as soon as it returns.
		/// </summary>
		public NFRecord(byte[] buffer)
			: this(Create(buffer, 0), true)
		{
		}

		public NFRecord(byte[] buffer, uint flags)
			: this(Create(buffer, flags), true)
		{
		}

		public NFRecord(byte[] buffer, out NFRecordInfo info)
			: this(buffer, 0, out info)
		{
		}

		public NFRecord(byte[] buffer, uint flags, out NFRecordInfo info)
			: this(Create(buffer, flags, out info), true)
		{
		}

		/// <summary>
		/// Called with the stored handle to release the native record through NFRecordFree.
		/// </summary>
		protected override void FreeHandle(IntPtr handle)
		{
			NFRecordFree(handle);
		}

		/// <summary>
		/// Exact serialized size for the given flags. Save(uint) relies on it to size its array, so
		/// both calls must get the same flags.
		/// </summary>
		public int GetSize(uint flags)
		{
			UIntPtr size;
			NResult.Check(NFRecordGetSize(Handle, flags, out size));
			// Keeps this wrapper reachable until the native call has returned, so the handle read
			// from Handle cannot be released mid-call; the same call follows every native use
			// below.
			GC.KeepAlive(this);
			return (int)size.ToUInt32();
		}

		public int GetSize()
		{
			return GetSize(0u);
		}

		/// <summary>
		/// V1 sizing counterpart; it pairs with SaveV1 the way GetSize pairs with Save.
		/// </summary>
		public int GetSizeV1(uint flags)
		{
			UIntPtr size;
			NResult.Check(NFRecordGetSizeV1(Handle, flags, out size));
			GC.KeepAlive(this);
			return (int)size.ToUInt32();
		}

		public int GetSizeV1()
		{
			return GetSizeV1(0u);
		}

		/// <summary>
		/// Writes into caller memory and returns the byte count the native call reports in size.
		/// </summary>
		public int Save(IntPtr buffer, int bufferSize, uint flags)
		{
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", "bufferSize is less than zero");
			}
			UIntPtr size;
			NResult.Check(NFRecordSaveToMemory(Handle, buffer, new UIntPtr((uint)bufferSize), flags, out size));
			GC.KeepAlive(this);
			return (int)(uint)size;
		}

		/// <summary>
		/// A null array is not rejected: it becomes a zero pointer with length zero, and the result
		/// is whatever size the native call reports for that case.
		/// </summary>
		public int Save(byte[] buffer, uint flags)
		{
			if (buffer == null)
			{
				return Save(IntPtr.Zero, 0, flags);
			}
			GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return Save(gcHandle.AddrOfPinnedObject(), buffer.Length, flags);
			}
			finally
			{
				gcHandle.Free();
			}
		}

		/// <summary>
		/// Sizes with GetSize, allocates exactly that many bytes and saves. If the written count
		/// differs from the computed size, an Exception is thrown instead of returning a partly
		/// filled array. For example, if GetSize reports 300, the array holds 300 bytes and Save
		/// must also report 300.
		/// </summary>
		public byte[] Save(uint flags)
		{
			int size = GetSize(flags);
			byte[] result = new byte[size];
			if (Save(result, flags) != size)
			{
				throw new Exception("Packed and calculated size of NFRecord do not match");
			}
			return result;
		}

		public int Save(IntPtr buffer, int bufferSize)
		{
			return Save(buffer, bufferSize, 0u);
		}

		public int Save(byte[] buffer)
		{
			return Save(buffer, 0u);
		}

		public byte[] Save()
		{
			return Save(0u);
		}

		/// <summary>
		/// Same shape as Save, but uses the V1 native writer; GetSizeV1 gives the matching size.
		/// </summary>
		public int SaveV1(IntPtr buffer, int bufferSize, uint flags)
		{
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", "bufferSize is less than zero");
			}
			UIntPtr size;
			NResult.Check(NFRecordSaveToMemoryV1(Handle, buffer, new UIntPtr((uint)bufferSize), flags, out size));
			GC.KeepAlive(this);
			return (int)(uint)size;
		}

		/// <summary>
		/// Null handling matches Save(byte[], uint): a zero pointer and length zero are passed to
		/// the native writer.
		/// </summary>
		public int SaveV1(byte[] buffer, uint flags)
		{
			if (buffer == null)
			{
				return SaveV1(IntPtr.Zero, 0, flags);
			}
			GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return SaveV1(gcHandle.AddrOfPinnedObject(), buffer.Length, flags);
			}
			finally
			{
				gcHandle.Free();
			}
		}

		/// <summary>
		/// Like Save(uint): the buffer is sized by GetSizeV1 with the same flags, and a mismatch
		/// between the computed and written sizes throws.
		/// </summary>
		public byte[] SaveV1(uint flags)
		{
			int size = GetSizeV1(flags);
			byte[] result = new byte[size];
			if (SaveV1(result, flags) != size)
			{
				throw new Exception("Packed and calculated size of NFRecord do not match");
			}
			return result;
		}

		public int SaveV1(IntPtr buffer, int bufferSize)
		{
			return SaveV1(buffer, bufferSize, 0u);
		}

		public int SaveV1(byte[] buffer)
		{
			return SaveV1(buffer, 0u);
		}

		public byte[] SaveV1()
		{
			return SaveV1(0u);
		}

		/// <summary>
		/// Reorders minutiae inside the native record, so an index obtained before the call may
		/// refer to a different minutia afterwards.
		/// </summary>
		public void SortMinutiae(NFMinutiaOrder order)
		{
			NResult.Check(NFRecordSortMinutiae(Handle, order));
			GC.KeepAlive(this);
		}

		/// <summary>
		/// The native side removes minutiae using threshold and maxCount; this wrapper adds no
		/// range checks on either argument.
		/// </summary>
		public void TruncateMinutiaeByQuality(byte threshold, int maxCount)
		{
			NResult.Check(NFRecordTruncateMinutiaeByQuality(Handle, threshold, maxCount));
			GC.KeepAlive(this);
		}

		public void TruncateMinutiae(int maxCount)
		{
			NResult.Check(NFRecordTruncateMinutiae(Handle, maxCount));
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Header properties go to the native record on every access; nothing is cached on the
		/// managed side.
		/// </summary>
		public ushort Width
		{
			get
			{
				ushort value;
				NResult.Check(NFRecordGetWidth(Handle, out value));
				GC.KeepAlive(this);
				return value;
			}
		}

		public ushort Height
		{
			get
			{
				ushort value;
				NResult.Check(NFRecordGetHeight(Handle, out value));
				GC.KeepAlive(this);
				return value;
			}
		}

		public ushort HorzResolution
		{
			get
			{
				ushort value;
				NResult.Check(NFRecordGetHorzResolution(Handle, out value));
				GC.KeepAlive(this);
				return value;
			}
		}

		public ushort VertResolution
		{
			get
			{
				ushort value;
				NResult.Check(NFRecordGetVertResolution(Handle, out value));
				GC.KeepAlive(this);
				return value;
			}
		}

		/// <summary>
		/// The setter passes the new value straight to the native setter; a rejected value surfaces
		/// through NResult.Check.
		/// </summary>
		public NFPosition Position
		{
			get
			{
				NFPosition value;
				NResult.Check(NFRecordGetPosition(Handle, out value));
				GC.KeepAlive(this);
				return value;
			}
			set
			{
				NResult.Check(NFRecordSetPosition(Handle, value));
				GC.KeepAlive(this);
			}
		}

		public NFImpressionType ImpressionType
		{
			get
			{
				NFImpressionType value;
				NResult.Check(NFRecordGetImpressionType(Handle, out value));
				GC.KeepAlive(this);
				return value;
			}
			set
			{
				NResult.Check(NFRecordSetImpressionType(Handle, value));
				GC.KeepAlive(this);
			}
		}

		public NFPatternClass PatternClass
		{
			get
			{
				NFPatternClass value;
				NResult.Check(NFRecordGetPatternClass(Handle, out value));
				GC.KeepAlive(this);
				return value;
			}
			set
			{
				NResult.Check(NFRecordSetPatternClass(Handle, value));
				GC.KeepAlive(this);
			}
		}

		public byte Quality
		{
			get
			{
				byte value;
				NResult.Check(NFRecordGetQuality(Handle, out value));
				GC.KeepAlive(this);
				return value;
			}
			set
			{
				NResult.Check(NFRecordSetQuality(Handle, value));
				GC.KeepAlive(this);
			}
		}

		public byte G
		{
			get
			{
				byte value;
				NResult.Check(NFRecordGetG(Handle, out value));
				GC.KeepAlive(this);
				return value;
			}
			set
			{
				NResult.Check(NFRecordSetG(Handle, value));
				GC.KeepAlive(this);
			}
		}

		public ushort CbeffProductType
		{
			get
			{
				ushort value;
				NResult.Check(NFRecordGetCbeffProductType(Handle, out value));
				GC.KeepAlive(this);
				return value;
			}
			set
			{
				NResult.Check(NFRecordSetCbeffProductType(Handle, value));
				GC.KeepAlive(this);
			}
		}

		public NFRidgeCountsType RidgeCountsType
		{
			get
			{
				NFRidgeCountsType value;
				NResult.Check(NFRecordGetRidgeCountsType(Handle, out value));
				GC.KeepAlive(this);
				return value;
			}
			set
			{
				NResult.Check(NFRecordSetRidgeCountsType(Handle, value));
				GC.KeepAlive(this);
			}
		}

		public NFMinutiaFormat MinutiaFormat
		{
			get
			{
				NFMinutiaFormat value;
				NResult.Check(NFRecordGetMinutiaFormat(Handle, out value));
				GC.KeepAlive(this);
				return value;
			}
			set
			{
				NResult.Check(NFRecordSetMinutiaFormat(Handle, value));
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// The native clone produces a new handle that the returned wrapper owns. That wrapper gets
		/// its own collections bound to the new handle, so later edits through either record go to
		/// separate native objects.
		/// </summary>
		public object Clone()
		{
			IntPtr h;
			NResult.Check(NFRecordClone(Handle, out h));
			GC.KeepAlive(this);
			return new NFRecord(h, true);
		}

		/// <summary>
		/// IList view over the native minutia array. It holds only the owner record; Count, the
		/// indexer and CopyTo all query native memory on each call.
		/// </summary>
		[Serializable]
		public sealed class MinutiaCollection : IList
		{
			[DllImport(DllName)]
			private static extern int NFRecordGetMinutiaCount(IntPtr hRecord, out int value);

			[DllImport(DllName)]
			private static extern int NFRecordGetMinutia(IntPtr hRecord, int index, out NFMinutia value);

			[DllImport(DllName)]
			private static extern int NFRecordSetMinutia(IntPtr hRecord, int index, [In] ref NFMinutia value);

			[DllImport(DllName)]
			private static extern int NFRecordGetMinutiae(IntPtr hRecord, IntPtr arMinutiae);

			[DllImport(DllName)]
			private static extern int NFRecordGetMinutiaCapacity(IntPtr hRecord, out int value);

			[DllImport(DllName)]
			private static extern int NFRecordSetMinutiaCapacity(IntPtr hRecord, int value);

			[DllImport(DllName)]
			private static extern int NFRecordAddMinutia(IntPtr hRecord, [In] ref NFMinutia value);

			[DllImport(DllName)]
			private static extern int NFRecordInsertMinutia(IntPtr hRecord, int index, [In] ref NFMinutia value);

			[DllImport(DllName)]
			private static extern int NFRecordRemoveMinutia(IntPtr hRecord, int index);

			[DllImport(DllName)]
			private static extern int NFRecordClearMinutiae(IntPtr hRecord);

			private NFRecord owner;
			/// <summary>
			/// Bumped by every mutating call here and by the neighbor setter in
			/// MinutiaNeighborsCollection; enumerators compare it with the value seen at their
			/// creation. It is internal so that the neighbor code can reach it.
			/// </summary>
			internal int version;

			internal MinutiaCollection(NFRecord owner)
			{
				this.owner = owner;
			}

			/// <summary>
			/// The index is checked natively; on failure NResult.Check throws and version is left
			/// unchanged.
			/// </summary>
			public void Insert(int index, NFMinutia value)
			{
				NResult.Check(NFRecordInsertMinutia(owner.Handle, index, ref value));
				GC.KeepAlive(owner);
				version++;
			}

			/// <summary>
			/// Returns Count read after the add, so adding to an empty collection returns 1.
			/// </summary>
			public int Add(NFMinutia value)
			{
				NResult.Check(NFRecordAddMinutia(owner.Handle, ref value));
				GC.KeepAlive(owner);
				version++;
				return Count;
			}

			/// <summary>
			/// Routes to the explicit ICollection.CopyTo, which holds the bounds check and the
			/// pinned native copy.
			/// </summary>
			public void CopyTo(NFMinutia[] array, int index)
			{
				((System.Collections.ICollection)this).CopyTo(array, index);
			}

			/// <summary>
			/// Reserves room in the native array; any limits are those the native setter enforces.
			/// </summary>
			public int Capacity
			{
				get
				{
					int value;
					NResult.Check(NFRecordGetMinutiaCapacity(owner.Handle, out value));
					GC.KeepAlive(owner);
					return value;
				}
				set
				{
					NResult.Check(NFRecordSetMinutiaCapacity(owner.Handle, value));
					GC.KeepAlive(owner);
				}
			}

			/// <summary>
			/// The index range is enforced natively; an out-of-range index surfaces as the
			/// exception from NResult.Check.
			/// </summary>
			public NFMinutia this[int index]
			{
				get
				{
					NFMinutia value;
					NResult.Check(NFRecordGetMinutia(owner.Handle, index, out value));
					GC.KeepAlive(owner);
					return value;
				}
				set
				{
					NResult.Check(NFRecordSetMinutia(owner.Handle, index, ref value));
					GC.KeepAlive(owner);
					version++;
				}
			}

			bool System.Collections.IList.IsReadOnly
			{
				get { return false; }
			}

			/// <summary>
			/// Untyped access casts to NFMinutia, so storing any other type throws
			/// InvalidCastException before any native call.
			/// </summary>
			object System.Collections.IList.this[int index]
			{
				get
				{
					return this[index];
				}
				set
				{
					this[index] = (NFMinutia)value;
				}
			}

			public void RemoveAt(int index)
			{
				NResult.Check(NFRecordRemoveMinutia(owner.Handle, index));
				GC.KeepAlive(owner);
				version++;
			}

			void System.Collections.IList.Insert(int index, Object value)
			{
				Insert(index, (NFMinutia)value);
			}

			/// <summary>
			/// Value-based Remove, Contains and IndexOf all throw NotSupportedException; only
			/// index-based changes reach native code.
			/// </summary>
			void System.Collections.IList.Remove(Object value)
			{
				throw new NotSupportedException();
			}

			bool System.Collections.IList.Contains(Object value)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Empties the native minutia array and bumps version, so any running enumerator throws
			/// on its next step.
			/// </summary>
			public void Clear()
			{
				NResult.Check(NFRecordClearMinutiae(owner.Handle));
				GC.KeepAlive(owner);
				version++;
			}

			int System.Collections.IList.IndexOf(Object value)
			{
				throw new NotSupportedException();
			}

			int System.Collections.IList.Add(Object value)
			{
				return Add((NFMinutia)value);
			}

			bool System.Collections.IList.IsFixedSize
			{
				get { return false; }
			}

			bool System.Collections.ICollection.IsSynchronized
			{
				get { return false; }
			}

			/// <summary>
			/// Each read asks the native record, so it reflects changes made on the same handle by
			/// any path.
			/// </summary>
			public int Count
			{
				get
				{
					int value;
					NResult.Check(NFRecordGetMinutiaCount(owner.Handle, out value));
					GC.KeepAlive(owner);
					return value;
				}
			}

			/// <summary>
			/// The cast to NFMinutia[] throws InvalidCastException for other array types. The
			/// bounds test uses Count read now: with index 2, Count 5 and length 6, 2+5 exceeds 6,
			/// so it throws. Native code then writes all Count elements into the pinned array.
			/// </summary>
			void System.Collections.ICollection.CopyTo(Array array, int index)
			{
				if (array == null)
				{
					throw new ArgumentNullException("array");
				}
				NFMinutia[] ar = (NFMinutia[])array;
				if (index + Count > array.Length)
				{
					throw new ArgumentException("Index plus count is greater than length of the array");
				}
				GCHandle gcHandle = GCHandle.Alloc(ar, GCHandleType.Pinned);
				try
				{
					// The start address is the pinned base plus index times the marshalled size of
					// one NFMinutia, added as long so the address arithmetic is not done in int.
					NResult.Check(NFRecordGetMinutiae(owner.Handle, new IntPtr((long)gcHandle.AddrOfPinnedObject() + index * Marshal.SizeOf(typeof(NFMinutia)))));
					GC.KeepAlive(owner);
				}
				finally
				{
					gcHandle.Free();
				}
			}

			object System.Collections.ICollection.SyncRoot
			{
				get { return this; }
			}

			public System.Collections.IEnumerator GetEnumerator()
			{
				return new MinutiaCollectionEnumerator(this);
			}

			/// <summary>
			/// Snapshots Count and version at creation. index runs from -1 before the first
			/// MoveNext to count after the last, and each step reads one element from native code.
			/// </summary>
			[Serializable]
			private sealed class MinutiaCollectionEnumerator : System.Collections.IEnumerator
			{
				private MinutiaCollection collection;
				private int index = -1;
				private int count;

				private NFMinutia current;
				private int version;

				public MinutiaCollectionEnumerator(MinutiaCollection collection)
				{
					this.collection = collection;
					this.count = collection.Count;
					this.version = collection.version;
				}

				public void Reset()
				{
					if (collection.version != version)
					{
						throw new InvalidOperationException();
					}
					index = -1;
				}

				/// <summary>
				/// Valid only after a MoveNext that returned true; before the first call or after
				/// the end it throws.
				/// </summary>
				public object Current
				{
					get
					{
						if (index == -1 || index == count)
						{
							throw new InvalidOperationException();
						}
						return current;
					}
				}

				/// <summary>
				/// Throws once the collection's version has moved. index stops at count instead of
				/// passing it, so calls after the end keep returning false; with count 2 the calls
				/// return true, true, false, false.
				/// </summary>
				public Boolean MoveNext()
				{
					if (collection.version != version)
					{
						throw new InvalidOperationException();
					}
					if (index != count)
					{
						index++;
					}
					if (index != count)
					{
						current = collection[index];
						return true;
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Read-only IList over neighbor lists with one entry per minutia: Count is the minutia
		/// count, and the single-index indexer returns that minutia's whole neighbor array. Single
		/// neighbors are read or written through the two-index indexer.
		/// </summary>
		[Serializable]
		public sealed class MinutiaNeighborsCollection : IList
		{
			[DllImport(DllName)]
			private static extern int NFRecordGetMinutiaNeighborCount(IntPtr hRecord, int minutiaIndex, out int value);

			[DllImport(DllName)]
			private static extern int NFRecordGetMinutiaNeighbor(IntPtr hRecord, int minutiaIndex, int index, out NFMinutiaNeighbor value);

			[DllImport(DllName)]
			private static extern int NFRecordSetMinutiaNeighbor(IntPtr hRecord, int minutiaIndex, int index, [In] ref NFMinutiaNeighbor value);

			[DllImport(DllName)]
			private static extern int NFRecordGetMinutiaNeighbors(IntPtr hRecord, int minutiaIndex, IntPtr arMinutiaNeighbors);

			private NFRecord owner;

			internal MinutiaNeighborsCollection(NFRecord owner)
			{
				this.owner = owner;
			}

			/// <summary>
			/// Number of neighbors stored for one minutia; the minutia index is range-checked
			/// natively.
			/// </summary>
			public int GetCount(int minutiaIndex)
			{
				int value;
				NResult.Check(NFRecordGetMinutiaNeighborCount(owner.Handle, minutiaIndex, out value));
				GC.KeepAlive(owner);
				return value;
			}

			public NFMinutiaNeighbor this[int minutiaIndex, int index]
			{
				get
				{
					NFMinutiaNeighbor value;
					NResult.Check(NFRecordGetMinutiaNeighbor(owner.Handle, minutiaIndex, index, out value));
					GC.KeepAlive(owner);
					return value;
				}
				set
				{
					NResult.Check(NFRecordSetMinutiaNeighbor(owner.Handle, minutiaIndex, index, ref value));
					GC.KeepAlive(owner);
					// A neighbor change bumps the minutia collection's version, which is the
					// counter watched by both this collection's enumerator and the minutia
					// enumerator.
					++owner.minutiae.version;
				}
			}

			/// <summary>
			/// Allocates an array sized by GetCount and lets the native side fill it while pinned.
			/// The count and the fill are separate native calls, so the length is the count seen
			/// just before the fill. For a count of 0, a zero-length array is allocated and still
			/// passed.
			/// </summary>
			public NFMinutiaNeighbor[] this[int minutiaIndex]
			{
				get
				{
					NFMinutiaNeighbor[] result = new NFMinutiaNeighbor[GetCount(minutiaIndex)];
					GCHandle gcHandle = GCHandle.Alloc(result, GCHandleType.Pinned);
					try
					{
						NResult.Check(NFRecordGetMinutiaNeighbors(owner.Handle, minutiaIndex, gcHandle.AddrOfPinnedObject()));
						GC.KeepAlive(owner);
						return result;
					}
					finally
					{
						gcHandle.Free();
					}
				}
			}

			/// <summary>
			/// Through IList the collection is read-only and fixed-size; every mutating IList
			/// member below throws NotSupportedException.
			/// </summary>
			bool System.Collections.IList.IsReadOnly
			{
				get { return true; }
			}

			/// <summary>
			/// An untyped read returns the NFMinutiaNeighbor[] for that minutia index, boxed as
			/// object.
			/// </summary>
			object System.Collections.IList.this[int index]
			{
				get
				{
					return this[index];
				}
				set
				{
					throw new NotSupportedException();
				}
			}

			void System.Collections.IList.RemoveAt(int index)
			{
				throw new NotSupportedException();
			}

			void System.Collections.IList.Insert(int index, Object value)
			{
				throw new NotSupportedException();
			}

			void System.Collections.IList.Remove(Object value)
			{
				throw new NotSupportedException();
			}

			bool System.Collections.IList.Contains(Object value)
			{
				throw new NotSupportedException();
			}

			void System.Collections.IList.Clear()
			{
				throw new NotSupportedException();
			}

			int System.Collections.IList.IndexOf(Object value)
			{
				throw new NotSupportedException();
			}

			int System.Collections.IList.Add(Object value)
			{
				throw new NotSupportedException();
			}

			bool System.Collections.IList.IsFixedSize
			{
				get { return true; }
			}

			bool System.Collections.ICollection.IsSynchronized
			{
				get { return false; }
			}

			/// <summary>
			/// Borrowed from the minutia collection, so it changes whenever minutiae are added or
			/// removed.
			/// </summary>
			public int Count
			{
				get
				{
					return owner.minutiae.Count;
				}
			}

			void System.Collections.ICollection.CopyTo(Array array, int index)
			{
				throw new NotSupportedException();
			}

			object System.Collections.ICollection.SyncRoot
			{
				get { return this; }
			}

			public System.Collections.IEnumerator GetEnumerator()
			{
				return new MinutiaNeighborsCollectionEnumerator(this);
			}

			/// <summary>
			/// Same scheme as the minutia enumerator, but Current is one neighbor array per
			/// minutia, and the version watched is the minutia collection's, so minutia changes
			/// also end the iteration.
			/// </summary>
			[Serializable]
			private sealed class MinutiaNeighborsCollectionEnumerator : System.Collections.IEnumerator
			{
				private MinutiaNeighborsCollection collection;
				private int index = -1;
				private int count;

				private NFMinutiaNeighbor[] current;
				private int version;

				public MinutiaNeighborsCollectionEnumerator(MinutiaNeighborsCollection collection)
				{
					this.collection = collection;
					this.count = collection.Count;
					// Taken from the owner's minutia collection rather than from this collection,
					// which has no counter of its own.
					this.version = collection.owner.minutiae.version;
				}

				public void Reset()
				{
					if (collection.owner.minutiae.version != version)
					{
						throw new InvalidOperationException();
					}
					index = -1;
				}

				public object Current
				{
					get
					{
						if (index == -1 || index == count)
						{
							throw new InvalidOperationException();
						}
						return current;
					}
				}

				public Boolean MoveNext()
				{
					if (collection.owner.minutiae.version != version)
					{
						throw new InvalidOperationException();
					}
					if (index != count)
					{
						index++;
					}
					if (index != count)
					{
						current = collection[index];
						return true;
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Same wrapper pattern as MinutiaCollection, applied to cores; version is private here, so
		/// only this collection's own mutators bump it.
		/// </summary>
		[Serializable]
		public sealed class CoreCollection : IList
		{
			[DllImport(DllName)]
			private static extern int NFRecordGetCoreCount(IntPtr hRecord, out int value);

			[DllImport(DllName)]
			private static extern int NFRecordGetCore(IntPtr hRecord, int index, out NFCore value);

			[DllImport(DllName)]
			private static extern int NFRecordSetCore(IntPtr hRecord, int index, [In] ref NFCore value);

			[DllImport(DllName)]
			private static extern int NFRecordGetCores(IntPtr hRecord, IntPtr arCores);

			[DllImport(DllName)]
			private static extern int NFRecordGetCoreCapacity(IntPtr hRecord, out int value);

			[DllImport(DllName)]
			private static extern int NFRecordSetCoreCapacity(IntPtr hRecord, int value);

			[DllImport(DllName)]
			private static extern int NFRecordAddCore(IntPtr hRecord, [In] ref NFCore value);

			[DllImport(DllName)]
			private static extern int NFRecordInsertCore(IntPtr hRecord, int index, [In] ref NFCore value);

			[DllImport(DllName)]
			private static extern int NFRecordRemoveCore(IntPtr hRecord, int index);

			[DllImport(DllName)]
			private static extern int NFRecordClearCores(IntPtr hRecord);

			private NFRecord owner;
			private int version;

			internal CoreCollection(NFRecord owner)
			{
				this.owner = owner;
			}

			public void Insert(int index, NFCore value)
			{
				NResult.Check(NFRecordInsertCore(owner.Handle, index, ref value));
				GC.KeepAlive(owner);
				version++;
			}

			/// <summary>
			/// Returns the count after the add, not the index of the new core: adding to a
			/// collection holding 2 returns 3.
			/// </summary>
			public int Add(NFCore value)
			{
				NResult.Check(NFRecordAddCore(owner.Handle, ref value));
				GC.KeepAlive(owner);
				version++;
				return Count;
			}

			public void CopyTo(NFCore[] array, int index)
			{
				((System.Collections.ICollection)this).CopyTo(array, index);
			}

			/// <summary>
			/// Native capacity of the core array; both reading and setting are plain native calls.
			/// </summary>
			public int Capacity
			{
				get
				{
					int value;
					NResult.Check(NFRecordGetCoreCapacity(owner.Handle, out value));
					GC.KeepAlive(owner);
					return value;
				}
				set
				{
					NResult.Check(NFRecordSetCoreCapacity(owner.Handle, value));
					GC.KeepAlive(owner);
				}
			}

			public NFCore this[int index]
			{
				get
				{
					NFCore value;
					NResult.Check(NFRecordGetCore(owner.Handle, index, out value));
					GC.KeepAlive(owner);
					return value;
				}
				set
				{
					NResult.Check(NFRecordSetCore(owner.Handle, index, ref value));
					GC.KeepAlive(owner);
					version++;
				}
			}

			bool System.Collections.IList.IsReadOnly
			{
				get { return false; }
			}

			/// <summary>
			/// Casting to NFCore means a wrong element type fails before native code runs.
			/// </summary>
			object System.Collections.IList.this[int index]
			{
				get
				{
					return this[index];
				}
				set
				{
					this[index] = (NFCore)value;
				}
			}

			public void RemoveAt(int index)
			{
				NResult.Check(NFRecordRemoveCore(owner.Handle, index));
				GC.KeepAlive(owner);
				version++;
			}

			void System.Collections.IList.Insert(int index, Object value)
			{
				Insert(index, (NFCore)value);
			}

			void System.Collections.IList.Remove(Object value)
			{
				throw new NotSupportedException();
			}

			bool System.Collections.IList.Contains(Object value)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Clears the native cores and bumps version, ending any running core enumeration.
			/// </summary>
			public void Clear()
			{
				NResult.Check(NFRecordClearCores(owner.Handle));
				GC.KeepAlive(owner);
				version++;
			}

			int System.Collections.IList.IndexOf(Object value)
			{
				throw new NotSupportedException();
			}

			int System.Collections.IList.Add(Object value)
			{
				return Add((NFCore)value);
			}

			bool System.Collections.IList.IsFixedSize
			{
				get { return false; }
			}

			bool System.Collections.ICollection.IsSynchronized
			{
				get { return false; }
			}

			public int Count
			{
				get
				{
					int value;
					NResult.Check(NFRecordGetCoreCount(owner.Handle, out value));
					GC.KeepAlive(owner);
					return value;
				}
			}

			/// <summary>
			/// The array must be NFCore[]. After the index-plus-Count bound is checked against its
			/// length, native code writes Count cores starting index elements into the pinned
			/// array.
			/// </summary>
			void System.Collections.ICollection.CopyTo(Array array, int index)
			{
				if (array == null)
				{
					throw new ArgumentNullException("array");
				}
				NFCore[] ar = (NFCore[])array;
				if (index + Count > array.Length)
				{
					throw new ArgumentException("Index plus count is greater than length of the array");
				}
				GCHandle gcHandle = GCHandle.Alloc(ar, GCHandleType.Pinned);
				try
				{
					NResult.Check(NFRecordGetCores(owner.Handle, new IntPtr((long)gcHandle.AddrOfPinnedObject() + index * Marshal.SizeOf(typeof(NFCore)))));
					GC.KeepAlive(owner);
				}
				finally
				{
					gcHandle.Free();
				}
			}

			object System.Collections.ICollection.SyncRoot
			{
				get { return this; }
			}

			public System.Collections.IEnumerator GetEnumerator()
			{
				return new CoreCollectionEnumerator(this);
			}

			/// <summary>
			/// Reads cores one at a time through the indexer, so each MoveNext is a native call;
			/// Reset only rewinds the position and throws if the version changed.
			/// </summary>
			[Serializable]
			private sealed class CoreCollectionEnumerator : System.Collections.IEnumerator
			{
				private CoreCollection collection;
				private int index = -1;
				private int count;

				private NFCore current;
				private int version;

				public CoreCollectionEnumerator(CoreCollection collection)
				{
					this.collection = collection;
					this.count = collection.Count;
					this.version = collection.version;
				}

				public void Reset()
				{
					if (collection.version != version)
					{
						throw new InvalidOperationException();
					}
					index = -1;
				}

				public object Current
				{
					get
					{
						if (index == -1 || index == count)
						{
							throw new InvalidOperationException();
						}
						return current;
					}
				}

				public Boolean MoveNext()
				{
					if (collection.version != version)
					{
						throw new InvalidOperationException();
					}
					if (index != count)
					{
						index++;
					}
					if (index != count)
					{
						current = collection[index];
						return true;
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Delta counterpart of CoreCollection with the same structure; Insert, Add, the setter,
		/// RemoveAt and Clear each bump the private version.
		/// </summary>
		[Serializable]
		public sealed class DeltaCollection : IList
		{
			[DllImport(DllName)]
			private static extern int NFRecordGetDeltaCount(IntPtr hRecord, out int value);

			[DllImport(DllName)]
			private static extern int NFRecordGetDelta(IntPtr hRecord, int index, out NFDelta value);

			[DllImport(DllName)]
			private static extern int NFRecordSetDelta(IntPtr hRecord, int index, [In] ref NFDelta value);

			[DllImport(DllName)]
			private static extern int NFRecordGetDeltas(IntPtr hRecord, IntPtr arDeltas);

			[DllImport(DllName)]
			private static extern int NFRecordGetDeltaCapacity(IntPtr hRecord, out int pValue);

			[DllImport(DllName)]
			private static extern int NFRecordSetDeltaCapacity(IntPtr hRecord, int value);

			[DllImport(DllName)]
			private static extern int NFRecordAddDelta(IntPtr hRecord, [In] ref NFDelta value);

			[DllImport(DllName)]
			private static extern int NFRecordInsertDelta(IntPtr hRecord, int index, [In] ref NFDelta value);

			[DllImport(DllName)]
			private static extern int NFRecordRemoveDelta(IntPtr hRecord, int index);

			[DllImport(DllName)]
			private static extern int NFRecordClearDeltas(IntPtr hRecord);

			private NFRecord owner;
			private int version;

			internal DeltaCollection(NFRecord owner)
			{
				this.owner = owner;
			}

			public void Insert(int index, NFDelta value)
			{
				NResult.Check(NFRecordInsertDelta(owner.Handle, index, ref value));
				GC.KeepAlive(owner);
				version++;
			}

			/// <summary>
			/// Count is read again natively after the add and returned, so it is one more than
			/// before on success.
			/// </summary>
			public int Add(NFDelta value)
			{
				NResult.Check(NFRecordAddDelta(owner.Handle, ref value));
				GC.KeepAlive(owner);
				version++;
				return Count;
			}

			public void CopyTo(NFDelta[] array, int index)
			{
				((System.Collections.ICollection)this).CopyTo(array, index);
			}

			/// <summary>
			/// Native capacity of the delta array; both directions are forwarded unchanged.
			/// </summary>
			public int Capacity
			{
				get
				{
					int value;
					NResult.Check(NFRecordGetDeltaCapacity(owner.Handle, out value));
					GC.KeepAlive(owner);
					return value;
				}
				set
				{
					NResult.Check(NFRecordSetDeltaCapacity(owner.Handle, value));
					GC.KeepAlive(owner);
				}
			}

			public NFDelta this[int index]
			{
				get
				{
					NFDelta value;
					NResult.Check(NFRecordGetDelta(owner.Handle, index, out value));
					GC.KeepAlive(owner);
					return value;
				}
				set
				{
					NResult.Check(NFRecordSetDelta(owner.Handle, index, ref value));
					GC.KeepAlive(owner);
					version++;
				}
			}

			bool System.Collections.IList.IsReadOnly
			{
				get { return false; }
			}

			/// <summary>
			/// A wrong element type fails at the cast to NFDelta, before native code runs.
			/// </summary>
			object System.Collections.IList.this[int index]
			{
				get
				{
					return this[index];
				}
				set
				{
					this[index] = (NFDelta)value;
				}
			}

			public void RemoveAt(int index)
			{
				NResult.Check(NFRecordRemoveDelta(owner.Handle, index));
				GC.KeepAlive(owner);
				version++;
			}

			void System.Collections.IList.Insert(int index, Object value)
			{
				Insert(index, (NFDelta)value);
			}

			void System.Collections.IList.Remove(Object value)
			{
				throw new NotSupportedException();
			}

			bool System.Collections.IList.Contains(Object value)
			{
				throw new NotSupportedException();
			}

			public void Clear()
			{
				NResult.Check(NFRecordClearDeltas(owner.Handle));
				GC.KeepAlive(owner);
				version++;
			}

			int System.Collections.IList.IndexOf(Object value)
			{
				throw new NotSupportedException();
			}

			int System.Collections.IList.Add(Object value)
			{
				return Add((NFDelta)value);
			}

			bool System.Collections.IList.IsFixedSize
			{
				get { return false; }
			}

			bool System.Collections.ICollection.IsSynchronized
			{
				get { return false; }
			}

			public int Count
			{
				get
				{
					int value;
					NResult.Check(NFRecordGetDeltaCount(owner.Handle, out value));
					GC.KeepAlive(owner);
					return value;
				}
			}

			/// <summary>
			/// Bound check and pinned copy follow the core version: index 1 with 3 deltas needs an
			/// array length of at least 4.
			/// </summary>
			void System.Collections.ICollection.CopyTo(Array array, int index)
			{
				if (array == null)
				{
					throw new ArgumentNullException("array");
				}
				NFDelta[] ar = (NFDelta[])array;
				if (index + Count > array.Length)
				{
					throw new ArgumentException("Index plus count is greater than length of the array");
				}
				GCHandle gcHandle = GCHandle.Alloc(ar, GCHandleType.Pinned);
				try
				{
					NResult.Check(NFRecordGetDeltas(owner.Handle, new IntPtr((long)gcHandle.AddrOfPinnedObject() + index * Marshal.SizeOf(typeof(NFDelta)))));
					GC.KeepAlive(owner);
				}
				finally
				{
					gcHandle.Free();
				}
			}

			object System.Collections.ICollection.SyncRoot
			{
				get { return this; }
			}

			public System.Collections.IEnumerator GetEnumerator()
			{
				return new DeltaCollectionEnumerator(this);
			}

			/// <summary>
			/// Reads deltas one by one through the indexer; Reset rewinds to -1 and throws if the
			/// collection changed since creation.
			/// </summary>
			[Serializable]
			private sealed class DeltaCollectionEnumerator : System.Collections.IEnumerator
			{
				private DeltaCollection collection;
				private int index = -1;
				private int count;

				private NFDelta current;
				private int version;

				public DeltaCollectionEnumerator(DeltaCollection collection)
				{
					this.collection = collection;
					this.count = collection.Count;
					this.version = collection.version;
				}

				public void Reset()
				{
					if (collection.version != version)
					{
						throw new InvalidOperationException();
					}
					index = -1;
				}

				public object Current
				{
					get
					{
						if (index == -1 || index == count)
						{
							throw new InvalidOperationException();
						}
						return current;
					}
				}

				public Boolean MoveNext()
				{
					if (collection.version != version)
					{
						throw new InvalidOperationException();
					}
					if (index != count)
					{
						index++;
					}
					if (index != count)
					{
						current = collection[index];
						return true;
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Double-core counterpart of the same collection pattern, bound to the owner's handle.
		/// </summary>
		[Serializable]
		public sealed class DoubleCoreCollection : IList
		{
			[DllImport(DllName)]
			private static extern int NFRecordGetDoubleCoreCount(IntPtr hRecord, out int value);

			[DllImport(DllName)]
			private static extern int NFRecordGetDoubleCore(IntPtr hRecord, int index, out NFDoubleCore value);

			[DllImport(DllName)]
			private static extern int NFRecordSetDoubleCore(IntPtr hRecord, int index, [In] ref NFDoubleCore value);

			[DllImport(DllName)]
			private static extern int NFRecordGetDoubleCores(IntPtr hRecord, IntPtr arDoubleCores);

			[DllImport(DllName)]
			private static extern int NFRecordGetDoubleCoreCapacity(IntPtr hRecord, out int pValue);

			[DllImport(DllName)]
			private static extern int NFRecordSetDoubleCoreCapacity(IntPtr hRecord, int value);

			[DllImport(DllName)]
			private static extern int NFRecordAddDoubleCore(IntPtr hRecord, [In] ref NFDoubleCore value);

			[DllImport(DllName)]
			private static extern int NFRecordInsertDoubleCore(IntPtr hRecord, int index, [In] ref NFDoubleCore value);

			[DllImport(DllName)]
			private static extern int NFRecordRemoveDoubleCore(IntPtr hRecord, int index);

			[DllImport(DllName)]
			private static extern int NFRecordClearDoubleCores(IntPtr hRecord);

			private NFRecord owner;
			private int version;

			internal DoubleCoreCollection(NFRecord owner)
			{
				this.owner = owner;
			}

			public void Insert(int index, NFDoubleCore value)
			{
				NResult.Check(NFRecordInsertDoubleCore(owner.Handle, index, ref value));
				GC.KeepAlive(owner);
				version++;
			}

			/// <summary>
			/// Returns Count read again after the add, so a first add to an empty collection
			/// returns 1.
			/// </summary>
			public int Add(NFDoubleCore value)
			{
				NResult.Check(NFRecordAddDoubleCore(owner.Handle, ref value));
				GC.KeepAlive(owner);
				version++;
				return Count;
			}

			public void CopyTo(NFDoubleCore[] array, int index)
			{
				((System.Collections.ICollection)this).CopyTo(array, index);
			}

			public int Capacity
			{
				get
				{
					int value;
					NResult.Check(NFRecordGetDoubleCoreCapacity(owner.Handle, out value));
					GC.KeepAlive(owner);
					return value;
				}
				set
				{
					NResult.Check(NFRecordSetDoubleCoreCapacity(owner.Handle, value));
					GC.KeepAlive(owner);
				}
			}

			/// <summary>
			/// Both get and set pass the index to native code; only the setter changes version.
			/// </summary>
			public NFDoubleCore this[int index]
			{
				get
				{
					NFDoubleCore value;
					NResult.Check(NFRecordGetDoubleCore(owner.Handle, index, out value));
					GC.KeepAlive(owner);
					return value;
				}
				set
				{
					NResult.Check(NFRecordSetDoubleCore(owner.Handle, index, ref value));
					GC.KeepAlive(owner);
					version++;
				}
			}

			bool System.Collections.IList.IsReadOnly
			{
				get { return false; }
			}

			object System.Collections.IList.this[int index]
			{
				get
				{
					return this[index];
				}
				set
				{
					this[index] = (NFDoubleCore)value;
				}
			}

			public void RemoveAt(int index)
			{
				NResult.Check(NFRecordRemoveDoubleCore(owner.Handle, index));
				GC.KeepAlive(owner);
				version++;
			}

			void System.Collections.IList.Insert(int index, Object value)
			{
				Insert(index, (NFDoubleCore)value);
			}

			void System.Collections.IList.Remove(Object value)
			{
				throw new NotSupportedException();
			}

			bool System.Collections.IList.Contains(Object value)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Removes every native double core and bumps version, so open enumerators throw on
			/// their next step.
			/// </summary>
			public void Clear()
			{
				NResult.Check(NFRecordClearDoubleCores(owner.Handle));
				GC.KeepAlive(owner);
				version++;
			}

			int System.Collections.IList.IndexOf(Object value)
			{
				throw new NotSupportedException();
			}

			int System.Collections.IList.Add(Object value)
			{
				return Add((NFDoubleCore)value);
			}

			bool System.Collections.IList.IsFixedSize
			{
				get { return false; }
			}

			bool System.Collections.ICollection.IsSynchronized
			{
				get { return false; }
			}

			public int Count
			{
				get
				{
					int value;
					NResult.Check(NFRecordGetDoubleCoreCount(owner.Handle, out value));
					GC.KeepAlive(owner);
					return value;
				}
			}

			/// <summary>
			/// Requires an NFDoubleCore[]; after index plus Count is checked against the array
			/// length, the writes begin index elements past the pinned start.
			/// </summary>
			void System.Collections.ICollection.CopyTo(Array array, int index)
			{
				if (array == null)
				{
					throw new ArgumentNullException("array");
				}
				NFDoubleCore[] ar = (NFDoubleCore[])array;
				if (index + Count > array.Length)
				{
					throw new ArgumentException("Index plus count is greater than length of the array");
				}
				GCHandle gcHandle = GCHandle.Alloc(ar, GCHandleType.Pinned);
				try
				{
					NResult.Check(NFRecordGetDoubleCores(owner.Handle, new IntPtr((long)gcHandle.AddrOfPinnedObject() + index * Marshal.SizeOf(typeof(NFDoubleCore)))));
					GC.KeepAlive(owner);
				}
				finally
				{
					gcHandle.Free();
				}
			}

			object System.Collections.ICollection.SyncRoot
			{
				get { return this; }
			}

			public System.Collections.IEnumerator GetEnumerator()
			{
				return new DoubleCoreCollectionEnumerator(this);
			}

			[Serializable]
			private sealed class DoubleCoreCollectionEnumerator : System.Collections.IEnumerator
			{
				private DoubleCoreCollection collection;
				private int index = -1;
				private int count;

				private NFDoubleCore current;
				private int version;

				/// <summary>
				/// Captures Count and version once; MoveNext later compares the version and reads
				/// each double core through the indexer.
				/// </summary>
				public DoubleCoreCollectionEnumerator(DoubleCoreCollection collection)
				{
					this.collection = collection;
					this.count = collection.Count;
					this.version = collection.version;
				}

				public void Reset()
				{
					if (collection.version != version)
					{
						throw new InvalidOperationException();
					}
					index = -1;
				}

				public object Current
				{
					get
					{
						if (index == -1 || index == count)
						{
							throw new InvalidOperationException();
						}
						return current;
					}
				}

				/// <summary>
				/// Stops advancing at count, so calls after the end keep returning false; a changed
				/// version throws first.
				/// </summary>
				public Boolean MoveNext()
				{
					if (collection.version != version)
					{
						throw new InvalidOperationException();
					}
					if (index != count)
					{
						index++;
					}
					if (index != count)
					{
						current = collection[index];
						return true;
					}
					return false;
				}
			}
		}
	}
}
