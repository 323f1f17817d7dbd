using System;
using System.Runtime.InteropServices;

namespace Neurotec.Biometrics
{
	/// <summary>
	/// Implements a matcher that can match a fingerprint with another fingerprint.
	/// </summary>
	public class VFMatcher : NObject
	{
		#region Public constants

		/// <summary>
		/// Name of DLL.
		/// </summary>
		public const string DllName = "VFMatcher.dll";

		#region Parameters

		// Identification
		public const UInt16 ParameterName = 10;
		public const UInt16 ParameterVersionHigh = 11;
		public const UInt16 ParameterVersionLow = 12;
		public const UInt16 ParameterCopyright = 13;

		// Properties
		public const UInt16 ParameterMatchingThreshold = 200;
		/// <summary>
		/// Uses id 201 here, while the extractor's generalization rotation parameter is 301.
		/// </summary>
		public const UInt16 ParameterMaximalRotation = 201;
		public const UInt16 ParameterMode = 1000;
		/// <summary>
		/// The same numbers as the VFExtractor mode constants.
		/// </summary>
		public const UInt32 ModeGeneral = 0;
		public const UInt32 ModeDigitalPersonaUareU = 100;
		public const UInt32 ModeBiometrikaFX2000 = 200;
		public const UInt32 ModeBiometrikaFX3000 = 201;
		public const UInt32 ModeKeytronicSecureDesktop = 300;
		public const UInt32 ModeIdentixTouchView = 400;
		public const UInt32 ModeIdentixDfr2090 = 401;
		public const UInt32 ModePreciseBiometrics100CS = 500;
		public const UInt32 ModeUpekTouchChip = 600;
		public const UInt32 ModeIdenticatorTechnologyDF90 = 700;
		public const UInt32 ModeAuthentecAFS2 = 800;
		public const UInt32 ModeAuthentecAes4000 = 810;
		public const UInt32 ModeAuthentecAes2501B = 811;
		public const UInt32 ModeAtmelFingerchip = 900;
		public const UInt32 ModeBmfBlp100 = 1000;
		public const UInt32 ModeSecugenHamster = 1100;
		public const UInt32 ModeEthentica = 1200;
		public const UInt32 ModeCrossMatchVerifier300 = 1300;
		public const UInt32 ModeNitgenFingkeyHamster = 1400;
		public const UInt32 ModeTestechBioI = 1500;
		public const UInt32 ModeDigentIzzix = 1600;
		public const UInt32 ModeStartekFM200 = 1700;
		public const UInt32 ModeFujitsuMbf200 = 1800;
		public const UInt32 ModeFutronicFS80 = 1900;
		public const UInt32 ModeLighTuningLttC500 = 2000;
		public const UInt32 ModeTacomaCmos = 2100;

		#endregion

		#endregion

		#region Imports

		/// <summary>
		/// CharSet.Unicode marshals any strings in NLibraryInfo as UTF-16.
		/// </summary>
		[DllImport(DllName, CharSet = CharSet.Unicode)]
		private static extern int VfmGetInfo(NLibraryInfo value);

		[DllImport(DllName)]
		private static extern bool VfmIsRegistered();

		[DllImport(DllName)]
		private static extern int VfmCopyParameters(IntPtr hDstMatcher, IntPtr hSrcMatcher);

		[DllImport(DllName)]
		private static extern int VfmCreate(out IntPtr hMatcher);

		[DllImport(DllName)]
		private static extern void VfmFree(IntPtr hMatcher);

		[DllImport(DllName)]
		private static extern int VfmReset(IntPtr hMatcher);

		/// <summary>
		/// The IntPtr form is called with IntPtr.Zero when no match details are wanted; the out
		/// form below receives a details pointer.
		/// </summary>
		[DllImport(DllName)]
		private static extern int VfmVerify(IntPtr hMatcher, IntPtr template1, UIntPtr template1Size, IntPtr template2, UIntPtr template2Size, IntPtr ppMatchDetails, out int score);
		[DllImport(DllName)]
		private static extern int VfmVerify(IntPtr hMatcher, IntPtr template1, UIntPtr template1Size, IntPtr template2, UIntPtr template2Size, out IntPtr pMatchDetails, out int score);

