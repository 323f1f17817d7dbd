/*
 * Wraps a native extractor library that turns image pixels into templates, reached through
 * P/Invoke. Each VFExtractor owns one native extractor handle, created in the constructor and
 * released by FreeHandle, and every instance call passes that handle to a native function.
 * Extraction reads raw pixel memory or an NGrayscaleImage and yields either an unpacked NFRecord
 * or packed bytes; the byte forms either pin a caller buffer or extract an NFRecord and Save it.
 * Generalize merges several packed templates into one and reports which input served as the base.
 * Settings travel as numeric parameter ids through NParameters, with typed properties built on
 * GetParameter and SetParameter; static variants use a zero handle.
 */
using System;
using System.Runtime.InteropServices;
using Neurotec.Images;

namespace Neurotec.Biometrics
{
	/// <summary>
	/// Values stored under ParameterTemplateSize; the TemplateSize property sends them as int, so
	/// Large travels as 256.
	/// </summary>
	[Serializable]
	public enum VfeTemplateSize
	{
		Small = 0x0,
		Large = 0x100
	}

	/// <summary>
	/// Values stored under ParameterReturnedImage; the ReturnedImage property sends them as int, so
	/// Skeletonized travels as 2.
	/// </summary>
	[Serializable]
	public enum VfeReturnedImage
	{
		None = 0x0,
		Binarized = 0x1,
		Skeletonized = 0x2
	}

	public class VFExtractor : NObject
	{
		/// <summary>
		/// Same library name as the literal in every DllImport attribute below.
		/// </summary>
		public const string DllName = "VFExtractor.dll";

		/// <summary>
		/// Parameter ids passed to GetParameter, SetParameter and their static forms; NParameters
		/// hands them to the native getter and setter, whose id argument is a uint.
		/// </summary>
		public const ushort ParameterName = 10;

		public const ushort ParameterVersionHigh = 11;

		public const ushort ParameterVersionLow = 12;

		public const ushort ParameterCopyright = 13;

		public const ushort ParameterTemplateSize = 100;

		public const ushort ParameterReturnedImage = 190;

		public const ushort ParameterUseQuality = 900;

		public const ushort ParameterQualityThreshold = 910;

		public const ushort ParameterGeneralizationThreshold = 300;

		public const ushort ParameterGeneralizationMaximalRotation = 301;

		public const ushort ParameterMode = 1000;

		/// <summary>
		/// Values for the Mode property, which stores them under ParameterMode as uint; ModeGeneral
		/// is 0.
		/// </summary>
		public const uint ModeGeneral = 0;

		public const uint ModeDigitalPersonaUareU = 100;

		public const uint ModeBiometrikaFX2000 = 200;

		public const uint ModeBiometrikaFX3000 = 201;

		public const uint ModeKeytronicSecureDesktop = 300;

		public const uint ModeIdentixTouchView = 400;

		public const uint ModeIdentixDfr2090 = 401;

		public const uint ModePreciseBiometrics100CS = 500;

		public const uint ModeUpekTouchChip = 600;

		public const uint ModeIdenticatorTechnologyDF90 = 700;

		public const uint ModeAuthentecAFS2 = 800;

		public const uint ModeAuthentecAes4000 = 810;

		public const uint ModeAuthentecAes2501B = 811;

		public const uint ModeAtmelFingerchip = 900;

		public const uint ModeBmfBlp100 = 1000;

		public const uint ModeSecugenHamster = 1100;

		public const uint ModeEthentica = 1200;

		public const uint ModeCrossMatchVerifier300 = 1300;

		public const uint ModeNitgenFingkeyHamster = 1400;

		public const uint ModeTestechBioI = 1500;

		public const uint ModeDigentIzzix = 1600;

		public const uint ModeStartekFM200 = 1700;

		public const uint ModeFujitsuMbf200 = 1800;

		public const uint ModeFutronicFS80 = 1900;

		public const uint ModeLighTuningLttC500 = 2000;

		public const uint ModeTacomaCmos = 2100;

		/// <summary>
		/// Delegates over the native getter and setter, created once and shared by the instance and
		/// static parameter methods.
		/// </summary>
		protected static readonly NGetParameter getParameter = VfeGetParameter;

