/*
 * Loads the native library that matches the process bitness when the class is first touched, and
 * exposes its exports as Cdecl delegates that are resolved only when asked for. Each IEngine_
 * property getter checks its private cache field and, when that is null, calls LoadProcedure,
 * which looks the export up by name with GetProcAddress and wraps the address with
 * Marshal.GetDelegateForFunctionPointer. The module handle, the unloaded flag and the cache fields
 * are static state shared by every caller in the process. UnloadLibrary frees the module, sets the
 * flag and empties the caches, so the next property read reloads the library and resolves the
 * export again. A library or export that cannot be found surfaces as an IEngineException with the
 * MissingDll code.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Fenlaza.IEngine
{
    /// <summary>
    /// Minutiae structure pointer
    /// </summary>
    /// <see cref="Fenlaza.IEngine.Minutiae"/>
    using IE_MINUTIAE_PTR = IntPtr;

    /// <summary>
    /// Critical Point structure pointer
    /// </summary>
    /// <see cref="Fenlaza.IEngine.CriticalPoint"/>
    using IE_CRITICALPOINT_PTR = IntPtr;

    /// <summary>
    /// Collection structure pointer
    /// </summary>
    using IE_PROXIMITY_COLLECTION_PTR = IntPtr;

    /// <summary>
    /// void pointer
    /// </summary>
    using IE_BUFFER_PTR = IntPtr;

    /// <summary>
    /// C# representation of functions in IDKit.dll
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1060:Move P/Invokes to native methods class", Justification = "This is a IDKit wrapper - this functions doesn't need to be in additional class")]
    [SuppressMessage("Microsoft.Design", "CA1401:PInvokes should not be visible", Justification = "This is a IDKit wrapper")]
    [SuppressMessage("Microsoft.Design", "CA1038:EnumeratorsShouldBeStronglyTyped", Justification = "This is a IDKit wrapper")]
    [SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly", Justification = "This is a IDKit wrapper")]
    [SuppressMessage("Microsoft.Naming", "CA1707", Justification = "This is a IDKit wrapper")]
    [SuppressMessage("Microsoft.Naming", "CA1709", Justification = "This is a IDKit wrapper")]
    [SuppressMessage("Microsoft.Naming", "CA2204", Justification = "This is a IDKit wrapper")]


    class Dll
    {
        /// <summary>
        /// IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so a 64-bit host asks for
        /// IDKit64.dll and a 32-bit host for IDKit.dll; a native library can only be loaded into a
        /// process of the same bitness. This field must stay above IDKitDll, because static field
        /// initializers run in textual order and the LoadLibrary call below would otherwise receive
        /// null.
        /// </summary>
        private static string DllName = (8 == IntPtr.Size) ? "IDKit64.dll" : "IDKit.dll";
        /// <summary>
        /// Runs once during type initialization, that is, on the first access to any member of Dll.
        /// LoadLibrary returns IntPtr.Zero instead of throwing when the file cannot be found or
        /// loaded, so a missing library does not fail here; the failure is reported by
        /// LoadProcedure when the first export is requested. The handle is later replaced by
        /// UnloadLibrary and by the reload path in LoadProcedure.
        /// </summary>
        private static IntPtr IDKitDll = LoadLibrary(DllName);

        /// <summary>
        /// With the default DllImport CharSet, which is Ansi, the string is converted to ANSI and
        /// the call binds to LoadLibraryA. Each successful call raises the module's reference count
        /// by one, and the FreeLibrary call in UnloadLibrary lowers it again.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string dllname);
        /// <summary>
        /// Lowers the module's reference count; Windows unmaps the library only when that count
        /// reaches zero, so if other code in the process also loaded it, the module stays mapped
        /// after this call. The Win32 BOOL result is marshaled to bool, and false means the call
        /// failed.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr module);
        /// <summary>
        /// GetProcAddress exists only in an ANSI form, so the name is marshaled as Ansi.
        /// BestFitMapping = false together with ThrowOnUnmappableChar = true makes a name
        /// containing characters with no ANSI equivalent throw, instead of being silently mapped to
        /// a lookalike character that would name a different export.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procname);

        /// <summary>
        /// Tells apart the two ways IDKitDll can be IntPtr.Zero: false after a failed initial load,
        /// true after UnloadLibrary. LoadProcedure reloads the library only in the second case, so
        /// a library that was never found keeps failing with MissingDll rather than being searched
        /// for again on every lookup.
        /// </summary>
        private static bool unloaded = false;

        /// <summary>
        /// Resolves one export by name and returns it as a delegate of type T; each IEngine_
        /// property getter calls it when its cache field is null. T is one of the delegate types
        /// declared in this class, whose UnmanagedFunctionPointer attribute tells the marshaler to
        /// use the Cdecl convention when calling through the returned delegate. Failures throw
        /// IEngineException with IEngineExceptionCode.MissingDll, and because the getter's
        /// assignment never happens, the cache field stays null and the next read tries again.
        /// </summary>
        private static T LoadProcedure<T>(string name) where T : class
        {
            // A zero handle means either the initial LoadLibrary failed or UnloadLibrary has run;
            // the unloaded flag decides which branch applies.
            if (IntPtr.Zero == IDKitDll)
            {
                if (unloaded)
                {
                    // Reached only after an explicit UnloadLibrary, so an export requested after
                    // unloading is resolved against a freshly mapped module rather than the
                    // released one.
                    IDKitDll = LoadLibrary(DllName);
                    unloaded = false;
                }
                else
                {
                    // Reached when the library was never loaded; the message names the
                    // bitness-specific file chosen for DllName, for example IDKit64.dll in a
                    // 64-bit process.
                    string details = string.Format("{0} not found", DllName);
                    throw new IEngineException(details, IEngineExceptionCode.MissingDll);
                }
            }

            // Looks the export up by its exact name. Each property passes the export name as a
            // string literal, so a misspelled literal shows up here as a zero address rather than
            // as a compile error.
            IntPtr addr = Dll.GetProcAddress(IDKitDll, name);
            // Zero means the loaded file does not export that name; the exception is thrown before
            // any delegate is created, so nothing is cached for that export.
            if (addr == IntPtr.Zero)
            {
                string details = string.Format("Entry point {0} not found in {1}", name, DllName);
                throw new IEngineException(details, IEngineExceptionCode.MissingDll);
            }
            else
            {
                // Wraps the raw address in a delegate of type T. The calling convention comes from
                // T's UnmanagedFunctionPointer attribute; calling a Cdecl export through a
                // delegate marked with another convention would unbalance the stack in a 32-bit
                // process. The delegate holds only the address, so it stops being usable once the
                // module is unmapped, which is why UnloadLibrary drops the cached ones.
                return Marshal.GetDelegateForFunctionPointer(addr, typeof(T)) as T;
            }
        }



        /// <summary>
        /// Releases the library and forgets the resolved exports so the class can be used again
        /// afterwards: the next IEngine_ property read reloads the library through LoadProcedure.
        /// It returns 0 whenever it returns normally; failure is reported only through the
        /// exception. Delegates that callers copied out of the properties before this call are not
        /// reached by the reset below and still refer to addresses in the released module.
        /// </summary>
        internal static int UnloadLibrary()
        {
            // FreeLibrary runs first and the state below changes only if it succeeds, so when it
            // fails the handle, the flag and the cached delegates are all left as they were.
            bool result = FreeLibrary(IDKitDll);
            if (!result)
            {
                string details = String.Format("Unload library ({0}) error.", DllName);
                throw new IEngineException(details, IEngineExceptionCode.MissingDll);
            }

            // Setting unloaded makes the zero handle below read as unloaded on purpose, so
            // LoadProcedure reloads the library instead of throwing MissingDll.
            unloaded = true;
            IDKitDll = IntPtr.Zero;

            // Each cached delegate holds an address inside the released module, which may no
            // longer be mapped. Setting the caches to null sends every property getter back
            // through LoadProcedure, which reloads the library and resolves fresh addresses. A
            // cache field added to the class but not reset in this list would keep its old
            // delegate after an unload.
            InitModuleRef = null;
            InitClientRef = null;
            InitWithLicenseRef = null;
            TerminateModuleRef = null;

            InitUserRef = null;
            FreeUserRef = null;
            ClearUserRef = null;
            CopyUserRef = null;

            AddFingerprintRef = null;
            AddFingerprintRAWRef = null;
            AddFingerprintFromUserRef = null;

            SetFingerprintRef = null;
            SetFingerprintRAWRef = null;
            SetFingerprintFromUserRef = null;

            RemoveFingerprintRef = null;
            SetFingerPositionRef = null;
            SetCustomDataRef = null;

            GetFingerprintCountRef = null;
            GetFingerPositionRef = null;
            GetFingerprintImageRef = null;
            GetMinutiaePointsRef = null;
            GetDeltasAndCoresRef = null;
            GetMinutiaeImageRef = null;
            GetFingerprintQualityRef = null;
            GetCustomDataRef = null;

            ExportUserTemplateRef = null;
            ImportUserTemplateRef = null;
            ExportCompactTemplateRef = null;
            ImportCompactTemplateRef = null;

            SerializeUserRef = null;
            DeserializeUserRef = null;
            AttachFingerprintImageRef = null;
            SetStringTagRef = null;
            GetStringTagRef = null;
            ClearTagRef = null;
            HasTagRef = null;
            SetIntTagRef = null;
            GetIntTagRef = null;
            GetTagCountRef = null;
            GetTagNameRef = null;

            InitCollectionRef = null;
            FreeCollectionRef = null;
            GetCollectionSizeRef = null;
            GetCollectionIDsRef = null;

            ConvertBmp2RawImageRef = null;
            ConvertRawImage2BmpRef = null;
            ConvertImageRef = null;

            SaveMinutiaeImageRef = null;

            InitConnectionRef = null;
            SelectConnectionRef = null;
            CloseConnectionRef = null;
            ConnectRef = null;

            ClearDatabaseRef = null;
            GetUserCountRef = null;
            GetMemoryUsageRef = null;
            GetUserLimitRef = null;
            GetUserIDsRef = null;
            GetAllUserIDsRef = null;
            GetUserIDsByQueryRef = null;
            GetUserRef = null;
            RegisterUserRef = null;
            RegisterUserAsRef = null;
            UpdateUserRef = null;
            RemoveUserRef = null;

            FindUserRef = null;
            FindUserInSelectionRef = null;
            FindUserInMemoryRef = null;
            FindUserByQueryRef = null;
            FindFingerprintRef = null;
            FindFingerprintInSelectionRef = null;
            FindFingerprintInMemoryRef = null;
            FindFingerprintByQueryRef = null;

            MatchUserRef = null;
            MatchUsersRef = null;
            MatchFingerprintRef = null;
            MatchFingerprintsRef = null;

            GetParameterRef = null;
            SetParameterRef = null;
            SetCryptKeyRef = null;

            GetVersionInfoRef = null;
            GetErrorMsgRef = null;
            GetProductStringRef = null;
            GetServiceStateRef = null;
            SetLogFileRef = null;

            GetHardwareIdRef = null;
            GetLicenseInformationRef = null;
            GetFingerprintClassRef = null;
            GetFingerprintPresenceRef = null;

            // The cache behind IEngine_UserExists is named UserExistRef, so that is the name reset
            // here.
            UserExistRef = null;
            GetUserIfExistsRef = null;
            FingeprintImageExistsRef = null;

            MatchUserExRef = null;
            MatchUsersExRef = null;
            MatchUsersModalitiesRef = null;
            MatchFingerprints_transformationRef = null;

            AddFaceRef = null;
            AddFaceRAWRef = null;
            AddFaceTemplateRef = null;
            SetFaceRef = null;
            SetFaceRAWRef = null;
            SetFaceTemplateRef = null;
            RemoveFaceRef = null;
            GetFaceCountRef = null;
            GetFaceQualityRef = null;
            GetFaceTemplateRef = null;
            MatchFaceRef = null;
            MatchFacesRef = null;

            AddLargePrintRef = null;
            AddLargePrintRAWRef = null;
            AddLargePrintTemplateRef = null;
            SetLargePrintRef = null;
            SetLargePrintRAWRef = null;
            SetLargePrintTemplateRef = null;
            SetLargePrintPositionRef = null;
            RemoveLargePrintRef = null;
            GetLargePrintCountRef = null;
            GetLargePrintPositionRef = null;
            GetLargePrintQualityRef = null;
            GetLargePrintTemplateRef = null;
            MatchLargePrintRef = null;
            MatchLargePrintsRef = null;

            AddIrisRef = null;
            AddIrisRAWRef = null;
            AddIrisTemplateRef = null;
            SetIrisRef = null;
            SetIrisRAWRef = null;
            SetIrisTemplateRef = null;
            SetIrisPositionRef = null;
            RemoveIrisRef = null;
            GetIrisCountRef = null;
            GetIrisPositionRef = null;
            GetIrisQualityRef = null;
            GetIrisTemplateRef = null;
            MatchIrisRef = null;
            MatchIrisesRef = null;

            return 0;
        }

        /// <summary>
        /// Parameter names play no part in marshaling, only their order and types, so this delegate
        /// and each one below has to follow the native parameter order exactly, and the Cdecl
        /// attribute has to match how the export was built. This one takes no arguments and yields
        /// an int.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int InitModuleDelegate();
        /// <summary>
        /// Cache for the resolved export: null until the first read of the property below, and null
        /// again after UnloadLibrary.
        /// </summary>
        private static InitModuleDelegate InitModuleRef;
        /// <summary>
        /// Resolves the export on first read and returns the cached delegate afterwards, so only
        /// exports that are actually used have to exist in the loaded library. There is no lock:
        /// two threads reading it for the first time at once may each call LoadProcedure, and both
        /// get delegates for the same address. A missing export makes the getter itself throw,
        /// before any native call is made.
        /// </summary>
        internal static InitModuleDelegate IEngine_InitModule
        {
            get
            {
                if (InitModuleRef == null)
                {
                    // If LoadProcedure throws, the assignment does not happen and the field stays
                    // null, so the next read repeats the lookup.
                    InitModuleRef = LoadProcedure<InitModuleDelegate>("IEngine_InitModule");
                }
                return InitModuleRef;
            }
        }

        /// <summary>
        /// The connection string goes over as a byte array: the marshaler pins it and passes the
        /// address of its first byte. No length travels with it, so whatever marks the end of the
        /// text has to be inside the array, and the caller decides the text encoding when building
        /// the bytes.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int InitClientDelegate(byte[] connectionString);
        private static InitClientDelegate InitClientRef;
        internal static InitClientDelegate IEngine_InitClient
        {
            get
            {
                if (InitClientRef == null)
                {
                    InitClientRef = LoadProcedure<InitClientDelegate>("IEngine_InitClient");
                }
                return InitClientRef;
            }
        }

        /// <summary>
        /// Unlike InitClient, the count is passed explicitly next to the array, so the data may
        /// contain zero bytes. The native side reads through the pinned array, so a length larger
        /// than license.Length would reach past the end of the array.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int InitWithLicenseDelegate(byte[] license, int length);
        private static InitWithLicenseDelegate InitWithLicenseRef;
        internal static InitWithLicenseDelegate IEngine_InitWithLicense
        {
            get
            {
                if (InitWithLicenseRef == null)
                {
                    InitWithLicenseRef = LoadProcedure<InitWithLicenseDelegate>("IEngine_InitWithLicense");
                }
                return InitWithLicenseRef;
            }
        }

        /// <summary>
        /// Takes no arguments. Calling it leaves the module mapped and the cached delegates in
        /// place; only UnloadLibrary frees the library and clears the caches.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int TerminateModuleDelegate();
        private static TerminateModuleDelegate TerminateModuleRef;
        internal static TerminateModuleDelegate IEngine_TerminateModule
        {
            get
            {
                if (TerminateModuleRef == null)
                {
                    TerminateModuleRef = LoadProcedure<TerminateModuleDelegate>("IEngine_TerminateModule");
                }
                return TerminateModuleRef;
            }
        }

        //------------------------------------
        // Obsah modulu
        //------------------------------------

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate IE_BUFFER_PTR InitUserDelegate();
        /// <summary>
        /// InitUser returns IE_BUFFER_PTR, which is plain IntPtr: the marshaler hands back the
        /// native pointer value as it is, without copying or tracking what it points to, and
        /// nothing in this class records or releases the returned value.
        /// </summary>
        private static InitUserDelegate InitUserRef;
        internal static InitUserDelegate IEngine_InitUser
        {
            get
            {
                if (InitUserRef == null)
                {
                    InitUserRef = LoadProcedure<InitUserDelegate>("IEngine_InitUser");
                }
                return InitUserRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int FreeUserDelegate(IE_BUFFER_PTR user);
        /// <summary>
        /// The IE_BUFFER_PTR alias is IntPtr, so the compiler accepts any pointer-sized value as
        /// the argument; a user pointer, an image buffer or IntPtr.Zero all type-check, and nothing
        /// in this class records which values were already passed.
        /// </summary>
        private static FreeUserDelegate FreeUserRef;
        internal static FreeUserDelegate IEngine_FreeUser
        {
            get
            {
                if (FreeUserRef == null)
                {
                    FreeUserRef = LoadProcedure<FreeUserDelegate>("IEngine_FreeUser");
                }
                return FreeUserRef;
            }
        }

        /// <summary>
        /// Same shape as FreeUserDelegate apart from the export name; since both delegates take one
        /// IntPtr and return int, a call made through the wrong property compiles and runs against
        /// a different export.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int ClearUserDelegate(IE_BUFFER_PTR user);
        private static ClearUserDelegate ClearUserRef;
        internal static ClearUserDelegate IEngine_ClearUser
        {
            get
            {
                if (ClearUserRef == null)
                {
                    ClearUserRef = LoadProcedure<ClearUserDelegate>("IEngine_ClearUser");
                }
                return ClearUserRef;
            }
        }

        /// <summary>
        /// withImages is a C# bool, which delegate marshaling passes by default as a 4-byte Win32
        /// BOOL, so false becomes 0 and true a nonzero value. The source pointer is the first
        /// argument and the destination the second; swapping them still compiles because both are
        /// IntPtr.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int CopyUserDelegate(IE_BUFFER_PTR srcUser, IE_BUFFER_PTR dstUser, bool withImages);
        private static CopyUserDelegate CopyUserRef;
        internal static CopyUserDelegate IEngine_CopyUser
        {
            get
            {
                if (CopyUserRef == null)
                {
                    CopyUserRef = LoadProcedure<CopyUserDelegate>("IEngine_CopyUser");
                }
                return CopyUserRef;
            }
        }

        /// <summary>
        /// image is a raw pointer, so the marshaler neither copies nor pins the data behind it;
        /// when it points into a managed array, the caller has to keep that array pinned, for
        /// example with a GCHandle or a fixed block, for the whole call. FingerPosition is passed
        /// by value as its underlying integer, and imgSize travels separately because the pointer
        /// carries no length.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int AddFingerprintDelegate(
                                IE_BUFFER_PTR user,
                                FingerPosition position,
                                IE_BUFFER_PTR image,
                                int imgSize);
        private static AddFingerprintDelegate AddFingerprintRef;
        internal static AddFingerprintDelegate IEngine_AddFingerprint
        {
            get
            {
                if (AddFingerprintRef == null)
                {
                    AddFingerprintRef = LoadProcedure<AddFingerprintDelegate>("IEngine_AddFingerprint");
                }
                return AddFingerprintRef;
            }
        }

        /// <summary>
        /// Same as AddFingerprintDelegate except that the buffer's extent is given by width and
        /// height instead of a single size; nothing on the managed side checks that the buffer
        /// really holds that many pixels before the native code reads it.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int AddFingerprintRAWDelegate(
                                IE_BUFFER_PTR user, FingerPosition position,
                                IE_BUFFER_PTR image, int width, int height);
        private static AddFingerprintRAWDelegate AddFingerprintRAWRef;
        internal static AddFingerprintRAWDelegate IEngine_AddFingerprintRAW
        {
            get
            {
                if (AddFingerprintRAWRef == null)
                {
                    AddFingerprintRAWRef = LoadProcedure<AddFingerprintRAWDelegate>("IEngine_AddFingerprintRAW");
                }
                return AddFingerprintRAWRef;
            }
        }

        /// <summary>
        /// Takes two user pointers and an int index that goes with the second one; withImage is
        /// marshaled as a 4-byte BOOL in the same way as the flag of CopyUserDelegate.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int AddFingerprintFromUserDelegate(
                                IE_BUFFER_PTR user,
                                IE_BUFFER_PTR fromUser, int fromIndex,
                                bool withImage);
        private static AddFingerprintFromUserDelegate AddFingerprintFromUserRef;
        internal static AddFingerprintFromUserDelegate IEngine_AddFingerprintFromUser
        {
            get
            {
                if (AddFingerprintFromUserRef == null)
                {
                    AddFingerprintFromUserRef = LoadProcedure<AddFingerprintFromUserDelegate>("IEngine_AddFingerprintFromUser");
                }
                return AddFingerprintFromUserRef;
            }
        }

        /// <summary>
        /// Compared with AddFingerprintDelegate, an int index is inserted after the user pointer;
        /// the order user, index, position, image, imgSize is fixed by the export, and swapping
        /// index and imgSize would still compile because both are int.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetFingerprintDelegate(
                                IE_BUFFER_PTR user, int index,
                                FingerPosition position,
                                IE_BUFFER_PTR image,
                                int imgSize);
        private static SetFingerprintDelegate SetFingerprintRef;
        internal static SetFingerprintDelegate IEngine_SetFingerprint
        {
            get
            {
                if (SetFingerprintRef == null)
                {
                    SetFingerprintRef = LoadProcedure<SetFingerprintDelegate>("IEngine_SetFingerprint");
                }
                return SetFingerprintRef;
            }
        }

        /// <summary>
        /// RAW form of SetFingerprintDelegate: width and height replace the single size, and the
        /// same pinning rule applies to the memory behind the image pointer.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetFingerprintRAWDelegate(
                                IE_BUFFER_PTR user, int index, FingerPosition position,
                                IE_BUFFER_PTR image, int width, int height);
        private static SetFingerprintRAWDelegate SetFingerprintRAWRef;
        internal static SetFingerprintRAWDelegate IEngine_SetFingerprintRAW
        {
            get
            {
                if (SetFingerprintRAWRef == null)
                {
                    SetFingerprintRAWRef = LoadProcedure<SetFingerprintRAWDelegate>("IEngine_SetFingerprintRAW");
                }
                return SetFingerprintRAWRef;
            }
        }

        /// <summary>
        /// Copy form of SetFingerprintDelegate: index goes with the first pointer and fromIndex
        /// with fromUser; both are int, so exchanging them still type-checks, and withImage is
        /// marshaled as a 4-byte BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetFingerprintFromUserDelegate(
                                IE_BUFFER_PTR user, int index,
                                IE_BUFFER_PTR fromUser, int fromIndex,
                                bool withImage);
        private static SetFingerprintFromUserDelegate SetFingerprintFromUserRef;
        internal static SetFingerprintFromUserDelegate IEngine_SetFingerprintFromUser
        {
            get
            {
                if (SetFingerprintFromUserRef == null)
                {
                    SetFingerprintFromUserRef = LoadProcedure<SetFingerprintFromUserDelegate>("IEngine_SetFingerprintFromUser");
                }
                return SetFingerprintFromUserRef;
            }
        }

        /// <summary>
        /// Takes only the pointer and an int index; the managed side does no range check, so any
        /// index value reaches the native code unchanged.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int RemoveFingerprintDelegate(
                                IE_BUFFER_PTR user, int index);
        private static RemoveFingerprintDelegate RemoveFingerprintRef;
        internal static RemoveFingerprintDelegate IEngine_RemoveFingerprint
        {
            get
            {
                if (RemoveFingerprintRef == null)
                {
                    RemoveFingerprintRef = LoadProcedure<RemoveFingerprintDelegate>("IEngine_RemoveFingerprint");
                }
                return RemoveFingerprintRef;
            }

        }

        /// <summary>
        /// FingerPosition is marshaled by value as its underlying integer, so a value cast from an
        /// int that names no enum member is passed through unchanged.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetFingerPositionDelegate(
                                IE_BUFFER_PTR user, int index,
                                FingerPosition position);
        private static SetFingerPositionDelegate SetFingerPositionRef;
        internal static SetFingerPositionDelegate IEngine_SetFingerPosition
        {
            get
            {
                if (SetFingerPositionRef == null)
                {
                    SetFingerPositionRef = LoadProcedure<SetFingerPositionDelegate>("IEngine_SetFingerPosition");
                }
                return SetFingerPositionRef;
            }
        }

        /// <summary>
        /// data is a raw pointer with length passed beside it; as with images, managed memory
        /// behind the pointer has to stay pinned for the duration of the call.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetCustomDataDelegate(
                                IE_BUFFER_PTR user, IE_BUFFER_PTR data, int length);
        private static SetCustomDataDelegate SetCustomDataRef;
        internal static SetCustomDataDelegate IEngine_SetCustomData
        {
            get
            {
                if (SetCustomDataRef == null)
                {
                    SetCustomDataRef = LoadProcedure<SetCustomDataDelegate>("IEngine_SetCustomData");
                }
                return SetCustomDataRef;
            }
        }

        /// <summary>
        /// out int makes the marshaler pass the address of the caller's variable, and the native
        /// side writes the count there; the int result comes back separately as the return value.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetFingerprintCountDelegate(
                                IE_BUFFER_PTR user, out int count);
        private static GetFingerprintCountDelegate GetFingerprintCountRef;
        internal static GetFingerprintCountDelegate IEngine_GetFingerprintCount
        {
            get
            {
                if (GetFingerprintCountRef == null)
                {
                    GetFingerprintCountRef = LoadProcedure<GetFingerprintCountDelegate>("IEngine_GetFingerprintCount");
                }
                return GetFingerprintCountRef;
            }
        }

        /// <summary>
        /// The position arrives through an out enum: the native side writes an integer into the
        /// caller's variable, which C# then reads as FingerPosition even if the number matches no
        /// declared member.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetFingerPositionDelegate(
                                IE_BUFFER_PTR user, int index,
                                out FingerPosition position);
        private static GetFingerPositionDelegate GetFingerPositionRef;
        internal static GetFingerPositionDelegate IEngine_GetFingerPosition
        {
            get
            {
                if (GetFingerPositionRef == null)
                {
                    GetFingerPositionRef = LoadProcedure<GetFingerPositionDelegate>("IEngine_GetFingerPosition");
                }
                return GetFingerPositionRef;
            }
        }

        /// <summary>
        /// length is ref, so the value the caller puts in is passed to the native side and whatever
        /// the native side writes back replaces it on return. image is a raw pointer, so the buffer
        /// behind it is allocated and, if managed, pinned by the caller.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetFingerprintImageDelegate(
                                IE_BUFFER_PTR user, int index,
                                ImageFormat format,
                                IE_BUFFER_PTR image, ref int length);
        private static GetFingerprintImageDelegate GetFingerprintImageRef;
        internal static GetFingerprintImageDelegate IEngine_GetFingerprintImage
        {
            get
            {
                if (GetFingerprintImageRef == null)
                {
                    GetFingerprintImageRef = LoadProcedure<GetFingerprintImageDelegate>("IEngine_GetFingerprintImage");
                }
                return GetFingerprintImageRef;
            }
        }

        /// <summary>
        /// The result comes back as an out int rather than a bool, so no BOOL conversion is applied
        /// and the caller receives the raw integer. The export is spelled FingeprintImageExists,
        /// and the literal passed to LoadProcedure below must keep that exact spelling for
        /// GetProcAddress to find it.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int FingeprintImageExistsDelegate(
                                IE_BUFFER_PTR user, int index,
                                out int exists);
        private static FingeprintImageExistsDelegate FingeprintImageExistsRef;
        internal static FingeprintImageExistsDelegate IEngine_FingeprintImageExists
        {
            get
            {
                if (FingeprintImageExistsRef == null)
                {
                    FingeprintImageExistsRef = LoadProcedure<FingeprintImageExistsDelegate>("IEngine_FingeprintImageExists");
                }
                return FingeprintImageExistsRef;
            }
        }

        /// <summary>
        /// minutiae is a managed array marked [Out]: the caller allocates it, and the marshaler
        /// copies element data back after the call when Minutiae is not blittable. No capacity is
        /// passed with it, only count comes back, so the array's own Length is never sent to the
        /// native side and it has to be large enough before the call for whatever the native side
        /// writes.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetMinutiaePointsDelegate(
                                IE_BUFFER_PTR user, int index,
                                out int count,
                                [Out] Minutiae[] minutiae);
        private static GetMinutiaePointsDelegate GetMinutiaePointsRef;
        internal static GetMinutiaePointsDelegate IEngine_GetMinutiaePoints
        {
            get
            {
                if (GetMinutiaePointsRef == null)
                {
                    GetMinutiaePointsRef = LoadProcedure<GetMinutiaePointsDelegate>("IEngine_GetMinutiaePoints");
                }
                return GetMinutiaePointsRef;
            }
        }

        /// <summary>
        /// Same pattern as GetMinutiaePointsDelegate with CriticalPoint elements: the layout
        /// declared for CriticalPoint decides how each element is read back, and the array's length
        /// is not passed to the native side.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetDeltasAndCoresDelegate(
                                IE_BUFFER_PTR user, int index, out int count,
                                [Out] CriticalPoint[] criticalPoints);
        private static GetDeltasAndCoresDelegate GetDeltasAndCoresRef;
        internal static GetDeltasAndCoresDelegate IEngine_GetDeltasAndCores
        {
            get
            {
                if (GetDeltasAndCoresRef == null)
                {
                    GetDeltasAndCoresRef = LoadProcedure<GetDeltasAndCoresDelegate>("IEngine_GetDeltasAndCores");
                }
                return GetDeltasAndCoresRef;
            }
        }

        /// <summary>
        /// Same shape as GetFingerprintImageDelegate: format selects the output form, length is
        /// passed in and read back, and the buffer behind image belongs to the caller.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetMinutiaeImageDelegate(
                                IE_BUFFER_PTR user, int index,
                                ImageFormat format,
                                IE_BUFFER_PTR image, ref int length);
        private static GetMinutiaeImageDelegate GetMinutiaeImageRef;
        internal static GetMinutiaeImageDelegate IEngine_GetMinutiaeImage
        {
            get
            {
                if (GetMinutiaeImageRef == null)
                {
                    GetMinutiaeImageRef = LoadProcedure<GetMinutiaeImageDelegate>("IEngine_GetMinutiaeImage");
                }
                return GetMinutiaeImageRef;
            }
        }

        /// <summary>
        /// index selects an entry of the user pointer's data; the quality value is written into the
        /// caller's int through the out parameter, separately from the int return.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetFingerprintQualityDelegate(
                                IE_BUFFER_PTR user, int index, out int quality);
        private static GetFingerprintQualityDelegate GetFingerprintQualityRef;
        internal static GetFingerprintQualityDelegate IEngine_GetFingerprintQuality
        {
            get
            {
                if (GetFingerprintQualityRef == null)
                {
                    GetFingerprintQualityRef = LoadProcedure<GetFingerprintQualityDelegate>("IEngine_GetFingerprintQuality");
                }
                return GetFingerprintQualityRef;
            }
        }

        /// <summary>
        /// Counterpart of SetCustomDataDelegate, but here length is ref, so it carries the caller's
        /// value in and brings the native side's value back out.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetCustomDataDelegate(
                                IE_BUFFER_PTR user, IE_BUFFER_PTR data, ref int length);
        private static GetCustomDataDelegate GetCustomDataRef;
        internal static GetCustomDataDelegate IEngine_GetCustomData
        {
            get
            {
                if (GetCustomDataRef == null)
                {
                    GetCustomDataRef = LoadProcedure<GetCustomDataDelegate>("IEngine_GetCustomData");
                }
                return GetCustomDataRef;
            }
        }

        /// <summary>
        /// TemplateFormat is passed as its underlying integer; templateData is a caller-owned
        /// buffer and length is passed in and read back, as in GetFingerprintImageDelegate.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int ExportUserTemplateDelegate(
                                IE_BUFFER_PTR user, TemplateFormat format,
                                IE_BUFFER_PTR templateData,
                                ref int length);
        private static ExportUserTemplateDelegate ExportUserTemplateRef;
        internal static ExportUserTemplateDelegate IEngine_ExportUserTemplate
        {
            get
            {
                if (ExportUserTemplateRef == null)
                {
                    ExportUserTemplateRef = LoadProcedure<ExportUserTemplateDelegate>("IEngine_ExportUserTemplate");
                }
                return ExportUserTemplateRef;
            }
        }

        /// <summary>
        /// Only a pointer to the template data is passed, with no length, so the managed side gives
        /// the native code no bound for how far it reads.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int ImportUserTemplateDelegate(
                                IE_BUFFER_PTR user, TemplateFormat format,
                                IE_BUFFER_PTR templateData);
        private static ImportUserTemplateDelegate ImportUserTemplateRef;
        internal static ImportUserTemplateDelegate IEngine_ImportUserTemplate
        {
            get
            {
                if (ImportUserTemplateRef == null)
                {
                    ImportUserTemplateRef = LoadProcedure<ImportUserTemplateDelegate>("IEngine_ImportUserTemplate");
                }
                return ImportUserTemplateRef;
            }
        }

        /// <summary>
        /// maxTemplateSize is a plain input int, separate from the ref length; the two are
        /// independent arguments, and nothing on the managed side relates one to the other.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int ExportCompactTemplateDelegate(
                                IE_BUFFER_PTR user, int index,
                                int maxTemplateSize,
                                IE_BUFFER_PTR templateData,
                                ref int length);
        private static ExportCompactTemplateDelegate ExportCompactTemplateRef;
        internal static ExportCompactTemplateDelegate IEngine_ExportCompactTemplate
        {
            get
            {
                if (ExportCompactTemplateRef == null)
                {
                    ExportCompactTemplateRef = LoadProcedure<ExportCompactTemplateDelegate>("IEngine_ExportCompactTemplate");
                }
                return ExportCompactTemplateRef;
            }
        }

        /// <summary>
        /// The position comes last, after the data pointer, whereas AddFingerprintDelegate puts it
        /// before the image; each delegate has to follow its own export's order exactly.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int ImportCompactTemplateDelegate(
                                IE_BUFFER_PTR user,
                                IE_BUFFER_PTR templateData,
                                FingerPosition position);
        private static ImportCompactTemplateDelegate ImportCompactTemplateRef;
        internal static ImportCompactTemplateDelegate IEngine_ImportCompactTemplate
        {
            get
            {
                if (ImportCompactTemplateRef == null)
                {
                    ImportCompactTemplateRef = LoadProcedure<ImportCompactTemplateDelegate>("IEngine_ImportCompactTemplate");
                }
                return ImportCompactTemplateRef;
            }
        }

        /// <summary>
        /// serializeImages is marshaled as a 4-byte BOOL; buffer and length follow the
        /// caller-buffer with in/out length pattern used by the export delegates above.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SerializeUserDelegate(
                                IE_BUFFER_PTR user, bool serializeImages,
                                IE_BUFFER_PTR buffer, ref int length);
        private static SerializeUserDelegate SerializeUserRef;
        internal static SerializeUserDelegate IEngine_SerializeUser
        {
            get
            {
                if (SerializeUserRef == null)
                {
                    SerializeUserRef = LoadProcedure<SerializeUserDelegate>("IEngine_SerializeUser");
                }
                return SerializeUserRef;
            }
        }

        /// <summary>
        /// Takes the pointer and a buffer pointer with no length, so the managed side passes no
        /// size for the serialized data.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int DeserializeUserDelegate(
                                IE_BUFFER_PTR user,
                                IE_BUFFER_PTR buffer);
        private static DeserializeUserDelegate DeserializeUserRef;
        internal static DeserializeUserDelegate IEngine_DeserializeUser
        {
            get
            {
                if (DeserializeUserRef == null)
                {
                    DeserializeUserRef = LoadProcedure<DeserializeUserDelegate>("IEngine_DeserializeUser");
                }
                return DeserializeUserRef;
            }
        }

        /// <summary>
        /// image is a raw pointer with no size beside it, unlike AddFingerprintDelegate; the
        /// managed side therefore gives the native code no length for the data.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int AttachFingerprintImageDelegate(
                                IE_BUFFER_PTR user, int index,
                                IE_BUFFER_PTR image);
        private static AttachFingerprintImageDelegate AttachFingerprintImageRef;
        internal static AttachFingerprintImageDelegate IEngine_AttachFingerprintImage
        {
            get
            {
                if (AttachFingerprintImageRef == null)
                {
                    AttachFingerprintImageRef = LoadProcedure<AttachFingerprintImageDelegate>("IEngine_AttachFingerprintImage");
                }
                return AttachFingerprintImageRef;
            }
        }

        /// <summary>
        /// name and value are byte arrays passed as pinned pointers to their first bytes with no
        /// lengths, so each must let the native side find its end from the bytes themselves; the
        /// caller picks the encoding when turning text into bytes.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetStringTagDelegate(
                                IE_BUFFER_PTR user, byte[] name, byte[] value);
        private static SetStringTagDelegate SetStringTagRef;
        internal static SetStringTagDelegate IEngine_SetStringTag
        {
            get
            {
                if (SetStringTagRef == null)
                {
                    SetStringTagRef = LoadProcedure<SetStringTagDelegate>("IEngine_SetStringTag");
                }
                return SetStringTagRef;
            }
        }

        /// <summary>
        /// value is an [Out] byte array: bytes are blittable, so the marshaler pins the caller's
        /// array and the native side writes straight into it. length is passed in and read back;
        /// the array's own Length is never sent, so the value placed in length is the only size the
        /// native side sees.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetStringTagDelegate(
                                IE_BUFFER_PTR user, byte[] name,
                                [Out] byte[] value, ref int length);
        private static GetStringTagDelegate GetStringTagRef;
        internal static GetStringTagDelegate IEngine_GetStringTag
        {
            get
            {
                if (GetStringTagRef == null)
                {
                    GetStringTagRef = LoadProcedure<GetStringTagDelegate>("IEngine_GetStringTag");
                }
                return GetStringTagRef;
            }
        }

        /// <summary>
        /// Takes the pointer and a name as a pinned byte array without a length, the same name form
        /// used by SetStringTagDelegate.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int ClearTagDelegate(
                                IE_BUFFER_PTR user, byte[] name);
        private static ClearTagDelegate ClearTagRef;
        internal static ClearTagDelegate IEngine_ClearTag
        {
            get
            {
                if (ClearTagRef == null)
                {
                    ClearTagRef = LoadProcedure<ClearTagDelegate>("IEngine_ClearTag");
                }
                return ClearTagRef;
            }
        }

        /// <summary>
        /// fileName is a byte array rather than a string, so the marshaler performs no character
        /// conversion; the caller's encoding decides how the path reaches the native side, and no
        /// length is sent with it.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SaveMinutiaeImageDelegate(
                                IE_BUFFER_PTR user, int index,
                                ImageFormat format,
                                byte[] fileName);
        private static SaveMinutiaeImageDelegate SaveMinutiaeImageRef;
        internal static SaveMinutiaeImageDelegate IEngine_SaveMinutiaeImage
        {
            get
            {
                if (SaveMinutiaeImageRef == null)
                {
                    SaveMinutiaeImageRef = LoadProcedure<SaveMinutiaeImageDelegate>("IEngine_SaveMinutiaeImage");
                }
                return SaveMinutiaeImageRef;
            }
        }

        /// <summary>
        /// present is an out int, not bool, so the caller sees whatever integer the native side
        /// writes into its variable.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int HasTagDelegate(
                                IE_BUFFER_PTR user, byte[] name, out int present);
        private static HasTagDelegate HasTagRef;
        internal static HasTagDelegate IEngine_HasTag
        {
            get
            {
                if (HasTagRef == null)
                {
                    HasTagRef = LoadProcedure<HasTagDelegate>("IEngine_HasTag");
                }
                return HasTagRef;
            }
        }

        /// <summary>
        /// Uses the same byte-array name as SetStringTagDelegate, but the value is a plain int
        /// passed by value.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetIntTagDelegate(
                                IE_BUFFER_PTR user, byte[] name, int value);
        private static SetIntTagDelegate SetIntTagRef;
        internal static SetIntTagDelegate IEngine_SetIntTag
        {
            get
            {
                if (SetIntTagRef == null)
                {
                    SetIntTagRef = LoadProcedure<SetIntTagDelegate>("IEngine_SetIntTag");
                }
                return SetIntTagRef;
            }
        }

        /// <summary>
        /// The tag value is written into the caller's int through the out parameter; the name is a
        /// pinned byte array without a length.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetIntTagDelegate(
                                IE_BUFFER_PTR user, byte[] name, out int value);
        private static GetIntTagDelegate GetIntTagRef;
        internal static GetIntTagDelegate IEngine_GetIntTag
        {
            get
            {
                if (GetIntTagRef == null)
                {
                    GetIntTagRef = LoadProcedure<GetIntTagDelegate>("IEngine_GetIntTag");
                }
                return GetIntTagRef;
            }
        }

        /// <summary>
        /// The count is written into the caller's int through the out parameter, separately from
        /// the int return.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetTagCountDelegate(
                                IE_BUFFER_PTR user, out int count);
        private static GetTagCountDelegate GetTagCountRef;
        internal static GetTagCountDelegate IEngine_GetTagCount
        {
            get
            {
                if (GetTagCountRef == null)
                {
                    GetTagCountRef = LoadProcedure<GetTagCountDelegate>("IEngine_GetTagCount");
                }
                return GetTagCountRef;
            }
        }

        /// <summary>
        /// offset is an int position rather than a name; the name comes back in a pinned [Out] byte
        /// array with a length passed in and read back, as in GetStringTagDelegate.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetTagNameDelegate(
                                IE_BUFFER_PTR user, int offset,
                                [Out] byte[] name, ref int length);
        private static GetTagNameDelegate GetTagNameRef;
        internal static GetTagNameDelegate IEngine_GetTagName
        {
            get
            {
                if (GetTagNameRef == null)
                {
                    GetTagNameRef = LoadProcedure<GetTagNameDelegate>("IEngine_GetTagName");
                }
                return GetTagNameRef;
            }

        }
        //-------------------------------
        // Implementace kolekci
        //-------------------------------
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate IE_PROXIMITY_COLLECTION_PTR InitCollectionDelegate();
        /// <summary>
        /// IE_PROXIMITY_COLLECTION_PTR is another IntPtr alias, so collection pointers and user
        /// pointers are the same type to the compiler and can be passed in each other's place
        /// without an error. The returned value is handed back as is, with no tracking.
        /// </summary>
        private static InitCollectionDelegate InitCollectionRef;
        internal static InitCollectionDelegate IEngine_InitCollection
        {
            get
            {
                if (InitCollectionRef == null)
                {
                    InitCollectionRef = LoadProcedure<InitCollectionDelegate>("IEngine_InitCollection");
                }
                return InitCollectionRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int FreeCollectionDelegate(
                                IE_PROXIMITY_COLLECTION_PTR collection);
        /// <summary>
        /// Takes the collection pointer by value; nothing in this class records which collection
        /// pointers were already passed here.
        /// </summary>
        private static FreeCollectionDelegate FreeCollectionRef;
        internal static FreeCollectionDelegate IEngine_FreeCollection
        {
            get
            {
                if (FreeCollectionRef == null)
                {
                    FreeCollectionRef = LoadProcedure<FreeCollectionDelegate>("IEngine_FreeCollection");
                }
                return FreeCollectionRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetCollectionSizeDelegate(
                                IE_PROXIMITY_COLLECTION_PTR collection,
                                out int count);
        /// <summary>
        /// The size is written into the caller's int through the out parameter.
        /// </summary>
        private static GetCollectionSizeDelegate GetCollectionSizeRef;
        internal static GetCollectionSizeDelegate IEngine_GetCollectionSize
        {
            get
            {
                if (GetCollectionSizeRef == null)
                {
                    GetCollectionSizeRef = LoadProcedure<GetCollectionSizeDelegate>("IEngine_GetCollectionSize");
                }
                return GetCollectionSizeRef;
            }
        }

        /// <summary>
        /// Here the count is passed explicitly next to the [Out] int array; the array is pinned and
        /// the native side writes through it, so a count larger than ids.Length would reach past
        /// its end.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetCollectionIDsDelegate(
                                IE_PROXIMITY_COLLECTION_PTR collection,
                                [Out] int[] ids, int count);
        private static GetCollectionIDsDelegate GetCollectionIDsRef;
        internal static GetCollectionIDsDelegate IEngine_GetCollectionIDs
        {
            get
            {
                if (GetCollectionIDsRef == null)
                {
                    GetCollectionIDsRef = LoadProcedure<GetCollectionIDsDelegate>("IEngine_GetCollectionIDs");
                }
                return GetCollectionIDsRef;
            }
        }

        //--------------------------------
        // Konverze obrazu
        //--------------------------------
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int ConvertBmp2RawImageDelegate(
                                IE_BUFFER_PTR image, int bmpSize,
                                IE_BUFFER_PTR raw,
                                out int width, out int height);
        /// <summary>
        /// Takes a buffer pointer and its size, and writes width and height into the caller's ints;
        /// raw is a caller-supplied pointer with no capacity argument, so the managed side does not
        /// tell the native side how much room it has.
        /// </summary>
        private static ConvertBmp2RawImageDelegate ConvertBmp2RawImageRef;
        internal static ConvertBmp2RawImageDelegate IEngine_ConvertBmp2RawImage
        {
            get
            {
                if (ConvertBmp2RawImageRef == null)
                {
                    ConvertBmp2RawImageRef = LoadProcedure<ConvertBmp2RawImageDelegate>("IEngine_ConvertBmp2RawImage");
                }
                return ConvertBmp2RawImageRef;
            }
        }

        /// <summary>
        /// Opposite direction to ConvertBmp2RawImageDelegate: the input buffer is described by
        /// width and height, and the output buffer's length is passed in and read back.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int ConvertRawImage2BmpDelegate(
                                IE_BUFFER_PTR raw,
                                int width, int height,
                                IE_BUFFER_PTR image, ref int length);
        private static ConvertRawImage2BmpDelegate ConvertRawImage2BmpRef;
        internal static ConvertRawImage2BmpDelegate IEngine_ConvertRawImage2Bmp
        {
            get
            {
                if (ConvertRawImage2BmpRef == null)
                {
                    ConvertRawImage2BmpRef = LoadProcedure<ConvertRawImage2BmpDelegate>("IEngine_ConvertRawImage2Bmp");
                }
                return ConvertRawImage2BmpRef;
            }
        }

        /// <summary>
        /// inImage comes with its length as input; format selects the output form; outLength is
        /// passed in and read back, and both buffers are caller-owned raw pointers.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int ConvertImageDelegate(
                                IE_BUFFER_PTR inImage, int length,
                                ImageFormat format,
                                IE_BUFFER_PTR outImage, ref int outLength);
        private static ConvertImageDelegate ConvertImageRef;
        internal static ConvertImageDelegate IEngine_ConvertImage
        {
            get
            {
                if (ConvertImageRef == null)
                {
                    ConvertImageRef = LoadProcedure<ConvertImageDelegate>("IEngine_ConvertImage");
                }
                return ConvertImageRef;
            }
        }

        /// <summary>
        /// Works on an image buffer and its length rather than on a user pointer. fingerprintClass
        /// is ref rather than out, so the caller's value is sent in as well and, as C# requires for
        /// ref, must be assigned before the call.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetFingerprintClassDelegate(
                                IE_BUFFER_PTR fingerprintImage,
                                int length, ref int fingerprintClass);
        private static GetFingerprintClassDelegate GetFingerprintClassRef;
        internal static GetFingerprintClassDelegate IEngine_GetFingerprintClass
        {
            get
            {
                if (GetFingerprintClassRef == null)
                {
                    GetFingerprintClassRef = LoadProcedure<GetFingerprintClassDelegate>("IEngine_GetFingerprintClass");
                }
                return GetFingerprintClassRef;
            }
        }

        /// <summary>
        /// Same shape as GetFingerprintClassDelegate: image buffer and length in, and a ref int
        /// that the caller must assign before the call and that carries the native side's value
        /// back.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetFingerprintPresenceDelegate(
                                IE_BUFFER_PTR fingerprintImage,
                                int length, ref int fingerprintPresence);
        private static GetFingerprintPresenceDelegate GetFingerprintPresenceRef;
        internal static GetFingerprintPresenceDelegate IEngine_GetFingerprintPresence
        {
            get
            {
                if (GetFingerprintPresenceRef == null)
                {
                    GetFingerprintPresenceRef = LoadProcedure<GetFingerprintPresenceDelegate>("IEngine_GetFingerprintPresence");
                }
                return GetFingerprintPresenceRef;
            }
        }

        //----------------------------
        // Databaze zdroj
        //-----------------------------
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate IntPtr InitConnectionDelegate();
        /// <summary>
        /// Returns plain IntPtr instead of one of the aliases; the connection delegates below take
        /// the same type, and nothing in this class tracks the value once it is returned.
        /// </summary>
        private static InitConnectionDelegate InitConnectionRef;
        internal static InitConnectionDelegate IEngine_InitConnection
        {
            get
            {
                if (InitConnectionRef == null)
                {
                    InitConnectionRef = LoadProcedure<InitConnectionDelegate>("IEngine_InitConnection");
                }
                return InitConnectionRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SelectConnectionDelegate(
                                IntPtr connection);
        /// <summary>
        /// Takes the connection pointer by value; any IntPtr compiles here, including one returned
        /// by InitCollection or InitUser, since all are the same type.
        /// </summary>
        private static SelectConnectionDelegate SelectConnectionRef;
        internal static SelectConnectionDelegate IEngine_SelectConnection
        {
            get
            {
                if (SelectConnectionRef == null)
                {
                    SelectConnectionRef = LoadProcedure<SelectConnectionDelegate>("IEngine_SelectConnection");
                }
                return SelectConnectionRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int CloseConnectionDelegate(IntPtr connection);
        /// <summary>
        /// Same single-IntPtr shape as SelectConnectionDelegate, so the two differ only in the
        /// export they resolve.
        /// </summary>
        private static CloseConnectionDelegate CloseConnectionRef;
        internal static CloseConnectionDelegate IEngine_CloseConnection
        {
            get
            {
                if (CloseConnectionRef == null)
                {
                    CloseConnectionRef = LoadProcedure<CloseConnectionDelegate>("IEngine_CloseConnection");
                }
                return CloseConnectionRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int ConnectDelegate(
                                byte[] connectionString);
        /// <summary>
        /// Like InitClientDelegate, the text goes as a pinned byte array without a length, so its
        /// end has to be recognizable from the bytes.
        /// </summary>
        private static ConnectDelegate ConnectRef;
        internal static ConnectDelegate IEngine_Connect
        {
            get
            {
                if (ConnectRef == null)
                {
                    ConnectRef = LoadProcedure<ConnectDelegate>("IEngine_Connect");
                }
                return ConnectRef;
            }
        }

        //--------------------
        // Databaze
        //--------------------
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int ClearDatabaseDelegate();
        /// <summary>
        /// Cache for a parameterless export; it is reset by UnloadLibrary like the other caches.
        /// </summary>
        private static ClearDatabaseDelegate ClearDatabaseRef;

        internal static ClearDatabaseDelegate IEngine_ClearDatabase
        {
            get
            {
                if (ClearDatabaseRef == null)
                {
                    ClearDatabaseRef = LoadProcedure<ClearDatabaseDelegate>("IEngine_ClearDatabase");
                }
                return ClearDatabaseRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetUserCountDelegate(
                                out int count);
        /// <summary>
        /// The count is written into the caller's int through the out parameter; no arguments go
        /// in.
        /// </summary>
        private static GetUserCountDelegate GetUserCountRef;
        internal static GetUserCountDelegate IEngine_GetUserCount
        {
            get
            {
                if (GetUserCountRef == null)
                {
                    GetUserCountRef = LoadProcedure<GetUserCountDelegate>("IEngine_GetUserCount");
                }
                return GetUserCountRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetMemoryUsageDelegate(out int usage);
        /// <summary>
        /// usage is an out int written by the native side into the caller's variable; no arguments
        /// go in.
        /// </summary>
        private static GetMemoryUsageDelegate GetMemoryUsageRef;
        internal static GetMemoryUsageDelegate IEngine_GetMemoryUsage
        {
            get
            {
                if (GetMemoryUsageRef == null)
                {
                    GetMemoryUsageRef = LoadProcedure<GetMemoryUsageDelegate>("IEngine_GetMemoryUsage");
                }
                return GetMemoryUsageRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetUserLimitDelegate(
                                out int limit);
        /// <summary>
        /// limit is an out int written by the native side into the caller's variable.
        /// </summary>
        private static GetUserLimitDelegate GetUserLimitRef;
        internal static GetUserLimitDelegate IEngine_GetUserLimit
        {
            get
            {
                if (GetUserLimitRef == null)
                {
                    GetUserLimitRef = LoadProcedure<GetUserLimitDelegate>("IEngine_GetUserLimit");
                }
                return GetUserLimitRef;
            }
        }

        //-------------------------
        // Ziskani vsech uzivatelu
        //-------------------------
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetUserIDsDelegate(
                                [Out] int[] ids, int maxCount);
        /// <summary>
        /// [Out] int array with maxCount beside it: int is blittable, so the array is pinned and
        /// written in place; maxCount is a separate argument, so a value above ids.Length would let
        /// the native side write past the array.
        /// </summary>
        private static GetUserIDsDelegate GetUserIDsRef;
        internal static GetUserIDsDelegate IEngine_GetUserIDs
        {
            get
            {
                if (GetUserIDsRef == null)
                {
                    GetUserIDsRef = LoadProcedure<GetUserIDsDelegate>("IEngine_GetUserIDs");
                }
                return GetUserIDsRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetAllUserIDsDelegate(
                                IE_PROXIMITY_COLLECTION_PTR collection);
        /// <summary>
        /// Takes a collection pointer of the same alias type used by InitCollectionDelegate and the
        /// other collection delegates above.
        /// </summary>
        private static GetAllUserIDsDelegate GetAllUserIDsRef;
        internal static GetAllUserIDsDelegate IEngine_GetAllUserIDs
        {
            get
            {
                if (GetAllUserIDsRef == null)
                {
                    GetAllUserIDsRef = LoadProcedure<GetAllUserIDsDelegate>("IEngine_GetAllUserIDs");
                }
                return GetAllUserIDsRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetUserIDsByQueryDelegate(
                                IE_PROXIMITY_COLLECTION_PTR collection,
                                byte[] query);
        /// <summary>
        /// query is a pinned byte array without a length, so its end must be recognizable from the
        /// bytes; the collection pointer comes first.
        /// </summary>
        private static GetUserIDsByQueryDelegate GetUserIDsByQueryRef;
        internal static GetUserIDsByQueryDelegate IEngine_GetUserIDsByQuery
        {
            get
            {
                if (GetUserIDsByQueryRef == null)
                {
                    GetUserIDsByQueryRef = LoadProcedure<GetUserIDsByQueryDelegate>("IEngine_GetUserIDsByQuery");
                }
                return GetUserIDsByQueryRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int UserExistsDelegate(
                                int id, out int exists);
        /// <summary>
        /// The export is IEngine_UserExists, but the cache field is named UserExistRef; id is
        /// passed by value and the result arrives through an out int rather than a bool.
        /// </summary>
        private static UserExistsDelegate UserExistRef;
        internal static UserExistsDelegate IEngine_UserExists
        {
            get
            {
                if (UserExistRef == null)
                {
                    UserExistRef = LoadProcedure<UserExistsDelegate>("IEngine_UserExists");
                }
                return UserExistRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetUserIfExistsDelegate(
                                IE_BUFFER_PTR user, int id,
                                out int exists);
        /// <summary>
        /// Takes a user pointer, an id by value and an out int; the out value is an int, so no BOOL
        /// conversion is applied to it.
        /// </summary>
        private static GetUserIfExistsDelegate GetUserIfExistsRef;
        internal static GetUserIfExistsDelegate IEngine_GetUserIfExists
        {
            get
            {
                if (GetUserIfExistsRef == null)
                {
                    GetUserIfExistsRef = LoadProcedure<GetUserIfExistsDelegate>("IEngine_GetUserIfExists");
                }
                return GetUserIfExistsRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetUserDelegate(
                                IE_BUFFER_PTR user, int id);
        /// <summary>
        /// The pointer comes first and the id second, both by value; the int result is the only
        /// thing returned.
        /// </summary>
        private static GetUserDelegate GetUserRef;
        internal static GetUserDelegate IEngine_GetUser
        {
            get
            {
                if (GetUserRef == null)
                {
                    GetUserRef = LoadProcedure<GetUserDelegate>("IEngine_GetUser");
                }
                return GetUserRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int RegisterUserDelegate(
                                IE_BUFFER_PTR user,
                                out int id);
        /// <summary>
        /// id is an out int, so the native side writes it into the caller's variable, separately
        /// from the int return.
        /// </summary>
        private static RegisterUserDelegate RegisterUserRef;
        internal static RegisterUserDelegate IEngine_RegisterUser
        {
            get
            {
                if (RegisterUserRef == null)
                {
                    RegisterUserRef = LoadProcedure<RegisterUserDelegate>("IEngine_RegisterUser");
                }
                return RegisterUserRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int RegisterUserAsDelegate(
                                IE_BUFFER_PTR user, int id);
        /// <summary>
        /// Unlike RegisterUserDelegate, the id is an input passed by value rather than an output.
        /// </summary>
        private static RegisterUserAsDelegate RegisterUserAsRef;
        internal static RegisterUserAsDelegate IEngine_RegisterUserAs
        {
            get
            {
                if (RegisterUserAsRef == null)
                {
                    RegisterUserAsRef = LoadProcedure<RegisterUserAsDelegate>("IEngine_RegisterUserAs");
                }
                return RegisterUserAsRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int UpdateUserDelegate(
                                IE_BUFFER_PTR user, int id);
        /// <summary>
        /// Same shape as RegisterUserAsDelegate, a pointer and an id by value; the two differ only
        /// in the export they resolve.
        /// </summary>
        private static UpdateUserDelegate UpdateUserRef;
        internal static UpdateUserDelegate IEngine_UpdateUser
        {
            get
            {
                if (UpdateUserRef == null)
                {
                    UpdateUserRef = LoadProcedure<UpdateUserDelegate>("IEngine_UpdateUser");
                }
                return UpdateUserRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int RemoveUserDelegate(
                                int id);
        /// <summary>
        /// Takes only an id by value, with no user pointer.
        /// </summary>
        private static RemoveUserDelegate RemoveUserRef;
        internal static RemoveUserDelegate IEngine_RemoveUser
        {
            get
            {
                if (RemoveUserRef == null)
                {
                    RemoveUserRef = LoadProcedure<RemoveUserDelegate>("IEngine_RemoveUser");
                }
                return RemoveUserRef;
            }
        }

        //--------------------
        // Hledani uzivatelu
        //--------------------
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int FindUserDelegate(
                                IE_BUFFER_PTR user,
                                [Out] int[] ids, [Out] int[] scores);
        /// <summary>
        /// ids and scores are pinned int arrays that the native side writes into; neither their
        /// lengths nor a count is passed, so both have to be allocated large enough before the
        /// call.
        /// </summary>
        private static FindUserDelegate FindUserRef;
        internal static FindUserDelegate IEngine_FindUser
        {
            get
            {
                if (FindUserRef == null)
                {
                    FindUserRef = LoadProcedure<FindUserDelegate>("IEngine_FindUser");
                }
                return FindUserRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int FindUserInSelectionDelegate(
                                IE_BUFFER_PTR user,
                                int selectionCount, int[] selectedIds,
                                [Out] int[] ids, [Out] int[] scores);
        /// <summary>
        /// selectedIds carries no direction attribute; as an int array it is pinned and passed as
        /// the address of its first element, with selectionCount passed beside it. The two [Out]
        /// arrays get no length, as in FindUserDelegate.
        /// </summary>
        private static FindUserInSelectionDelegate FindUserInSelectionRef;
        internal static FindUserInSelectionDelegate IEngine_FindUserInSelection
        {
            get
            {
                if (FindUserInSelectionRef == null)
                {
                    FindUserInSelectionRef = LoadProcedure<FindUserInSelectionDelegate>("IEngine_FindUserInSelection");
                }
                return FindUserInSelectionRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int FindUserInMemoryDelegate(
                                IE_BUFFER_PTR user,
                                int recordCount, IntPtr[] recordsInMemory,
                                [Out] int[] ids, [Out] int[] scores);
        /// <summary>
        /// recordsInMemory is an array of IntPtr, which is blittable, so the native side receives
        /// the address of the first pointer; the pointers themselves are neither pinned nor
        /// checked, so whatever they refer to must stay valid for the call.
        /// </summary>
        private static FindUserInMemoryDelegate FindUserInMemoryRef;
        internal static FindUserInMemoryDelegate IEngine_FindUserInMemory
        {
            get
            {
                if (FindUserInMemoryRef == null)
                {
                    FindUserInMemoryRef = LoadProcedure<FindUserInMemoryDelegate>("IEngine_FindUserInMemory");
                }
                return FindUserInMemoryRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int FindUserByQueryDelegate(
                                IE_BUFFER_PTR user,
                                byte[] query,
                                [Out] int[] ids, [Out] int[] scores);
        /// <summary>
        /// query is a pinned byte array without a length; the [Out] ids and scores arrays are also
        /// passed without lengths, as in FindUserDelegate.
        /// </summary>
        private static FindUserByQueryDelegate FindUserByQueryRef;
        internal static FindUserByQueryDelegate IEngine_FindUserByQuery
        {
            get
            {
                if (FindUserByQueryRef == null)
                {
                    FindUserByQueryRef = LoadProcedure<FindUserByQueryDelegate>("IEngine_FindUserByQuery");
                }
                return FindUserByQueryRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int FindFingerprintDelegate(
                                IE_BUFFER_PTR user, int index,
                                [Out] int[] ids, [Out] int[] bestIndexes, [Out] int[] scores);
        /// <summary>
        /// Adds an index for the user's entry and a third [Out] array, bestIndexes; none of the
        /// three arrays has its length passed, so each must be allocated large enough beforehand.
        /// </summary>
        private static FindFingerprintDelegate FindFingerprintRef;
        internal static FindFingerprintDelegate IEngine_FindFingerprint
        {
            get
            {
                if (FindFingerprintRef == null)
                {
                    FindFingerprintRef = LoadProcedure<FindFingerprintDelegate>("IEngine_FindFingerprint");
                }
                return FindFingerprintRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int FindFingerprintInSelectionDelegate(
                                IE_BUFFER_PTR user,
                                int index, int selectionCount, int[] selectedIds,
                                [Out] int[] ids, [Out] int[] bestIndexes, [Out] int[] scores);
        /// <summary>
        /// Combines the selection arguments of FindUserInSelectionDelegate with the three [Out]
        /// arrays of FindFingerprintDelegate; selectedIds is pinned and read through its first
        /// element's address.
        /// </summary>
        private static FindFingerprintInSelectionDelegate FindFingerprintInSelectionRef;
        internal static FindFingerprintInSelectionDelegate IEngine_FindFingerprintInSelection
        {
            get
            {
                if (FindFingerprintInSelectionRef == null)
                {
                    FindFingerprintInSelectionRef = LoadProcedure<FindFingerprintInSelectionDelegate>("IEngine_FindFingerprintInSelection");
                }
                return FindFingerprintInSelectionRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int FindFingerprintInMemoryDelegate(
                                IE_BUFFER_PTR user,
                                int index, int recordCount, IE_BUFFER_PTR[] recordsInMemory,
                                [Out] int[] ids, [Out] int[] bestIndexes, [Out] int[] scores);
        /// <summary>
        /// recordsInMemory is declared as IE_BUFFER_PTR[], which is the same type as the IntPtr[]
        /// of FindUserInMemoryDelegate; the referenced memory must stay valid for the call.
        /// </summary>
        private static FindFingerprintInMemoryDelegate FindFingerprintInMemoryRef;
        internal static FindFingerprintInMemoryDelegate IEngine_FindFingerprintInMemory
        {
            get
            {
                if (FindFingerprintInMemoryRef == null)
                {
                    FindFingerprintInMemoryRef = LoadProcedure<FindFingerprintInMemoryDelegate>("IEngine_FindFingerprintInMemory");
                }
                return FindFingerprintInMemoryRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int FindFingerprintByQueryDelegate(
                                IE_BUFFER_PTR user, int index,
                                byte[] query,
                                [Out] int[] ids, [Out] int[] bestIndexes, [Out] int[] scores);
        /// <summary>
        /// query is a pinned byte array without a length, followed by the three [Out] arrays, none
        /// of which has its length passed.
        /// </summary>
        private static FindFingerprintByQueryDelegate FindFingerprintByQueryRef;
        internal static FindFingerprintByQueryDelegate IEngine_FindFingerprintByQuery
        {
            get
            {
                if (FindFingerprintByQueryRef == null)
                {
                    FindFingerprintByQueryRef = LoadProcedure<FindFingerprintByQueryDelegate>("IEngine_FindFingerprintByQuery");
                }
                return FindFingerprintByQueryRef;
            }
        }

        //-------------------------
        // Verifikace
        //-------------------------
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int MatchUserDelegate(
                                IE_BUFFER_PTR user, int id,
                                out int score);
        /// <summary>
        /// score is an out int written into the caller's variable; the user pointer and id are
        /// passed by value.
        /// </summary>
        private static MatchUserDelegate MatchUserRef;
        internal static MatchUserDelegate IEngine_MatchUser
        {
            get
            {
                if (MatchUserRef == null)
                {
                    MatchUserRef = LoadProcedure<MatchUserDelegate>("IEngine_MatchUser");
                }
                return MatchUserRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int MatchUserExDelegate(
                                IE_BUFFER_PTR user, int id,
                                out int score, out int matchinFingersCount);
        /// <summary>
        /// Adds a second out int, matchinFingersCount, to the MatchUserDelegate shape; both outputs
        /// are written into the caller's variables.
        /// </summary>
        private static MatchUserExDelegate MatchUserExRef;
        internal static MatchUserExDelegate IEngine_MatchUserEx
        {
            get
            {
                if (MatchUserExRef == null)
                {
                    MatchUserExRef = LoadProcedure<MatchUserExDelegate>("IEngine_MatchUserEx");
                }
                return MatchUserExRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int MatchUsersDelegate(
                                IE_BUFFER_PTR user1, IE_BUFFER_PTR user2,
                                out int score);
        /// <summary>
        /// Takes two user pointers by value; both are IntPtr, so swapping them still compiles.
        /// </summary>
        private static MatchUsersDelegate MatchUsersRef;
        internal static MatchUsersDelegate IEngine_MatchUsers
        {
            get
            {
                if (MatchUsersRef == null)
                {
                    MatchUsersRef = LoadProcedure<MatchUsersDelegate>("IEngine_MatchUsers");
                }
                return MatchUsersRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int MatchUsersExDelegate(
                                IE_BUFFER_PTR user1, IE_BUFFER_PTR user2,
                                out int score,
                                out int matchinFingersCount);
        /// <summary>
        /// Two pointers in and two out ints; the second out parameter mirrors the one in
        /// MatchUserExDelegate.
        /// </summary>
        private static MatchUsersExDelegate MatchUsersExRef;
        internal static MatchUsersExDelegate IEngine_MatchUsersEx
        {
            get
            {
                if (MatchUsersExRef == null)
                {
                    MatchUsersExRef = LoadProcedure<MatchUsersExDelegate>("IEngine_MatchUsersEx");
                }
                return MatchUsersExRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int MatchUsersModalitiesDelegate(
                                IE_BUFFER_PTR user1, IE_BUFFER_PTR user2,
                                int modalities,
                                out int score);
        /// <summary>
        /// modalities is a plain int rather than an enum, so any value compiles and is passed
        /// through unchanged.
        /// </summary>
        private static MatchUsersModalitiesDelegate MatchUsersModalitiesRef;
        internal static MatchUsersModalitiesDelegate IEngine_MatchUsersModalities
        {
            get
            {
                if (MatchUsersModalitiesRef == null)
                {
                    MatchUsersModalitiesRef = LoadProcedure<MatchUsersModalitiesDelegate>("IEngine_MatchUsersModalities");
                }
                return MatchUsersModalitiesRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int MatchFingerprintDelegate(
                                IE_BUFFER_PTR user, int index,
                                int id,
                                out int bestIndex, out int score);
        /// <summary>
        /// Two out ints, bestIndex and score, are written into the caller's variables; index and id
        /// are adjacent ints, so exchanging them still type-checks.
        /// </summary>
        private static MatchFingerprintDelegate MatchFingerprintRef;
        internal static MatchFingerprintDelegate IEngine_MatchFingerprint
        {
            get
            {
                if (MatchFingerprintRef == null)
                {
                    MatchFingerprintRef = LoadProcedure<MatchFingerprintDelegate>("IEngine_MatchFingerprint");
                }
                return MatchFingerprintRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int MatchFingerprintsDelegate(
                                IE_BUFFER_PTR user1, int index1,
                                IE_BUFFER_PTR user2, int index2,
                                out int score);
        /// <summary>
        /// Two pointer and index pairs; since the pointers are IntPtr and the indices int,
        /// exchanging either pair still compiles.
        /// </summary>
        private static MatchFingerprintsDelegate MatchFingerprintsRef;
        internal static MatchFingerprintsDelegate IEngine_MatchFingerprints
        {
            get
            {
                if (MatchFingerprintsRef == null)
                {
                    MatchFingerprintsRef = LoadProcedure<MatchFingerprintsDelegate>("IEngine_MatchFingerprints");
                }
                return MatchFingerprintsRef;
            }
        }

        /// <summary>
        /// Extends MatchFingerprintsDelegate with dx and dy as out ints and dAngle as an out byte,
        /// so the native side writes a single byte for the angle and full ints for the offsets.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int MatchFingerprints_transformationDelegate(
                                IE_BUFFER_PTR user1, int index1,
                                IE_BUFFER_PTR user2, int index2,
                                out int score,
                                out int dx, out int dy, out byte dAngle);
        private static MatchFingerprints_transformationDelegate MatchFingerprints_transformationRef;
        internal static MatchFingerprints_transformationDelegate IEngine_MatchFingerprints_transformation
        {
            get
            {
                if (MatchFingerprints_transformationRef == null)
                {
                    MatchFingerprints_transformationRef = LoadProcedure<MatchFingerprints_transformationDelegate>("IEngine_MatchFingerprints_transformation");
                }
                return MatchFingerprints_transformationRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetParameterDelegate(
                                int parameter, out int paramValue);
        /// <summary>
        /// parameter is a raw int rather than an enum; the value comes back through an out int.
        /// </summary>
        private static GetParameterDelegate GetParameterRef;
        internal static GetParameterDelegate IEngine_GetParameter
        {
            get
            {
                if (GetParameterRef == null)
                {
                    GetParameterRef = LoadProcedure<GetParameterDelegate>("IEngine_GetParameter");
                }
                return GetParameterRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetParameterDelegate(
                                int parameter, int paramValue);
        /// <summary>
        /// Both arguments are plain ints passed by value, with the parameter number first and the
        /// value second.
        /// </summary>
        private static SetParameterDelegate SetParameterRef;
        internal static SetParameterDelegate IEngine_SetParameter
        {
            get
            {
                if (SetParameterRef == null)
                {
                    SetParameterRef = LoadProcedure<SetParameterDelegate>("IEngine_SetParameter");
                }
                return SetParameterRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetCryptKeyDelegate(byte[] key);
        /// <summary>
        /// key is passed as a pinned byte array with no length beside it.
        /// </summary>
        private static SetCryptKeyDelegate SetCryptKeyRef;
        internal static SetCryptKeyDelegate IEngine_SetCryptKey
        {
            get
            {
                if (SetCryptKeyRef == null)
                {
                    SetCryptKeyRef = LoadProcedure<SetCryptKeyDelegate>("IEngine_SetCryptKey");
                }
                return SetCryptKeyRef;
            }
        }

        /// <summary>
        /// IDKitVersion is marshaled according to its own layout declaration, which has to match
        /// the native structure field for field for the out value to be read correctly.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetVersionInfoDelegate(out IDKitVersion version);
        private static GetVersionInfoDelegate GetVersionInfoRef;
        internal static GetVersionInfoDelegate IEngine_GetVersionInfo
        {
            get
            {
                if (GetVersionInfoRef == null)
                {
                    GetVersionInfoRef = LoadProcedure<GetVersionInfoDelegate>("IEngine_GetVersionInfo");
                }
                return GetVersionInfoRef;
            }
        }

        /// <summary>
        /// Declared to return IntPtr rather than string: with IntPtr the marshaler leaves the
        /// returned memory untouched instead of copying the text and freeing the native buffer, and
        /// the text has to be read with one of the Marshal.PtrToString methods.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate IntPtr GetErrorMsgDelegate(int code);
        private static GetErrorMsgDelegate GetErrorMsgRef;
        internal static GetErrorMsgDelegate IEngine_GetErrorMsg
        {
            get
            {
                if (GetErrorMsgRef == null)
                {
                    GetErrorMsgRef = LoadProcedure<GetErrorMsgDelegate>("IEngine_GetErrorMsg");
                }
                return GetErrorMsgRef;
            }
        }

        /// <summary>
        /// Returns a raw pointer like GetErrorMsgDelegate, so the marshaler does not read or free
        /// the memory; reading the text is left to the code that calls it.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate IntPtr GetProductStringDelegate();
        private static GetProductStringDelegate GetProductStringRef;
        internal static GetProductStringDelegate IEngine_GetProductString
        {
            get
            {
                if (GetProductStringRef == null)
                {
                    GetProductStringRef = LoadProcedure<GetProductStringDelegate>("IEngine_GetProductString");
                }
                return GetProductStringRef;
            }
        }

        /// <summary>
        /// Returns a pointer like GetErrorMsgDelegate and also writes an int through ref, so the
        /// caller must assign error before the call and reads the native side's value afterwards.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate IntPtr GetServiceStateDelegate(ref int error);
        private static GetServiceStateDelegate GetServiceStateRef;
        internal static GetServiceStateDelegate IEngine_GetServiceState
        {
            get
            {
                if (GetServiceStateRef == null)
                {
                    GetServiceStateRef = LoadProcedure<GetServiceStateDelegate>("IEngine_GetServiceState");
                }
                return GetServiceStateRef;
            }
        }

        /// <summary>
        /// filename is a byte array, so no character conversion happens; its end must be
        /// recognizable from the bytes since no length is sent.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetLogFileDelegate(byte[] filename);
        /// <summary>
        /// Unlike the other cache fields, this one is internal, so other code in the assembly can
        /// read or overwrite it; any non-null delegate stored here is returned by the property
        /// without a lookup.
        /// </summary>
        internal static SetLogFileDelegate SetLogFileRef;
        internal static SetLogFileDelegate IEngine_SetLogFile
        {

            get
            {
                if (SetLogFileRef == null)
                {
                    SetLogFileRef = LoadProcedure<SetLogFileDelegate>("IEngine_SetLogFile");
                }
                return SetLogFileRef;
            }
        }

        //-------------------------
        // Podpora pro obliceje
        //-------------------------
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int AddFaceDelegate(
                                IntPtr user,
                                IntPtr image, int imgSize,
                                int minEyeDist, int maxEyeDist);
        /// <summary>
        /// The face delegates use plain IntPtr instead of the IE_BUFFER_PTR alias; the types are
        /// identical, so the same pointer values type-check. minEyeDist and maxEyeDist are ints by
        /// value, and the image memory must stay pinned for the call.
        /// </summary>
        private static AddFaceDelegate AddFaceRef;
        internal static AddFaceDelegate IEngine_AddFace
        {
            get
            {
                if (AddFaceRef == null)
                {
                    AddFaceRef = LoadProcedure<AddFaceDelegate>("IEngine_AddFace");
                }
                return AddFaceRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int AddFaceTemplateDelegate(
                                IntPtr user,
                                IntPtr templateData, int length);
        /// <summary>
        /// Template data goes as a raw pointer with length beside it; no position argument is
        /// taken.
        /// </summary>
        private static AddFaceTemplateDelegate AddFaceTemplateRef;
        internal static AddFaceTemplateDelegate IEngine_AddFaceTemplate
        {
            get
            {
                if (AddFaceTemplateRef == null)
                {
                    AddFaceTemplateRef = LoadProcedure<AddFaceTemplateDelegate>("IEngine_AddFaceTemplate");
                }
                return AddFaceTemplateRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int AddFaceRAWDelegate(
                                IntPtr user,
                                IntPtr rawImage, int width, int height,
                                int minEyeDist, int maxEyeDist);
        /// <summary>
        /// RAW form of AddFaceDelegate: width and height replace the single size; the eye distance
        /// ints follow at the end.
        /// </summary>
        private static AddFaceRAWDelegate AddFaceRAWRef;
        internal static AddFaceRAWDelegate IEngine_AddFaceRAW
        {
            get
            {
                if (AddFaceRAWRef == null)
                {
                    AddFaceRAWRef = LoadProcedure<AddFaceRAWDelegate>("IEngine_AddFaceRAW");
                }
                return AddFaceRAWRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetFaceDelegate(
                                IntPtr user, int index,
                                IntPtr image, int imgSize,
                                int minEyeDist, int maxEyeDist);
        /// <summary>
        /// Adds an int index after the user pointer to the AddFaceDelegate shape; index and imgSize
        /// are both int, so their order relies on the declaration alone.
        /// </summary>
        private static SetFaceDelegate SetFaceRef;
        internal static SetFaceDelegate IEngine_SetFace
        {
            get
            {
                if (SetFaceRef == null)
                {
                    SetFaceRef = LoadProcedure<SetFaceDelegate>("IEngine_SetFace");
                }
                return SetFaceRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetFaceRAWDelegate(
                                IntPtr user, int index,
                                IntPtr rawImage, int width, int height,
                                int minEyeDist, int maxEyeDist);
        /// <summary>
        /// RAW form of SetFaceDelegate: index, then rawImage with width and height, then the two
        /// eye distance ints.
        /// </summary>
        private static SetFaceRAWDelegate SetFaceRAWRef;
        internal static SetFaceRAWDelegate IEngine_SetFaceRAW
        {
            get
            {
                if (SetFaceRAWRef == null)
                {
                    SetFaceRAWRef = LoadProcedure<SetFaceRAWDelegate>("IEngine_SetFaceRAW");
                }
                return SetFaceRAWRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetFaceTemplateDelegate(
                                IntPtr user, int index,
                                IntPtr templateData, int length);
        /// <summary>
        /// Replaces an entry from template data given as a raw pointer and length; the memory
        /// behind the pointer must stay valid for the call.
        /// </summary>
        private static SetFaceTemplateDelegate SetFaceTemplateRef;
        internal static SetFaceTemplateDelegate IEngine_SetFaceTemplate
        {
            get
            {
                if (SetFaceTemplateRef == null)
                {
                    SetFaceTemplateRef = LoadProcedure<SetFaceTemplateDelegate>("IEngine_SetFaceTemplate");
                }
                return SetFaceTemplateRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetFaceTemplateDelegate(
                                IntPtr user, int index,
                                IntPtr templateData, ref int length);
        /// <summary>
        /// templateData is a caller-owned buffer and length is passed in and read back, the same
        /// pattern as GetFingerprintImageDelegate.
        /// </summary>
        private static GetFaceTemplateDelegate GetFaceTemplateRef;
        internal static GetFaceTemplateDelegate IEngine_GetFaceTemplate
        {
            get
            {
                if (GetFaceTemplateRef == null)
                {
                    GetFaceTemplateRef = LoadProcedure<GetFaceTemplateDelegate>("IEngine_GetFaceTemplate");
                }
                return GetFaceTemplateRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int RemoveFaceDelegate(
                                IntPtr user, int index);
        /// <summary>
        /// Takes the pointer and an int index; no range check happens on the managed side.
        /// </summary>
        private static RemoveFaceDelegate RemoveFaceRef;
        internal static RemoveFaceDelegate IEngine_RemoveFace
        {
            get
            {
                if (RemoveFaceRef == null)
                {
                    RemoveFaceRef = LoadProcedure<RemoveFaceDelegate>("IEngine_RemoveFace");
                }
                return RemoveFaceRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetFaceCountDelegate(
                                IntPtr user, out int count);
        /// <summary>
        /// The count is written into the caller's int through the out parameter.
        /// </summary>
        private static GetFaceCountDelegate GetFaceCountRef;
        internal static GetFaceCountDelegate IEngine_GetFaceCount
        {
            get
            {
                if (GetFaceCountRef == null)
                {
                    GetFaceCountRef = LoadProcedure<GetFaceCountDelegate>("IEngine_GetFaceCount");
                }
                return GetFaceCountRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int MatchFaceDelegate(
                                IntPtr user, int index,
                                int uid,
                                out int bestIndex, out int score);
        /// <summary>
        /// uid is passed by value after index; bestIndex and score are out ints written into the
        /// caller's variables.
        /// </summary>
        private static MatchFaceDelegate MatchFaceRef;
        internal static MatchFaceDelegate IEngine_MatchFace
        {
            get
            {
                if (MatchFaceRef == null)
                {
                    MatchFaceRef = LoadProcedure<MatchFaceDelegate>("IEngine_MatchFace");
                }
                return MatchFaceRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int MatchFacesDelegate(
                                IntPtr user, int index,
                                IntPtr user2, int index2,
                                out int score);
        /// <summary>
        /// Two pointer and index pairs with a single out score, the same shape as
        /// MatchFingerprintsDelegate.
        /// </summary>
        private static MatchFacesDelegate MatchFacesRef;
        internal static MatchFacesDelegate IEngine_MatchFaces
        {
            get
            {
                if (MatchFacesRef == null)
                {
                    MatchFacesRef = LoadProcedure<MatchFacesDelegate>("IEngine_MatchFaces");
                }
                return MatchFacesRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetFaceQualityDelegate(
                                IntPtr user, int index,
                                out int quality);
        /// <summary>
        /// quality is an out int written into the caller's variable.
        /// </summary>
        private static GetFaceQualityDelegate GetFaceQualityRef;
        internal static GetFaceQualityDelegate IEngine_GetFaceQuality
        {
            get
            {
                if (GetFaceQualityRef == null)
                {
                    GetFaceQualityRef = LoadProcedure<GetFaceQualityDelegate>("IEngine_GetFaceQuality");
                }
                return GetFaceQualityRef;
            }
        }

        //-------------------------
        // Podpora pro velke tisky
        //-------------------------
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int AddLargePrintDelegate(
                                IntPtr user, LargePrintPosition position,
                                IntPtr image, int imgSize);
        /// <summary>
        /// LargePrintPosition is passed by value as its underlying integer and comes before the
        /// image pointer, whose memory must stay pinned for the call.
        /// </summary>
        private static AddLargePrintDelegate AddLargePrintRef;
        internal static AddLargePrintDelegate IEngine_AddLargePrint
        {
            get
            {
                if (AddLargePrintRef == null)
                {
                    AddLargePrintRef = LoadProcedure<AddLargePrintDelegate>("IEngine_AddLargePrint");
                }
                return AddLargePrintRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int AddLargePrintTemplateDelegate(
                                IntPtr user,
                                IntPtr templateData, int length);
        /// <summary>
        /// Template data as a raw pointer and length, without a position argument.
        /// </summary>
        private static AddLargePrintTemplateDelegate AddLargePrintTemplateRef;
        internal static AddLargePrintTemplateDelegate IEngine_AddLargePrintTemplate
        {
            get
            {
                if (AddLargePrintTemplateRef == null)
                {
                    AddLargePrintTemplateRef = LoadProcedure<AddLargePrintTemplateDelegate>("IEngine_AddLargePrintTemplate");
                }
                return AddLargePrintTemplateRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int AddLargePrintRAWDelegate(
                                IntPtr user, LargePrintPosition position,
                                IntPtr rawImage, int width, int height);
        /// <summary>
        /// RAW form of AddLargePrintDelegate: width and height replace the single size.
        /// </summary>
        private static AddLargePrintRAWDelegate AddLargePrintRAWRef;
        internal static AddLargePrintRAWDelegate IEngine_AddLargePrintRAW
        {
            get
            {
                if (AddLargePrintRAWRef == null)
                {
                    AddLargePrintRAWRef = LoadProcedure<AddLargePrintRAWDelegate>("IEngine_AddLargePrintRAW");
                }
                return AddLargePrintRAWRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetLargePrintDelegate(
                                IntPtr user, int index, LargePrintPosition position,
                                IntPtr image, int imgSize);
        /// <summary>
        /// Adds an int index after the user pointer to the AddLargePrintDelegate shape.
        /// </summary>
        private static SetLargePrintDelegate SetLargePrintRef;
        internal static SetLargePrintDelegate IEngine_SetLargePrint
        {
            get
            {
                if (SetLargePrintRef == null)
                {
                    SetLargePrintRef = LoadProcedure<SetLargePrintDelegate>("IEngine_SetLargePrint");
                }
                return SetLargePrintRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetLargePrintRAWDelegate(
                                IntPtr user, int index, LargePrintPosition position,
                                IntPtr rawImage, int width, int height);
        /// <summary>
        /// RAW form of SetLargePrintDelegate, with index, position, rawImage, width and height in
        /// that order.
        /// </summary>
        private static SetLargePrintRAWDelegate SetLargePrintRAWRef;
        internal static SetLargePrintRAWDelegate IEngine_SetLargePrintRAW
        {
            get
            {
                if (SetLargePrintRAWRef == null)
                {
                    SetLargePrintRAWRef = LoadProcedure<SetLargePrintRAWDelegate>("IEngine_SetLargePrintRAW");
                }
                return SetLargePrintRAWRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetLargePrintTemplateDelegate(
                                IntPtr user, int index,
                                IntPtr templateData, int length);
        /// <summary>
        /// Replaces an entry from a template pointer and length; no position argument is passed.
        /// </summary>
        private static SetLargePrintTemplateDelegate SetLargePrintTemplateRef;
        internal static SetLargePrintTemplateDelegate IEngine_SetLargePrintTemplate
        {
            get
            {
                if (SetLargePrintTemplateRef == null)
                {
                    SetLargePrintTemplateRef = LoadProcedure<SetLargePrintTemplateDelegate>("IEngine_SetLargePrintTemplate");
                }
                return SetLargePrintTemplateRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetLargePrintTemplateDelegate(
                                IntPtr user, int index,
                                IntPtr templateData, ref int length);
        /// <summary>
        /// Caller-owned buffer with a length passed in and read back.
        /// </summary>
        private static GetLargePrintTemplateDelegate GetLargePrintTemplateRef;
        internal static GetLargePrintTemplateDelegate IEngine_GetLargePrintTemplate
        {
            get
            {
                if (GetLargePrintTemplateRef == null)
                {
                    GetLargePrintTemplateRef = LoadProcedure<GetLargePrintTemplateDelegate>("IEngine_GetLargePrintTemplate");
                }
                return GetLargePrintTemplateRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int RemoveLargePrintDelegate(
                                IntPtr user, int index);
        /// <summary>
        /// Takes the pointer and an int index; the managed side performs no range check.
        /// </summary>
        private static RemoveLargePrintDelegate RemoveLargePrintRef;
        internal static RemoveLargePrintDelegate IEngine_RemoveLargePrint
        {
            get
            {
                if (RemoveLargePrintRef == null)
                {
                    RemoveLargePrintRef = LoadProcedure<RemoveLargePrintDelegate>("IEngine_RemoveLargePrint");
                }
                return RemoveLargePrintRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetLargePrintCountDelegate(
                                IntPtr user, out int count);
        /// <summary>
        /// The count is written into the caller's int through the out parameter.
        /// </summary>
        private static GetLargePrintCountDelegate GetLargePrintCountRef;
        internal static GetLargePrintCountDelegate IEngine_GetLargePrintCount
        {
            get
            {
                if (GetLargePrintCountRef == null)
                {
                    GetLargePrintCountRef = LoadProcedure<GetLargePrintCountDelegate>("IEngine_GetLargePrintCount");
                }
                return GetLargePrintCountRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int MatchLargePrintDelegate(
                                IntPtr user, int index,
                                int uid,
                                out int bestIndex, out int score);
        /// <summary>
        /// uid is passed by value; bestIndex and score are out ints written into the caller's
        /// variables.
        /// </summary>
        private static MatchLargePrintDelegate MatchLargePrintRef;
        internal static MatchLargePrintDelegate IEngine_MatchLargePrint
        {
            get
            {
                if (MatchLargePrintRef == null)
                {
                    MatchLargePrintRef = LoadProcedure<MatchLargePrintDelegate>("IEngine_MatchLargePrint");
                }
                return MatchLargePrintRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int MatchLargePrintsDelegate(
                                IntPtr user, int index,
                                IntPtr user2, int index2,
                                out int score);
        /// <summary>
        /// Two pointer and index pairs with one out score.
        /// </summary>
        private static MatchLargePrintsDelegate MatchLargePrintsRef;
        internal static MatchLargePrintsDelegate IEngine_MatchLargePrints
        {
            get
            {
                if (MatchLargePrintsRef == null)
                {
                    MatchLargePrintsRef = LoadProcedure<MatchLargePrintsDelegate>("IEngine_MatchLargePrints");
                }
                return MatchLargePrintsRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetLargePrintQualityDelegate(
                                IntPtr user, int index,
                                out int quality);
        /// <summary>
        /// quality is an out int written into the caller's variable.
        /// </summary>
        private static GetLargePrintQualityDelegate GetLargePrintQualityRef;
        internal static GetLargePrintQualityDelegate IEngine_GetLargePrintQuality
        {
            get
            {
                if (GetLargePrintQualityRef == null)
                {
                    GetLargePrintQualityRef = LoadProcedure<GetLargePrintQualityDelegate>("IEngine_GetLargePrintQuality");
                }
                return GetLargePrintQualityRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetLargePrintPositionDelegate(
                                IntPtr user, int index,
                                LargePrintPosition position);
        /// <summary>
        /// LargePrintPosition is passed by value, so a value cast from an int that names no member
        /// is passed through unchanged.
        /// </summary>
        private static SetLargePrintPositionDelegate SetLargePrintPositionRef;
        internal static SetLargePrintPositionDelegate IEngine_SetLargePrintPosition
        {
            get
            {
                if (SetLargePrintPositionRef == null)
                {
                    SetLargePrintPositionRef = LoadProcedure<SetLargePrintPositionDelegate>("IEngine_SetLargePrintPosition");
                }
                return SetLargePrintPositionRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetLargePrintPositionDelegate(
                                IntPtr user, int index,
                                out LargePrintPosition position);
        /// <summary>
        /// The position comes back through an out enum, read as LargePrintPosition whatever number
        /// the native side writes.
        /// </summary>
        private static GetLargePrintPositionDelegate GetLargePrintPositionRef;
        internal static GetLargePrintPositionDelegate IEngine_GetLargePrintPosition
        {
            get
            {
                if (GetLargePrintPositionRef == null)
                {
                    GetLargePrintPositionRef = LoadProcedure<GetLargePrintPositionDelegate>("IEngine_GetLargePrintPosition");
                }
                return GetLargePrintPositionRef;
            }
        }

        //-------------------------
        // Podpora pro duhovky
        //-------------------------
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int AddIrisDelegate(
                                IntPtr user, IrisPosition position, IrisImageType imageType,
                                IntPtr image, int imgSize);
        /// <summary>
        /// IrisPosition and IrisImageType are passed by value as their underlying integers, ahead
        /// of the image pointer and size; the image memory must stay pinned for the call.
        /// </summary>
        private static AddIrisDelegate AddIrisRef;
        internal static AddIrisDelegate IEngine_AddIris
        {
            get
            {
                if (AddIrisRef == null)
                {
                    AddIrisRef = LoadProcedure<AddIrisDelegate>("IEngine_AddIris");
                }
                return AddIrisRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int AddIrisTemplateDelegate(
                                IntPtr user,
                                IntPtr templateData, int length);
        /// <summary>
        /// Template data as a raw pointer and length, with neither position nor image type.
        /// </summary>
        private static AddIrisTemplateDelegate AddIrisTemplateRef;
        internal static AddIrisTemplateDelegate IEngine_AddIrisTemplate
        {
            get
            {
                if (AddIrisTemplateRef == null)
                {
                    AddIrisTemplateRef = LoadProcedure<AddIrisTemplateDelegate>("IEngine_AddIrisTemplate");
                }
                return AddIrisTemplateRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int AddIrisRAWDelegate(
                                IntPtr user, IrisPosition position, IrisImageType imageType,
                                IntPtr rawImage, int width, int height);
        /// <summary>
        /// RAW form of AddIrisDelegate: width and height replace the single size after the two enum
        /// arguments.
        /// </summary>
        private static AddIrisRAWDelegate AddIrisRAWRef;
        internal static AddIrisRAWDelegate IEngine_AddIrisRAW
        {
            get
            {
                if (AddIrisRAWRef == null)
                {
                    AddIrisRAWRef = LoadProcedure<AddIrisRAWDelegate>("IEngine_AddIrisRAW");
                }
                return AddIrisRAWRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetIrisDelegate(
                                IntPtr user, int index, IrisPosition position, IrisImageType imageType,
                                IntPtr image, int imgSize);
        /// <summary>
        /// Adds an int index after the user pointer to the AddIrisDelegate shape.
        /// </summary>
        private static SetIrisDelegate SetIrisRef;
        internal static SetIrisDelegate IEngine_SetIris
        {
            get
            {
                if (SetIrisRef == null)
                {
                    SetIrisRef = LoadProcedure<SetIrisDelegate>("IEngine_SetIris");
                }
                return SetIrisRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetIrisRAWDelegate(
                                IntPtr user, int index, IrisPosition position, IrisImageType imageType,
                                IntPtr rawImage, int width, int height);
        /// <summary>
        /// RAW form of SetIrisDelegate with index, position, image type, rawImage, width and height
        /// in that order.
        /// </summary>
        private static SetIrisRAWDelegate SetIrisRAWRef;
        internal static SetIrisRAWDelegate IEngine_SetIrisRAW
        {
            get
            {
                if (SetIrisRAWRef == null)
                {
                    SetIrisRAWRef = LoadProcedure<SetIrisRAWDelegate>("IEngine_SetIrisRAW");
                }
                return SetIrisRAWRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetIrisTemplateDelegate(
                                IntPtr user, int index,
                                IntPtr templateData, int length);
        /// <summary>
        /// Replaces an entry from a template pointer and length; the memory must stay valid for the
        /// call.
        /// </summary>
        private static SetIrisTemplateDelegate SetIrisTemplateRef;
        internal static SetIrisTemplateDelegate IEngine_SetIrisTemplate
        {
            get
            {
                if (SetIrisTemplateRef == null)
                {
                    SetIrisTemplateRef = LoadProcedure<SetIrisTemplateDelegate>("IEngine_SetIrisTemplate");
                }
                return SetIrisTemplateRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetIrisTemplateDelegate(
                                IntPtr user, int index,
                                IntPtr templateData, ref int length);
        /// <summary>
        /// Caller-owned buffer with a length passed in and read back.
        /// </summary>
        private static GetIrisTemplateDelegate GetIrisTemplateRef;
        internal static GetIrisTemplateDelegate IEngine_GetIrisTemplate
        {
            get
            {
                if (GetIrisTemplateRef == null)
                {
                    GetIrisTemplateRef = LoadProcedure<GetIrisTemplateDelegate>("IEngine_GetIrisTemplate");
                }
                return GetIrisTemplateRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int RemoveIrisDelegate(
                                IntPtr user, int index);
        /// <summary>
        /// Takes the pointer and an int index with no managed range check.
        /// </summary>
        private static RemoveIrisDelegate RemoveIrisRef;
        internal static RemoveIrisDelegate IEngine_RemoveIris
        {
            get
            {
                if (RemoveIrisRef == null)
                {
                    RemoveIrisRef = LoadProcedure<RemoveIrisDelegate>("IEngine_RemoveIris");
                }
                return RemoveIrisRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetIrisCountDelegate(
                                IntPtr user, out int count);
        /// <summary>
        /// The count is written into the caller's int through the out parameter.
        /// </summary>
        private static GetIrisCountDelegate GetIrisCountRef;
        internal static GetIrisCountDelegate IEngine_GetIrisCount
        {
            get
            {
                if (GetIrisCountRef == null)
                {
                    GetIrisCountRef = LoadProcedure<GetIrisCountDelegate>("IEngine_GetIrisCount");
                }
                return GetIrisCountRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int MatchIrisDelegate(
                                IntPtr user, int index,
                                int uid,
                                out int bestIndex, out int score);
        /// <summary>
        /// uid is passed by value; bestIndex and score are out ints.
        /// </summary>
        private static MatchIrisDelegate MatchIrisRef;
        internal static MatchIrisDelegate IEngine_MatchIris
        {
            get
            {
                if (MatchIrisRef == null)
                {
                    MatchIrisRef = LoadProcedure<MatchIrisDelegate>("IEngine_MatchIris");
                }
                return MatchIrisRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int MatchIrisesDelegate(
                                IntPtr user, int index,
                                IntPtr user2, int index2,
                                out int score);
        /// <summary>
        /// Two pointer and index pairs with one out score.
        /// </summary>
        private static MatchIrisesDelegate MatchIrisesRef;
        internal static MatchIrisesDelegate IEngine_MatchIrises
        {
            get
            {
                if (MatchIrisesRef == null)
                {
                    MatchIrisesRef = LoadProcedure<MatchIrisesDelegate>("IEngine_MatchIrises");
                }
                return MatchIrisesRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetIrisQualityDelegate(
                                IntPtr user, int index,
                                out int quality);
        /// <summary>
        /// quality is an out int written into the caller's variable.
        /// </summary>
        private static GetIrisQualityDelegate GetIrisQualityRef;
        internal static GetIrisQualityDelegate IEngine_GetIrisQuality
        {
            get
            {
                if (GetIrisQualityRef == null)
                {
                    GetIrisQualityRef = LoadProcedure<GetIrisQualityDelegate>("IEngine_GetIrisQuality");
                }
                return GetIrisQualityRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SetIrisPositionDelegate(
                                IntPtr user, int index,
                                IrisPosition position);
        /// <summary>
        /// IrisPosition is passed by value as its underlying integer.
        /// </summary>
        private static SetIrisPositionDelegate SetIrisPositionRef;
        internal static SetIrisPositionDelegate IEngine_SetIrisPosition
        {
            get
            {
                if (SetIrisPositionRef == null)
                {
                    SetIrisPositionRef = LoadProcedure<SetIrisPositionDelegate>("IEngine_SetIrisPosition");
                }
                return SetIrisPositionRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetIrisPositionDelegate(
                                IntPtr user, int index,
                                out IrisPosition position);
        /// <summary>
        /// The position comes back through an out enum, read as IrisPosition whatever number the
        /// native side writes.
        /// </summary>
        private static GetIrisPositionDelegate GetIrisPositionRef;
        internal static GetIrisPositionDelegate IEngine_GetIrisPosition
        {
            get
            {
                if (GetIrisPositionRef == null)
                {
                    GetIrisPositionRef = LoadProcedure<GetIrisPositionDelegate>("IEngine_GetIrisPosition");
                }
                return GetIrisPositionRef;
            }
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetHardwareIdDelegate(
                                IntPtr hwId, ref int length);
        /// <summary>
        /// hwId is a caller-owned buffer and length is passed in and read back; the marshaler
        /// neither allocates nor pins the memory behind hwId.
        /// </summary>
        private static GetHardwareIdDelegate GetHardwareIdRef;
        internal static GetHardwareIdDelegate IEngine_GetHardwareId
        {
            get
            {
                if (GetHardwareIdRef == null)
                {
                    GetHardwareIdRef = LoadProcedure<GetHardwareIdDelegate>("IEngine_GetHardwareId");
                }
                return GetHardwareIdRef;
            }
        }

        /// <summary>
        /// Two caller buffers, each followed by its own ref length, then five out ints written by
        /// the native side, and licFileLocation as a final pointer with no length beside it.
        /// Several int outputs are adjacent, so a misordered declaration would still compile; the
        /// order here has to match the export exactly.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GetLicenseInformationDelegate(
                                IntPtr hwId, ref int hwId_length,
                                IntPtr clientId, ref int clientId_length,
                                out int userLimit, out int clientLimit,
                                out int expYear, out int expMonth, out int expDay,
                                IntPtr licFileLocation);
        private static GetLicenseInformationDelegate GetLicenseInformationRef;
        internal static GetLicenseInformationDelegate IEngine_GetLicenseInformation
        {
            get
            {
                if (GetLicenseInformationRef == null)
                {
                    GetLicenseInformationRef = LoadProcedure<GetLicenseInformationDelegate>("IEngine_GetLicenseInformation");
                }
                return GetLicenseInformationRef;
            }
        }
    }
}