		/// <summary>
		/// Like VfmVerify, this import has a form that takes IntPtr.Zero for no details and a form
		/// with an out pointer.
		/// </summary>
		[DllImport(DllName)]
		private static extern int VfmIdentifyStart(IntPtr hMatcher, IntPtr templ, UIntPtr templSize, IntPtr ppMatchDetails);
		[DllImport(DllName)]
		private static extern int VfmIdentifyStart(IntPtr hMatcher, IntPtr templ, UIntPtr templSize, out IntPtr pMatchDetails);

		/// <summary>
		/// pMatchDetails is an existing details pointer that is passed in, not returned, so the
		/// native side fills the object created by IdentifyStart.
		/// </summary>
		[DllImport(DllName)]
		private static extern int VfmIdentifyNext(IntPtr hMatcher, IntPtr templ, UIntPtr templSize, IntPtr pMatchDetails, out int score);

		[DllImport(DllName)]
		private static extern int VfmIdentifyEnd(IntPtr hMatcher);

		[DllImport(DllName, CharSet = CharSet.Unicode)]
		private static extern int VfmGetParameter(IntPtr hMatcher, UInt32 parameterId, IntPtr pValue);

		[DllImport(DllName, CharSet = CharSet.Unicode)]
		private static extern int VfmSetParameter(IntPtr hMatcher, UInt32 parameterId, IntPtr pValue);

		#endregion

		/// <summary>
		/// Static fields keep the delegates reachable for as long as the type is loaded.
		/// </summary>
		protected static readonly NGetParameter getParameter = new NGetParameter(VfmGetParameter);
		protected static readonly NSetParameter setParameter = new NSetParameter(VfmSetParameter);

		/// <summary>
		/// Runs before NObject's constructor, so base receives a handle that has already been
		/// created.
		/// </summary>
		private static IntPtr Create()
		{
			IntPtr handle;
			NResult.Check(VfmCreate(out handle));
			return handle;
		}

		#region Static methods

		/// <summary>
		/// Gets information about native module.
		/// </summary>
		/// <remarks>Requires no license.</remarks>
		/// <returns>An <see cref="NLibraryInfo"/> object that contains information on native module.</returns>
		public static NLibraryInfo GetInfo()
		{
			return NLibraryInfo.Retrieve(VfmGetInfo);
		}

		/// <summary>
		/// Copies SDK properties from one <b>VFMatcher</b> to another.
		/// </summary>
		/// <remarks>Parameters such as licenses are not copied. Your application may also want to license <b>VFMatcher</b>
		/// instances before calling <see cref="CopyParameters"/></remarks>
		/// <param name="sourceMatcher">A <see cref="VFMatcher"/> object to copy properties from.</param>
		/// <param name="destinationMatcher">A <see cref="VFMatcher"/> object to copy properties to.</param>
		/// <exception cref="ArgumentNullException"><paramref name="sourceMatcher"/> or <paramref name="destinationMatcher"/> is <B>null</B>.</exception>
		/// <exception cref="ObjectDisposedException"><paramref name="sourceMatcher"/> or <paramref name="destinationMatcher"/> is disposed.</exception>
		public static void CopyParameters(VFMatcher sourceMatcher, VFMatcher destinationMatcher)
		{
			if (sourceMatcher == null) throw new ArgumentNullException("sourceMatcher");
			if (destinationMatcher == null) throw new ArgumentNullException("destinationMatcher");

			// The native call takes the destination first and the source second.
			NResult.Check(VfmCopyParameters(destinationMatcher.Handle, sourceMatcher.Handle));
			GC.KeepAlive(sourceMatcher);
			GC.KeepAlive(destinationMatcher);
		}

		/// <summary>
		/// Retrieves the value of one of verifier's static parameters.
		/// </summary>
		/// <param name="parameterId">The specified parameter to retrieve.</param>
		/// <returns>An object containing the current value of the specific parameter.</returns>
		/// <exception cref="SelectorException"><paramref name="parameterId"/> is not present.</exception>
		/// <exception cref="ParameterNameNotFoundException"><paramref name="parameterId"/> is not an meaningful <b>VFMatcher</b> parameter.</exception>
		/// <remarks>Requires no license.</remarks>
		public static object GetStaticParameter(UInt16 parameterId)
		{
			return NParameters.GetValue(IntPtr.Zero, parameterId, getParameter);
		}