		protected static readonly NSetParameter setParameter = VfeSetParameter;

		[DllImport("VFExtractor.dll", CharSet = CharSet.Unicode)]
		private static extern int VfeGetInfo(NLibraryInfo value);

		[DllImport("VFExtractor.dll")]
		private static extern bool VfeIsRegistered();

		[DllImport("VFExtractor.dll")]
		private static extern int VfeCopyParameters(IntPtr hDstExtractor, IntPtr hSrcExtractor);

		[DllImport("VFExtractor.dll")]
		private static extern int VfeMakeFingerCellTemplateUnpacked(IntPtr hRecord, bool makeSmallTemplate, out IntPtr hFncRecord);

		/// <summary>
		/// Static helper so the native handle exists before the base constructor runs; the native
		/// status goes through NResult.Check before the handle is returned.
		/// </summary>
		private static IntPtr Create()
		{
			IntPtr handle;
			NResult.Check(VfeCreate(out handle));
			return handle;
		}

		[DllImport("VFExtractor.dll")]
		private static extern int VfeCreate(out IntPtr hExtractor);

		[DllImport("VFExtractor.dll")]
		private static extern int VfeFree(IntPtr hExtractor);

		[DllImport("VFExtractor.dll")]
		private static extern int VfeReset(IntPtr hExtractor);

		[DllImport("VFExtractor.dll")]
		private static extern int VfeGetMaxTemplateSize(IntPtr hExtractor, out UIntPtr pSize);

		[DllImport("VFExtractor.dll")]
		private static extern int VfeExtract(IntPtr hExtractor, ushort width, ushort height, UIntPtr stride, ushort horzResolution, ushort vertResolution, IntPtr pixels, NFPosition position, NFImpressionType impressionType, IntPtr buffer, UIntPtr bufferSize, out UIntPtr size);

		[DllImport("VFExtractor.dll")]
		private static extern int VfeExtractFromImage(IntPtr hExtractor, IntPtr hImage, NFPosition position, NFImpressionType impressionType, IntPtr buffer, UIntPtr bufferSize, out UIntPtr size);

		[DllImport("VFExtractor.dll")]
		private static extern int VfeExtractUnpacked(IntPtr hExtractor, ushort width, ushort height, UIntPtr stride, ushort horzResolution, ushort vertResolution, IntPtr pixels, NFPosition position, NFImpressionType impressionType, out IntPtr hRecord);

		[DllImport("VFExtractor.dll")]
		private static extern int VfeExtractUnpackedFromImage(IntPtr hExtractor, IntPtr hImage, NFPosition position, NFImpressionType impressionType, out IntPtr hRecord);

		[DllImport("VFExtractor.dll")]
		private static extern int VfeGeneralizeUnpacked(IntPtr hExtractor, int templateCount, [In] IntPtr[] templates, [In] UIntPtr[] templateSizes, out IntPtr hRecord, out int baseTemplateIndex);

		[DllImport("VFExtractor.dll")]
		private static extern int VfeGeneralize(IntPtr hExtractor, int templateCount, [In] IntPtr[] templates, [In] UIntPtr[] templateSizes, IntPtr buffer, UIntPtr bufferSize, out UIntPtr size, out int baseTemplateIndex);

		[DllImport("VFExtractor.dll", CharSet = CharSet.Unicode)]
		private static extern int VfeGetParameter(IntPtr hExtractor, uint parameterId, IntPtr pValue);

		[DllImport("VFExtractor.dll", CharSet = CharSet.Unicode)]
		private static extern int VfeSetParameter(IntPtr hExtractor, uint parameterId, IntPtr pValue);

		public static NLibraryInfo GetInfo()
		{
			return NLibraryInfo.Retrieve(VfeGetInfo);
		}

		/// <summary>
		/// The native call takes destination first and source second, the reverse of this method's
		/// parameter order, so the two handles are swapped on purpose.
		/// </summary>
		public static void CopyParameters(VFExtractor sourceExtractor, VFExtractor destinationExtractor)
		{
			if (sourceExtractor == null)
			{
				throw new ArgumentNullException("sourceExtractor");
			}
			if (destinationExtractor == null)
			{
				throw new ArgumentNullException("destinationExtractor");
			}
			NResult.Check(VfeCopyParameters(destinationExtractor.Handle, sourceExtractor.Handle));
			// Keeps both wrappers reachable until the native copy has returned, so neither can be
			// collected while its handle is still in use.
			GC.KeepAlive(sourceExtractor);
			GC.KeepAlive(destinationExtractor);
		}

		/// <summary>
		/// IntPtr.Zero in place of an extractor handle addresses a library-wide setting rather than
		/// one instance's.
		/// </summary>
		public static object GetStaticParameter(ushort parameterId)
		{
			return NParameters.GetValue(IntPtr.Zero, parameterId, getParameter);
		}

		public static void SetStaticParameter(ushort parameterId, object value)
		{
			NParameters.SetValue(IntPtr.Zero, parameterId, value, getParameter, setParameter);
		}

		/// <summary>
		/// Builds a new record from an existing one through the native library and wraps the
		/// returned handle with NFRecord.FromHandle; the input record is only read through its
		/// handle.
		/// </summary>
		public static NFRecord MakeFingerCellTemplateUnpacked(NFRecord record, bool makeSmallTemplate)
		{
			if (record == null)
			{
				throw new ArgumentNullException("record");
			}
			IntPtr handle;
			NResult.Check(VfeMakeFingerCellTemplateUnpacked(record.Handle, makeSmallTemplate, out handle));
			return NFRecord.FromHandle(handle);
		}

		public static bool IsRegistered
		{
			get
			{
				return VfeIsRegistered();
			}
		}

		/// <summary>
		/// Create runs before the base constructor, so the object is built around a native
		/// extractor that already exists.
		/// </summary>
		public VFExtractor()
			: base(Create(), true)
		{
		}

		/// <summary>
		/// Releases the native extractor with VfeFree; the handle given here is the one Create
		/// produced.
		/// </summary>
		protected override void FreeHandle(IntPtr handle)
		{
			VfeFree(handle);
		}

		public void Reset()
		{
			NResult.Check(VfeReset(base.Handle));
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Reports the native upper bound on packed template size, useful for sizing the buffer
		/// passed to the buffer-taking Extract and Generalize overloads. The native size is
		/// narrowed to uint and then to int.
		/// </summary>
		public int GetMaxTemplateSize()
		{
			UIntPtr size;
			NResult.Check(VfeGetMaxTemplateSize(base.Handle, out size));
			GC.KeepAlive(this);
			return (int)size.ToUInt32();
		}

		/// <summary>
		/// Writes a packed template into caller memory and returns the byte count the native call
		/// reports through its size output.
		/// </summary>
		public int Extract(ushort width, ushort height, uint stride, ushort horzResolution, ushort vertResolution, IntPtr pixels, NFPosition position, NFImpressionType impressionType, IntPtr buffer, int bufferSize)
		{
			// Rejects negatives before the cast to uint, where -1 would become 4294967295 and the
			// native side would see a huge buffer.
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", bufferSize, "Buffer size is less than zero");
			}
			UIntPtr size;
			NResult.Check(VfeExtract(base.Handle, width, height, new UIntPtr(stride), horzResolution, vertResolution, pixels, position, impressionType, buffer, new UIntPtr((uint)bufferSize), out size));
			// Keeps this wrapper, and so its handle, reachable until VfeExtract has returned.
			GC.KeepAlive(this);
			return (int)size.ToUInt32();
		}

		public int Extract(ushort width, ushort height, uint stride, ushort horzResolution, ushort vertResolution, IntPtr pixels, NFPosition position, NFImpressionType impressionType, byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			// Pins the array so the garbage collector cannot move it while native code writes into
			// it; the finally block unpins it even when extraction throws.
			GCHandle gcBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return Extract(width, height, stride, horzResolution, vertResolution, pixels, position, impressionType, gcBuffer.AddrOfPinnedObject(), buffer.Length);
			}
			finally
			{
				gcBuffer.Free();
			}
		}