		/// <summary>
		/// Sets the value of one of verifier's static parameters.
		/// </summary>
		/// <param name="parameterId">The specified parameter to set.</param>
		/// <param name="value">An object containing the new value to set on the specified parameter.</param>
		/// <exception cref="SelectorException"><paramref name="parameterId"/> is not present.</exception>
		/// <exception cref="ParameterNameNotFoundException"><paramref name="parameterId"/> is not an meaningful <b>VFMatcher</b> parameter.</exception>
		/// <remarks>Requires no license.</remarks>
		public static void SetStaticParameter(UInt16 parameterId, object value)
		{
			NParameters.SetValue(IntPtr.Zero, parameterId, value, getParameter, setParameter);
		}

		#endregion

		#region Public static properties

		/// <summary>
		/// Gets a value indicating whether <b>VFMatcher</b> has a valid license.
		/// </summary>
		/// <returns><b>true</b> if valid licence exists; otherwise, <b>false</b>.</returns>
		public static bool IsRegistered { get { return VfmIsRegistered(); } }

		#endregion

		#region Public constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <remarks>Requires no license.</remarks>
		public VFMatcher()
			: base(Create(), true)
		{
		}

		#endregion

		#region Protected Methods

		protected override void FreeHandle(IntPtr handle)
		{
			// VfmFree returns void, so there is no result to check here.
			VfmFree(handle);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Resets an instance's state.
		/// </summary>
		public void Reset()
		{
			NResult.Check(VfmReset(Handle));
			GC.KeepAlive(this);
		}

		public int Verify(IntPtr template1, int template1Size, IntPtr template2, int template2Size)
		{
			// Negative sizes are rejected because the uint cast would turn -1 into 4294967295.
			if (template1Size < 0) throw new ArgumentOutOfRangeException("template1Size", "template1Size is less than zero");
			if (template2Size < 0) throw new ArgumentOutOfRangeException("template2Size", "template2Size is less than zero");

			int score;
			// IntPtr.Zero for the details argument asks for the score only.
			NResult.Check(VfmVerify(Handle, template1, new UIntPtr((uint)template1Size), template2, new UIntPtr((uint)template2Size),
				IntPtr.Zero, out score));
			GC.KeepAlive(this);
			return score;
		}

		public int Verify(IntPtr template1, int template1Size, IntPtr template2, int template2Size, out VfmMatchDetails matchDetails)
		{
			if (template1Size < 0) throw new ArgumentOutOfRangeException("template1Size", "template1Size is less than zero");
			if (template2Size < 0) throw new ArgumentOutOfRangeException("template2Size", "template2Size is less than zero");

			IntPtr pMatchDetails;
			int score;
			NResult.Check(VfmVerify(Handle, template1, new UIntPtr((uint)template1Size), template2, new UIntPtr((uint)template2Size),
				out pMatchDetails, out score));
			GC.KeepAlive(this);
			// The details wrapper is created with ownsData true, so it frees the pointer through
			// VfmMatchDetailsFree.
			matchDetails = new VfmMatchDetails(pMatchDetails, true);
			return score;
		}

		public int Verify(byte[] template1, byte[] template2)
		{
			if (template1 == null) throw new ArgumentNullException("template1");
			if (template2 == null) throw new ArgumentNullException("template2");

			// Both arrays stay pinned for the whole native call and are unpinned in finally.
			GCHandle gcTemplate1 = GCHandle.Alloc(template1, GCHandleType.Pinned);
			GCHandle gcTemplate2 = GCHandle.Alloc(template2, GCHandleType.Pinned);

			try
			{
				return Verify(gcTemplate1.AddrOfPinnedObject(), template1.Length, gcTemplate2.AddrOfPinnedObject(), template2.Length);
			}
			finally
			{
				gcTemplate1.Free();
				gcTemplate2.Free();
			}
		}

		public int Verify(byte[] template1, byte[] template2, out VfmMatchDetails matchDetails)
		{
			if (template1 == null) throw new ArgumentNullException("template1");
			if (template2 == null) throw new ArgumentNullException("template2");

			GCHandle gcTemplate1 = GCHandle.Alloc(template1, GCHandleType.Pinned);
			GCHandle gcTemplate2 = GCHandle.Alloc(template2, GCHandleType.Pinned);

			try
			{
				return Verify(gcTemplate1.AddrOfPinnedObject(), template1.Length, gcTemplate2.AddrOfPinnedObject(), template2.Length, out matchDetails);
			}
			finally
			{
				gcTemplate1.Free();
				gcTemplate2.Free();
			}
		}

		public void IdentifyStart(IntPtr template, int templateSize)
		{
			if (templateSize < 0) throw new ArgumentOutOfRangeException("templateSize", "templateSize is less than zero");

			// IntPtr.Zero asks for no match details for this identification sequence.
			NResult.Check(VfmIdentifyStart(Handle, template, new UIntPtr((uint)templateSize), IntPtr.Zero));
			GC.KeepAlive(this);
		}

		public void IdentifyStart(IntPtr template, int templateSize, out VfmMatchDetails matchDetails)
		{
			if (templateSize < 0) throw new ArgumentOutOfRangeException("templateSize", "templateSize is less than zero");

			IntPtr pMatchDetails;
			NResult.Check(VfmIdentifyStart(Handle, template, new UIntPtr((uint)templateSize), out pMatchDetails));
			GC.KeepAlive(this);
			// The returned details object owns the native pointer; pass it to IdentifyNext so its
			// data is refilled for each candidate.
			matchDetails = new VfmMatchDetails(pMatchDetails, true);
		}

		public void IdentifyStart(byte[] template)
		{
			if (template == null) throw new ArgumentNullException("template");

			GCHandle gcTemplate = GCHandle.Alloc(template, GCHandleType.Pinned);

			try
			{
				IdentifyStart(gcTemplate.AddrOfPinnedObject(), template.Length);
			}
			finally
			{
				gcTemplate.Free();
			}
		}

		public void IdentifyStart(byte[] template, out VfmMatchDetails matchDetails)
		{
			if (template == null) throw new ArgumentNullException("template");

			GCHandle gcTemplate = GCHandle.Alloc(template, GCHandleType.Pinned);

			try
			{
				IdentifyStart(gcTemplate.AddrOfPinnedObject(), template.Length, out matchDetails);
			}
			finally
			{
				gcTemplate.Free();
			}
		}

		public int IdentifyNext(IntPtr template, int templateSize)
		{
			// Passing null sends IntPtr.Zero, so no details are written.
			return IdentifyNext(template, templateSize, null);
		}

		public int IdentifyNext(IntPtr template, int templateSize, VfmMatchDetails matchDetails)
		{
			if (templateSize < 0) throw new ArgumentOutOfRangeException("templateSize", "templateSize is less than zero");

			int score;
			// The native side writes into the existing details memory through PData instead of
			// allocating a new object.
			NResult.Check(VfmIdentifyNext(Handle, template, new UIntPtr((uint)templateSize),
				matchDetails == null ? IntPtr.Zero : matchDetails.PData, out score));
			GC.KeepAlive(this);

			// Without Update the managed copy would keep the values from the previous match.
			if (matchDetails != null) matchDetails.Update();
			return score;
		}

		public int IdentifyNext(byte[] template)
		{
			return IdentifyNext(template, null);
		}

		public int IdentifyNext(byte[] template, VfmMatchDetails matchDetails)
		{
			if (template == null) throw new ArgumentNullException("template");

			GCHandle gcTemplate = GCHandle.Alloc(template, GCHandleType.Pinned);

			try
			{
				return IdentifyNext(gcTemplate.AddrOfPinnedObject(), template.Length, matchDetails);
			}
			finally
			{
				gcTemplate.Free();
			}
		}

		public void IdentifyEnd()
		{
			// Each call passes this matcher's handle, so the Start, Next and End calls of one
			// sequence must go to the same instance.
			NResult.Check(VfmIdentifyEnd(Handle));
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Retrieves the value of one of verifier's current parameters.
		/// </summary>
		/// <param name="parameterId">The specified parameter to retrieve.</param>
		/// <returns>An object containing the current value of the specific parameter.</returns>
		/// <exception cref="SelectorException"><paramref name="parameterId"/> is not present.</exception>
		/// <exception cref="ParameterNameNotFoundException"><paramref name="parameterId"/> is not an meaningful <b>VFMatcher</b> parameter.</exception>
		/// <remarks>Requires no license.</remarks>
		public object GetParameter(UInt16 parameterId)
		{
			object value = NParameters.GetValue(Handle, parameterId, getParameter);
			GC.KeepAlive(this);
			return value;
		}

		/// <summary>
		/// Sets the value of one of verifier's current parameters.
		/// </summary>
		/// <param name="parameterId">The specified parameter to set.</param>
		/// <param name="value">An object containing the new value to set on the specified parameter.</param>
		/// <exception cref="SelectorException"><paramref name="parameterId"/> is not present.</exception>
		/// <exception cref="ParameterNameNotFoundException"><paramref name="parameterId"/> is not an meaningful <b>VFMatcher</b> parameter.</exception>
		/// <exception cref="InvalidCastException"><paramref name="value"/> cannot be cast to type of <paramref name="parameterId"/></exception>
		/// <exception cref="FormatException"><paramref name="value"/> does not contain valid data.</exception>
		public void SetParameter(UInt16 parameterId, object value)
		{
			NParameters.SetValue(Handle, parameterId, value, getParameter, setParameter);
			GC.KeepAlive(this);
		}

		#endregion

		#region Public instance properties

		/// <summary>
		/// Gets high threshold, that is still considered to be "false" (see <b>Remarks</b>).
		/// </summary>
		/// <remarks>Increase it if you need fewer false match.</remarks>
		/// <returns>A score indicating the minimum match result required to assume the template are from matching fingers.</returns>
		/// <remarks>Requires no license.</remarks>
		public int MatchingThreshold
		{
			// Unboxing to int works only while GetParameter returns a boxed int for this
			// parameter.
			get { return (int)GetParameter(ParameterMatchingThreshold); }
			set { SetParameter(ParameterMatchingThreshold, value); }
		}

		/// <summary>
		/// Gets value that indicates how much a fingerprints may be rotated
		/// one relatively to another to be verified as the same fingerprint. This value can be changed.
		/// If it set to <b>255</b> then algorithm will detect and allow any angle of the rotation. If
		/// it is equal to <b>128</b>, then maximal rotation will be 180 degree.
		/// </summary>
		/// <returns>A value that indicates how much a fingerprints may be rotated.</returns>
		/// <remarks>Requires no license.</remarks>
		public byte MaximalRotation
		{
			get { return (byte)GetParameter(ParameterMaximalRotation); }
			set { SetParameter(ParameterMaximalRotation, value); }
		}

		/// <summary>
		/// Gets mode of match algorithm.
		/// </summary>
		/// <returns>Mode of match algorithm.</returns>
		/// <remarks>Requires no license.</remarks>
		public UInt32 Mode
		{
			get { return (UInt32)GetParameter(ParameterMode); }
			set { SetParameter(ParameterMode, value); }
		}

		#endregion
	}

	/// <summary>
	/// Contains information about VFMatcher match operations.
	/// </summary>
	public class VfmMatchDetails : NInfoObject
	{
		#region Imports

		/// <summary>
		/// Uses VFMatcher.DllName, so these functions load from the same library as the matcher.
		/// </summary>
		[DllImport(VFMatcher.DllName)]
		private static extern int VfmMatchDetailsDeserialize(IntPtr buffer, UIntPtr bufferLength, out IntPtr pMatchDetails);

		[DllImport(VFMatcher.DllName)]
		private static extern void VfmMatchDetailsFree(IntPtr pMatchDetails);

		[DllImport(VFMatcher.DllName)]
		private static extern int VfmMatchDetailsSerialize(IntPtr pMatchDetails, out IntPtr buffer, out UIntPtr bufferLength);

		#endregion

		public static VfmMatchDetails Deserialize(IntPtr buffer, int bufferLength)
		{
			if (bufferLength < 0) throw new ArgumentOutOfRangeException("bufferLength", "bufferLength is less than zero");

			IntPtr pMatchDetails;
			// The returned object owns the deserialized pointer and frees it through
			// VfmMatchDetailsFree.
			NResult.Check(VfmMatchDetailsDeserialize(buffer, new UIntPtr((uint)bufferLength), out pMatchDetails));
			return new VfmMatchDetails(pMatchDetails, true);
		}

		public static VfmMatchDetails Deserialize(byte[] buffer)
		{
			if (buffer == null) throw new ArgumentNullException("buffer");

			// Pinned only for the duration of deserialization.
			GCHandle gcBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);

			try
			{
				return Deserialize(gcBuffer.AddrOfPinnedObject(), buffer.Length);
			}
			finally
			{
				gcBuffer.Free();
			}
		}

		#region VfmMatchDetails data

		/// <summary>
		/// With sequential layout, reordering or retyping these fields changes the marshalled
		/// layout, so they have to stay in step with the native structure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		protected sealed class MatchDetailsData
		{
			internal Int32 Score = 0;
			internal Int32 CenterX = 0;
			internal Int32 CenterY = 0;
			/// <summary>
			/// A raw angle in 256 steps per full turn; the Rotation property scales it by π/128, so
			/// 64 reads as π/2 and 128 as π.
			/// </summary>
			internal byte Rotation = 0;
			internal Int32 TranslationX = 0;
			internal Int32 TranslationY = 0;
			internal Int32 MatedMinutiaCount = 0;
			internal IntPtr MatedMinutiae = IntPtr.Zero;
		}

		#endregion

		/// <summary>
		/// Starts out empty; Update fills it from native memory.
		/// </summary>
		private MatchDetailsData data = new MatchDetailsData();

		#region Internal constructors

		/// <summary>
		/// Creates instance using pointer to external VfmMatchDetails and indication whether to take the ownership.
		/// </summary>
		/// <param name="pData">The pointer to the external VfmMatchDetails object</param>
		/// <param name="ownsData">
		/// If <b>true</b> - <term>VfmMatchDetails</term> object will own the pointer and will be responsible for
		/// freeing it. In that case it is freed with following call: <b>VfmMatchDetailsFree</b>.
		/// </param>
		protected internal VfmMatchDetails(IntPtr pData, bool ownsData)
			: base(pData, ownsData)
		{
			// Filled right away, so the properties are valid as soon as the object is constructed.
			Update();
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Exposed internally so that IdentifyNext can pass the same native memory back to the
		/// matcher.
		/// </summary>
		internal IntPtr PData { get { return base.PData; } }

		protected override void FreeData(IntPtr pData)
		{
			VfmMatchDetailsFree(pData);
		}

		protected override void ResetData()
		{
			// Drops the managed copy when the native data is reset.
			data = null;
		}

		protected internal void Update()
		{
			base.UpdateData(data);
		}

		#endregion

		#region Protected instance properties

		protected MatchDetailsData Data
		{
			get
			{
				// Check runs before every property read, so every property goes through this
				// guard.
				Check();
				return data;
			}
		}

		#endregion

		public byte[] Serialize()
		{
			IntPtr buffer;
			UIntPtr bufferLength;
			// The native side allocates buffer; it is released with NCore.Free in finally, even if
			// copying it out throws.
			NResult.Check(VfmMatchDetailsSerialize(PData, out buffer, out bufferLength));
			GC.KeepAlive(this);

			try
			{
				// ToUInt32 throws OverflowException in a 64-bit process if the length is above
				// uint.MaxValue.
				return NCore.PtrToArray(buffer, (int)bufferLength.ToUInt32());
			}
			finally
			{
				NCore.Free(buffer);
			}
		}

		#region Public instance properties

		/// <summary>
		/// The match score calculated at the match. 
		/// </summary>
		public int Score { get { return Data.Score; } }

		/// <summary>
		/// The X-coordinate of the rotation center for the templates.
		/// </summary>
		public int CenterX { get { return Data.CenterX; } }

		/// <summary>
		/// The Y-coordinate of the rotation center for the templates.
		/// </summary>
		public int CenterY { get { return Data.CenterY; } }

		/// <summary>
		/// Raw rotation value calculated at the match.
		/// </summary>
		public byte RawRotation { get { return Data.Rotation; } }

		/// <summary>
		/// Rotation value calculated at the match in radians.
		/// </summary>
		public double Rotation { get { return Data.Rotation * Math.PI / 128.0; }}

		/// <summary>
		/// The translation in X-axis that was used for matching.
		/// </summary>
		public int TranslationX { get { return Data.TranslationX; } }

		/// <summary>
		/// The translation in Y-axis that was used for matching.
		/// </summary>
		public int TranslationY { get { return Data.TranslationY; } }

		/// <summary>
		/// An array containing indexes of minutiae of first and second fingerprints that were mated at the matching.
		/// </summary>
		/// <returns>Array containing indexes of minutiae</returns>
		/// <remarks>This property can be used to draw all mated minutiae.</remarks>
		public NIndexPair[] MatedMinutiae
		{
			get
			{
				// A count of -1 marks that there is no mated-minutia list and returns null; any
				// other count, including 0, is read from MatedMinutiae.
				if (Data.MatedMinutiaCount != -1)
				{
					// Builds a new managed array on every read.
					return (NIndexPair[])NCore.PtrToStructureArray(Data.MatedMinutiae, (uint)Data.MatedMinutiaCount, typeof(NIndexPair));
				}

				return null;
			}
		}

		#endregion
	}
}