		/// <summary>
		/// Extracts an unpacked record, then packs it with Save, so no buffer sizing is needed by
		/// the caller.
		/// </summary>
		public byte[] Extract(ushort width, ushort height, uint stride, ushort horzResolution, ushort vertResolution, IntPtr pixels, NFPosition position, NFImpressionType impressionType)
		{
			NFRecord record = ExtractUnpacked(width, height, stride, horzResolution, vertResolution, pixels, position, impressionType);
			// A zero native handle from ExtractUnpacked arrives here as null and is passed on
			// unchanged.
			if (record == null)
			{
				return null;
			}
			try
			{
				return record.Save();
			}
			finally
			{
				// Disposes the intermediate record whether Save succeeds or throws, since only the
				// saved bytes leave this method.
				record.Dispose();
			}
		}

		/// <summary>
		/// Same as the pixel overload but reads width, height and pixels from the image's native
		/// handle; the image is kept alive with this wrapper until the call returns.
		/// </summary>
		public int Extract(NGrayscaleImage image, NFPosition position, NFImpressionType impressionType, IntPtr buffer, int bufferSize)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}
			if (bufferSize < 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize", bufferSize, "Buffer size is less than zero");
			}
			UIntPtr size;
			NResult.Check(VfeExtractFromImage(base.Handle, image.Handle, position, impressionType, buffer, new UIntPtr((uint)bufferSize), out size));
			GC.KeepAlive(this);
			GC.KeepAlive(image);
			return (int)size.ToUInt32();
		}

		public int Extract(NGrayscaleImage image, NFPosition position, NFImpressionType impressionType, byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			GCHandle gcBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return Extract(image, position, impressionType, gcBuffer.AddrOfPinnedObject(), buffer.Length);
			}
			finally
			{
				gcBuffer.Free();
			}
		}

		public byte[] Extract(NGrayscaleImage image, NFPosition position, NFImpressionType impressionType)
		{
			NFRecord record = ExtractUnpacked(image, position, impressionType);
			if (record == null)
			{
				return null;
			}
			try
			{
				return record.Save();
			}
			finally
			{
				record.Dispose();
			}
		}

		/// <summary>
		/// Returns null when the native call succeeds but yields a zero record handle; otherwise
		/// the handle is wrapped as an NFRecord owned by the caller.
		/// </summary>
		public NFRecord ExtractUnpacked(ushort width, ushort height, uint stride, ushort horzResolution, ushort vertResolution, IntPtr pixels, NFPosition position, NFImpressionType impressionType)
		{
			IntPtr handle;
			NResult.Check(VfeExtractUnpacked(base.Handle, width, height, new UIntPtr(stride), horzResolution, vertResolution, pixels, position, impressionType, out handle));
			GC.KeepAlive(this);
			if (handle != IntPtr.Zero)
			{
				return NFRecord.FromHandle(handle);
			}
			return null;
		}

		/// <summary>
		/// Image-based counterpart of the pixel overload, with the same null-on-zero-handle rule.
		/// </summary>
		public NFRecord ExtractUnpacked(NGrayscaleImage image, NFPosition position, NFImpressionType impressionType)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}
			IntPtr handle;
			NResult.Check(VfeExtractUnpackedFromImage(base.Handle, image.Handle, position, impressionType, out handle));
			GC.KeepAlive(this);
			GC.KeepAlive(image);
			if (handle != IntPtr.Zero)
			{
				return NFRecord.FromHandle(handle);
			}
			return null;
		}

		/// <summary>
		/// Null arrays become empty ones, so a call with no templates still reaches the native
		/// function with a count of 0. Each size is widened to UIntPtr, so sizes {512, 640} become
		/// two UIntPtr entries paired with the two pointers at the same index. baseTemplateIndex is
		/// whatever the native call reports.
		/// </summary>
		public NFRecord GeneralizeUnpacked(IntPtr[] templates, int[] templateSizes, out int baseTemplateIndex)
		{
			if (templates == null)
			{
				templates = new IntPtr[0];
			}
			if (templateSizes == null)
			{
				templateSizes = new int[0];
			}
			int templateCount = templates.Length;
			// Pointers and sizes are paired by index, so their counts must match.
			if (templateCount != templateSizes.Length)
			{
				throw new ArgumentException("templates and templateSizes lengths do not match");
			}
			UIntPtr[] nativeTemplateSizes = new UIntPtr[templateCount];
			for (int i = 0; i != templateCount; i++)
			{
				nativeTemplateSizes[i] = new UIntPtr((uint)templateSizes[i]);
			}
			IntPtr handle;
			NResult.Check(VfeGeneralizeUnpacked(base.Handle, templateCount, templates, nativeTemplateSizes, out handle, out baseTemplateIndex));
			GC.KeepAlive(this);
			if (handle != IntPtr.Zero)
			{
				return NFRecord.FromHandle(handle);
			}
			return null;
		}

		/// <summary>
		/// Pins each template array so its address stays valid for the native call, then defers to
		/// the pointer overload.
		/// </summary>
		public NFRecord GeneralizeUnpacked(byte[][] templates, out int baseTemplateIndex)
		{
			if (templates == null)
			{
				templates = new byte[0][];
			}
			int templateCount = templates.Length;
			GCHandle[] gcTemplates = new GCHandle[templateCount];
			IntPtr[] templatePointers = new IntPtr[templateCount];
			int[] templateSizes = new int[templateCount];
			try
			{
				for (int i = 0; i != templateCount; i++)
				{
					// A null element stops the loop with ArgumentException; arrays pinned before
					// it are still unpinned in the finally block.
					if (templates[i] == null)
					{
						throw new ArgumentException();
					}
					gcTemplates[i] = GCHandle.Alloc(templates[i], GCHandleType.Pinned);
					templatePointers[i] = gcTemplates[i].AddrOfPinnedObject();
					templateSizes[i] = templates[i].Length;
				}
				return GeneralizeUnpacked(templatePointers, templateSizes, out baseTemplateIndex);
			}
			finally
			{
				for (int j = 0; j != templateCount; j++)
				{
					// Slots never reached keep the default GCHandle, whose IsAllocated is false,
					// so only handles actually pinned are freed.
					if (gcTemplates[j].IsAllocated)
					{
						gcTemplates[j].Free();
					}
				}
			}
		}

		/// <summary>
		/// Packed counterpart of GeneralizeUnpacked: writes the merged template into caller memory
		/// and returns the byte count reported by the native size output.
		/// </summary>
		public int Generalize(IntPtr[] templates, int[] templateSizes, IntPtr buffer, int bufferSize, out int baseTemplateIndex)
		{
			if (templates == null)
			{
				templates = new IntPtr[0];
			}
			if (templateSizes == null)
			{
				templateSizes = new int[0];
			}
			int templateCount = templates.Length;
			if (templateCount != templateSizes.Length)
			{
				throw new ArgumentException("templates and templateSizes lengths do not match");
			}
			UIntPtr[] nativeTemplateSizes = new UIntPtr[templateCount];
			for (int i = 0; i != templateCount; i++)
			{
				nativeTemplateSizes[i] = new UIntPtr((uint)templateSizes[i]);
			}
			UIntPtr size;
			NResult.Check(VfeGeneralize(base.Handle, templateCount, templates, nativeTemplateSizes, buffer, new UIntPtr((uint)bufferSize), out size, out baseTemplateIndex));
			GC.KeepAlive(this);
			return (int)size.ToUInt32();
		}

		/// <summary>
		/// Pins each template like the byte-array GeneralizeUnpacked overload and unpins them in
		/// the same way, then defers to the pointer overload.
		/// </summary>
		public int Generalize(byte[][] templates, IntPtr buffer, int bufferSize, out int baseTemplateIndex)
		{
			if (templates == null)
			{
				templates = new byte[0][];
			}
			int templateCount = templates.Length;
			GCHandle[] gcTemplates = new GCHandle[templateCount];
			IntPtr[] templatePointers = new IntPtr[templateCount];
			int[] templateSizes = new int[templateCount];
			try
			{
				for (int i = 0; i != templateCount; i++)
				{
					if (templates[i] == null)
					{
						throw new ArgumentException();
					}
					gcTemplates[i] = GCHandle.Alloc(templates[i], GCHandleType.Pinned);
					templatePointers[i] = gcTemplates[i].AddrOfPinnedObject();
					templateSizes[i] = templates[i].Length;
				}
				return Generalize(templatePointers, templateSizes, buffer, bufferSize, out baseTemplateIndex);
			}
			finally
			{
				for (int j = 0; j != templateCount; j++)
				{
					if (gcTemplates[j].IsAllocated)
					{
						gcTemplates[j].Free();
					}
				}
			}
		}

		/// <summary>
		/// Pins the output buffer around the template-pinning overload, so all arrays stay fixed
		/// during the one native call and the buffer is unpinned last.
		/// </summary>
		public int Generalize(byte[][] templates, byte[] buffer, out int baseTemplateIndex)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			GCHandle gcBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return Generalize(templates, gcBuffer.AddrOfPinnedObject(), buffer.Length, out baseTemplateIndex);
			}
			finally
			{
				gcBuffer.Free();
			}
		}

		/// <summary>
		/// Merges through GeneralizeUnpacked and packs the result with Save, returning null when no
		/// record came back; the record is disposed either way.
		/// </summary>
		public byte[] Generalize(byte[][] templates, out int baseTemplateIndex)
		{
			NFRecord record = GeneralizeUnpacked(templates, out baseTemplateIndex);
			if (record == null)
			{
				return null;
			}
			try
			{
				return record.Save();
			}
			finally
			{
				record.Dispose();
			}
		}

		/// <summary>
		/// Reads a per-instance setting; the boxed type of the result depends on what NParameters
		/// returns for that id.
		/// </summary>
		public object GetParameter(ushort parameterId)
		{
			object value = NParameters.GetValue(base.Handle, parameterId, getParameter);
			GC.KeepAlive(this);
			return value;
		}

		public void SetParameter(ushort parameterId, object value)
		{
			NParameters.SetValue(base.Handle, parameterId, value, getParameter, setParameter);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Unboxing with (int) requires the stored value to be a boxed int exactly; any other boxed
		/// type throws InvalidCastException before the enum cast.
		/// </summary>
		public VfeTemplateSize TemplateSize
		{
			get
			{
				return (VfeTemplateSize)(int)GetParameter(ParameterTemplateSize);
			}
			set
			{
				SetParameter(ParameterTemplateSize, (int)value);
			}
		}

		public VfeReturnedImage ReturnedImage
		{
			get
			{
				return (VfeReturnedImage)(int)GetParameter(ParameterReturnedImage);
			}
			set
			{
				SetParameter(ParameterReturnedImage, (int)value);
			}
		}

		/// <summary>
		/// The getter unboxes as uint, so the stored value must be a boxed uint; the setter boxes
		/// the uint it is given.
		/// </summary>
		public uint Mode
		{
			get
			{
				return (uint)GetParameter(ParameterMode);
			}
			set
			{
				SetParameter(ParameterMode, value);
			}
		}

		/// <summary>
		/// The getter needs a boxed bool; the setter boxes the bool it is given.
		/// </summary>
		public bool UseQuality
		{
			get
			{
				return (bool)GetParameter(ParameterUseQuality);
			}
			set
			{
				SetParameter(ParameterUseQuality, value);
			}
		}

		/// <summary>
		/// The getter needs a boxed byte, so values are limited to 0 through 255.
		/// </summary>
		public byte QualityThreshold
		{
			get
			{
				return (byte)GetParameter(ParameterQualityThreshold);
			}
			set
			{
				SetParameter(ParameterQualityThreshold, value);
			}
		}

		/// <summary>
		/// The getter needs a boxed int; the setter boxes the int it is given.
		/// </summary>
		public int GeneralizationThreshold
		{
			get
			{
				return (int)GetParameter(ParameterGeneralizationThreshold);
			}
			set
			{
				SetParameter(ParameterGeneralizationThreshold, value);
			}
		}

		/// <summary>
		/// The getter needs a boxed byte, so the stored value lies in 0 through 255.
		/// </summary>
		public byte GeneralizationMaximalRotation
		{
			get
			{
				return (byte)GetParameter(ParameterGeneralizationMaximalRotation);
			}
			set
			{
				SetParameter(ParameterGeneralizationMaximalRotation, value);
			}
		}
	}
}
