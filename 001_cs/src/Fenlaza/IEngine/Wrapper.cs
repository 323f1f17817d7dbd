/*
 * Exposes the native biometric engine as static C# methods. Each method calls one Dll entry point
 * and turns any return code other than IEngineExceptionCode.Ok into an IEngineException that
 * carries that code. Per-user calls pass the handle from UserWrapper.IEngineUser and then call
 * GC.KeepAlive, so the wrapper stays reachable until the native call returns. Managed byte arrays
 * travel through a disposable BufferWrapper, and strings travel as UTF-8 bytes with a trailing
 * zero. Methods that return data of variable size call the native function twice: first with
 * IntPtr.Zero or null to learn the size, then with a buffer of that size. Calls that add or
 * replace user data report a size to the wrapper's pressure methods, and clear or remove calls
 * pass zero.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Fenlaza.IEngine
{
    /// <summary>
    /// Declares no fields, so all state lives in the native library and in the UserWrapper and
    /// BufferWrapper objects that callers pass in. Every method reports failure by throwing, never
    /// through a return value.
    /// </summary>
    internal class Wrapper
    {
        /// <summary>
        /// Passes the native status straight through as the exception code. Nothing in this class
        /// records that the library was unloaded, so later calls still go directly to Dll.
        /// </summary>
        public static void UnloadLibrary()
        {
            int res = Dll.UnloadLibrary();
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
        }

        /// <summary>
        /// Takes no arguments and checks only the status code. The shown code enforces no order
        /// between this call, the InitClient or InitWithLicense calls, Connect and TerminateModule.
        /// </summary>
        public static void InitModule()
        {
            int res = Dll.IEngine_InitModule();
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
        }

        /// <summary>
        /// The connection string reaches the native side as a zero-terminated UTF-8 byte array.
        /// </summary>
        public static void InitClient(string connectionString)
        {
            // Appending "\0" gives the native side an explicit terminator. In C#, null + "\0" is
            // just "\0", so a null connectionString arrives as a single zero byte instead of
            // throwing here.
            byte[] connectionStringArray = System.Text.Encoding.UTF8.GetBytes(connectionString + "\0");
            int res = Dll.IEngine_InitClient(connectionStringArray);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
        }

        /// <summary>
        /// The license bytes are passed directly with their length, with no BufferWrapper. A null
        /// array throws NullReferenceException at license.Length before the native call is made.
        /// </summary>
        public static void InitWithLicense(byte[] license)
        {
            int res = Dll.IEngine_InitWithLicense(license, license.Length);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
        }

        /// <summary>
        /// Checks only the status code. No managed state is reset, because this class keeps none.
        /// </summary>
        public static void TerminateModule()
        {
            int res = Dll.IEngine_TerminateModule();
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
        }

        /// <summary>
        /// Clears the user's native contents. After success it passes 0 to UpdatePressure, because
        /// the data that earlier adds reported is gone. If the native call fails, the throw leaves
        /// the pressure value untouched.
        /// </summary>
        public static void ClearUser(UserWrapper user)
        {
            int res = Dll.IEngine_ClearUser(user.IEngineUser);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            user.UpdatePressure(0);
            // Keeps the wrapper reachable past the native call and the pressure update, so it
            // cannot be collected or finalized while its handle is still in use.
            GC.KeepAlive(user);
        }

        /// <summary>
        /// Copies the image into a BufferWrapper and passes buffer.Size as the byte count. The
        /// using block disposes the buffer whether the call succeeds or throws.
        /// </summary>
        public static void AddFingerprint(UserWrapper user, FingerPosition position, byte[] image)
        {
            using (var buffer = new BufferWrapper(image))
            {
                int res = Dll.IEngine_AddFingerprint(user.IEngineUser, position, buffer.Buffer, buffer.Size);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }
                // The pressure step is the input size plus a fixed 1000. For example, a 20000-byte
                // image passes 21000. It is skipped on failure because the throw leaves the block
                // first.
                user.AdjustPressure(image.Length + 1000);
                // The user and the buffer both stay reachable until after the call, so neither can
                // be collected while the native side may still read through its pointer.
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Unlike AddFingerprint, this passes no byte count: only the buffer pointer, width and
        /// height reach the native side.
        /// </summary>
        public static void AddFingerprintRAW(UserWrapper user, FingerPosition position, byte[] rawImage, Int32 width, Int32 height)
        {
            using (var buffer = new BufferWrapper(rawImage))
            {
                int res = Dll.IEngine_AddFingerprintRAW(user.IEngineUser, position, buffer.Buffer, width, height);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                // The pressure step uses the raw array length plus 1000. For example, a 640x480
                // one-byte-per-pixel array of 307200 bytes passes 308200.
                user.AdjustPressure(rawImage.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Copies entry fromIndex of fromUser into this user on the native side. withImage is
        /// forwarded as given. No managed buffer is involved and no pressure is reported, so only
        /// the two user wrappers are kept alive.
        /// </summary>
        public static void AddFingerprintFromUser(UserWrapper user, UserWrapper fromUser, int fromIndex, bool withImage)
        {
            int res = Dll.IEngine_AddFingerprintFromUser(user.IEngineUser, fromUser.IEngineUser, fromIndex, withImage);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            GC.KeepAlive(user);
            GC.KeepAlive(fromUser);
        }

        /// <summary>
        /// minEyeDist and maxEyeDist are forwarded unchecked, and their valid range is decided by
        /// the native call. The buffer, pressure and keep-alive steps match AddFingerprint.
        /// </summary>
        public static void AddFace(UserWrapper user, byte[] image, int minEyeDist, int maxEyeDist)
        {
            using (var buffer = new BufferWrapper(image))
            {
                int res = Dll.IEngine_AddFace(user.IEngineUser, buffer.Buffer, buffer.Size, minEyeDist, maxEyeDist);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(image.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Takes template bytes instead of an image and passes buffer.Size as the length. Pressure
        /// grows by the template length plus 1000.
        /// </summary>
        public static void AddFaceTemplate(UserWrapper user, byte[] templateData)
        {
            using (var buffer = new BufferWrapper(templateData))
            {
                int res = Dll.IEngine_AddFaceTemplate(user.IEngineUser, buffer.Buffer, buffer.Size);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(templateData.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Raw face input: width, height and the two eye-distance limits are passed, but no byte
        /// count. Pressure uses rawImage.Length plus 1000.
        /// </summary>
        public static void AddFaceRAW(UserWrapper user, byte[] rawImage, Int32 width, Int32 height, Int32 minEyeDist, Int32 maxEyeDist)
        {
            using (var buffer = new BufferWrapper(rawImage))
            {
                int res = Dll.IEngine_AddFaceRAW(user.IEngineUser, buffer.Buffer, width, height, minEyeDist, maxEyeDist);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(rawImage.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Same as AddFingerprint, except that a LargePrintPosition selects the slot type. The
        /// pressure step is image.Length plus 1000.
        /// </summary>
        public static void AddLargePrint(UserWrapper user, LargePrintPosition position, byte[] image)
        {
            using (var buffer = new BufferWrapper(image))
            {
                int res = Dll.IEngine_AddLargePrint(user.IEngineUser, position, buffer.Buffer, buffer.Size);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(image.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Passes both the iris position and the image type alongside the buffer and its size.
        /// Pressure grows by image.Length plus 1000.
        /// </summary>
        public static void AddIris(UserWrapper user, IrisPosition position, IrisImageType imageType, byte[] image)
        {
            using (var buffer = new BufferWrapper(image))
            {
                int res = Dll.IEngine_AddIris(user.IEngineUser, position, imageType, buffer.Buffer, buffer.Size);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(image.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Large-print template counterpart of AddFaceTemplate. The buffer size is passed, and
        /// pressure grows by templateData.Length plus 1000.
        /// </summary>
        public static void AddLargePrintTemplate(UserWrapper user, byte[] templateData)
        {
            using (var buffer = new BufferWrapper(templateData))
            {
                int res = Dll.IEngine_AddLargePrintTemplate(user.IEngineUser, buffer.Buffer, buffer.Size);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }
                user.AdjustPressure(templateData.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Iris template counterpart of AddFaceTemplate, with identical size, pressure and
        /// keep-alive handling.
        /// </summary>
        public static void AddIrisTemplate(UserWrapper user, byte[] templateData)
        {
            using (var buffer = new BufferWrapper(templateData))
            {
                int res = Dll.IEngine_AddIrisTemplate(user.IEngineUser, buffer.Buffer, buffer.Size);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(templateData.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Raw large-print input: position, width and height are passed with the pointer and no
        /// byte count. Pressure uses rawImage.Length plus 1000.
        /// </summary>
        public static void AddLargePrintRAW(UserWrapper user, LargePrintPosition position, byte[] rawImage, Int32 width, Int32 height)
        {
            using (var buffer = new BufferWrapper(rawImage))
            {
                int res = Dll.IEngine_AddLargePrintRAW(user.IEngineUser, position, buffer.Buffer, width, height);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(rawImage.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Raw iris input: position, image type, width and height go with the pointer. Pressure
        /// uses rawImage.Length plus 1000.
        /// </summary>
        public static void AddIrisRAW(UserWrapper user, IrisPosition position, IrisImageType imageType, byte[] rawImage, Int32 width, Int32 height)
        {
            using (var buffer = new BufferWrapper(rawImage))
            {
                int res = Dll.IEngine_AddIrisRAW(user.IEngineUser, position, imageType, buffer.Buffer, width, height);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(rawImage.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Replaces the fingerprint at index instead of appending. The fingerprint setters in this
        /// file report no pressure change, unlike the face, large-print and iris setters.
        /// </summary>
        public static void SetFingerprint(UserWrapper user, Int32 index, FingerPosition position, byte[] image)
        {
            using (var buffer = new BufferWrapper(image))
            {
                int res = Dll.IEngine_SetFingerprint(user.IEngineUser, index, position, buffer.Buffer, buffer.Size);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Raw replacement at index. Only the pointer, width and height describe the data, and no
        /// pressure is reported.
        /// </summary>
        public static void SetFingerprintRAW(UserWrapper user, Int32 index, FingerPosition position, byte[] rawImage, Int32 width, Int32 height)
        {
            using (var buffer = new BufferWrapper(rawImage))
            {
                int res = Dll.IEngine_SetFingerprintRAW(user.IEngineUser, index, position, buffer.Buffer, width, height);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Overwrites entry index of this user with entry fromIndex of fromUser. It mirrors
        /// AddFingerprintFromUser but targets an existing slot.
        /// </summary>
        public static void SetFingerprintFromUser(UserWrapper user, Int32 index, UserWrapper fromUser, Int32 fromIndex, bool withImage)
        {
            int res = Dll.IEngine_SetFingerprintFromUser(user.IEngineUser, index, fromUser.IEngineUser, fromIndex, withImage);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            GC.KeepAlive(user);
            GC.KeepAlive(fromUser);
        }

        /// <summary>
        /// Replaces the face at index and adds image.Length plus 1000 to the pressure. Nothing is
        /// subtracted for the entry it overwrites, so each replacement raises the reported amount
        /// again.
        /// </summary>
        public static void SetFace(UserWrapper user, Int32 index, byte[] image, int minEyeDist, int maxEyeDist)
        {
            using (var buffer = new BufferWrapper(image))
            {
                int res = Dll.IEngine_SetFace(user.IEngineUser, index, buffer.Buffer, buffer.Size, minEyeDist, maxEyeDist);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(image.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Replaces the face at index with template bytes. Pressure grows by templateData.Length
        /// plus 1000 on every successful call.
        /// </summary>
        public static void SetFaceTemplate(UserWrapper user, Int32 index, byte[] templateData)
        {
            using (var buffer = new BufferWrapper(templateData))
            {
                int res = Dll.IEngine_SetFaceTemplate(user.IEngineUser, index, buffer.Buffer, buffer.Size);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(templateData.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Raw face replacement with both eye-distance limits. Pressure grows by rawImage.Length
        /// plus 1000.
        /// </summary>
        public static void SetFaceRAW(UserWrapper user, Int32 index, byte[] rawImage, Int32 width, Int32 height, Int32 minEyeDist, Int32 maxEyeDist)
        {
            using (var buffer = new BufferWrapper(rawImage))
            {
                int res = Dll.IEngine_SetFaceRAW(user.IEngineUser, index, buffer.Buffer, width, height, minEyeDist, maxEyeDist);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(rawImage.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Replaces the large print at index with an encoded image and its size. Pressure grows by
        /// image.Length plus 1000.
        /// </summary>
        public static void SetLargePrint(UserWrapper user, Int32 index, LargePrintPosition position, byte[] image)
        {
            using (var buffer = new BufferWrapper(image))
            {
                int res = Dll.IEngine_SetLargePrint(user.IEngineUser, index, position, buffer.Buffer, buffer.Size);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(image.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Replaces the iris at index, passing the position and image type with the encoded image.
        /// Pressure grows by image.Length plus 1000.
        /// </summary>
        public static void SetIris(UserWrapper user, Int32 index, IrisPosition position, IrisImageType imageType, byte[] image)
        {
            using (var buffer = new BufferWrapper(image))
            {
                int res = Dll.IEngine_SetIris(user.IEngineUser, index, position, imageType, buffer.Buffer, buffer.Size);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(image.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Template replacement for a large print at index. Pressure grows by the template length
        /// plus 1000.
        /// </summary>
        public static void SetLargePrintTemplate(UserWrapper user, Int32 index, byte[] templateData)
        {
            using (var buffer = new BufferWrapper(templateData))
            {
                int res = Dll.IEngine_SetLargePrintTemplate(user.IEngineUser, index, buffer.Buffer, buffer.Size);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(templateData.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Template replacement for an iris at index. Pressure grows by the template length plus
        /// 1000.
        /// </summary>
        public static void SetIrisTemplate(UserWrapper user, Int32 index, byte[] templateData)
        {
            using (var buffer = new BufferWrapper(templateData))
            {
                int res = Dll.IEngine_SetIrisTemplate(user.IEngineUser, index, buffer.Buffer, buffer.Size);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(templateData.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Raw large-print replacement described by width and height only. Pressure grows by
        /// rawImage.Length plus 1000.
        /// </summary>
        public static void SetLargePrintRAW(UserWrapper user, Int32 index, LargePrintPosition position, byte[] rawImage, Int32 width, Int32 height)
        {
            using (var buffer = new BufferWrapper(rawImage))
            {
                int res = Dll.IEngine_SetLargePrintRAW(user.IEngineUser, index, position, buffer.Buffer, width, height);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(rawImage.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Raw iris replacement with position, image type and dimensions. Pressure grows by
        /// rawImage.Length plus 1000.
        /// </summary>
        public static void SetIrisRAW(UserWrapper user, Int32 index, IrisPosition position, IrisImageType imageType, byte[] rawImage, Int32 width, Int32 height)
        {
            using (var buffer = new BufferWrapper(rawImage))
            {
                int res = Dll.IEngine_SetIrisRAW(user.IEngineUser, index, position, imageType, buffer.Buffer, width, height);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(rawImage.Length + 1000);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Removes the fingerprint at index and then passes 0 to UpdatePressure, whatever data
        /// remains. For example, a user with three fingerprints who loses one is still reported as
        /// 0.
        /// </summary>
        public static void RemoveFingerprint(UserWrapper user, Int32 index)
        {
            int res = Dll.IEngine_RemoveFingerprint(user.IEngineUser, index);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            user.UpdatePressure(0);
            GC.KeepAlive(user);
        }

        /// <summary>
        /// Face removal. Like the other remove methods, it passes 0 to UpdatePressure only after
        /// the native call succeeds.
        /// </summary>
        public static void RemoveFace(UserWrapper user, Int32 index)
        {
            int res = Dll.IEngine_RemoveFace(user.IEngineUser, index);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            user.UpdatePressure(0);
            GC.KeepAlive(user);
        }

        /// <summary>
        /// Large-print removal by index, with the same reset to 0 after success.
        /// </summary>
        public static void RemoveLargePrint(UserWrapper user, Int32 index)
        {
            int res = Dll.IEngine_RemoveLargePrint(user.IEngineUser, index);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            user.UpdatePressure(0);
            GC.KeepAlive(user);
        }

        /// <summary>
        /// Iris removal by index, with the same reset to 0 after success.
        /// </summary>
        public static void RemoveIris(UserWrapper user, Int32 index)
        {
            int res = Dll.IEngine_RemoveIris(user.IEngineUser, index);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            user.UpdatePressure(0);
            GC.KeepAlive(user);
        }

        /// <summary>
        /// Changes only the recorded position of an existing fingerprint. No image data moves, so
        /// no pressure change is reported.
        /// </summary>
        public static void SetFingerPosition(UserWrapper user, Int32 index, FingerPosition position)
        {
            int res = Dll.IEngine_SetFingerPosition(user.IEngineUser, index, position);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
        }

        /// <summary>
        /// Stores arbitrary bytes on the user through a BufferWrapper, passing buffer.Size. Custom
        /// data reports no pressure change.
        /// </summary>
        public static void SetCustomData(UserWrapper user, byte[] data)
        {
            using (var buffer = new BufferWrapper(data))
            {
                int res = Dll.IEngine_SetCustomData(user.IEngineUser, buffer.Buffer, buffer.Size);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// The native call fills the out value. On failure the throw happens before the value is
        /// returned, so callers never see a partly filled count.
        /// </summary>
        public static Int32 GetFingerprintCount(UserWrapper user)
        {
            int res = Dll.IEngine_GetFingerprintCount(user.IEngineUser, out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return result;
        }

        /// <summary>
        /// Face count, read through an out parameter the same way as GetFingerprintCount.
        /// </summary>
        public static Int32 GetFaceCount(UserWrapper user)
        {
            int res = Dll.IEngine_GetFaceCount(user.IEngineUser, out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return result;
        }

        /// <summary>
        /// Large-print count, read through an out parameter the same way as GetFingerprintCount.
        /// </summary>
        public static Int32 GetLargePrintCount(UserWrapper user)
        {
            int res = Dll.IEngine_GetLargePrintCount(user.IEngineUser, out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return result;
        }

        /// <summary>
        /// Iris count, read through an out parameter the same way as GetFingerprintCount.
        /// </summary>
        public static Int32 GetIrisCount(UserWrapper user)
        {
            int res = Dll.IEngine_GetIrisCount(user.IEngineUser, out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return result;
        }

        /// <summary>
        /// Reads the stored position of the fingerprint at index. The index is passed unchecked to
        /// the native side.
        /// </summary>
        public static FingerPosition GetFingerPosition(UserWrapper user, Int32 index)
        {
            int res = Dll.IEngine_GetFingerPosition(user.IEngineUser, index, out FingerPosition result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return result;
        }

        /// <summary>
        /// Two-pass read. The first call, with IntPtr.Zero, only fills imageLength. The second call
        /// writes into a BufferWrapper of exactly that size. For example, if the first call reports
        /// 12000, a 12000-byte buffer is allocated and filled. format is passed to both calls so
        /// that the size fits the requested encoding.
        /// </summary>
        public static byte[] GetFingerprintImage(UserWrapper user, Int32 index, ImageFormat format)
        {
            Int32 imageLength = 0;
            int res = Dll.IEngine_GetFingerprintImage(user.IEngineUser, index, format, IntPtr.Zero, ref imageLength);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            using (var buffer = new BufferWrapper(imageLength))
            {
                res = Dll.IEngine_GetFingerprintImage(user.IEngineUser, index, format, buffer.Buffer, ref imageLength);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                // The result is read from buffer.Data inside the using block, before the buffer is
                // disposed at the closing brace.
                byte[] result = buffer.Data;
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
                return result;
            }
        }

        /// <summary>
        /// Asks the native side whether the fingerprint at index carries an image, through an int
        /// flag.
        /// </summary>
        public static bool FingerprintImageExists(UserWrapper user, Int32 index)
        {
            int exists = 0;

            int res = Dll.IEngine_FingeprintImageExists(user.IEngineUser, index, out exists);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);

            // Only an exact 1 counts as true. Any other value, such as 0, 2 or -1, returns false.
            return (exists == 1) ? true : false;
        }

        /// <summary>
        /// The native call writes into a fixed 256-element array and reports how many entries it
        /// used.
        /// </summary>
        public static Minutiae[] GetMinutiaePoints(UserWrapper user, Int32 index)
        {
            Int32 count = 0;
            // The capacity of 256 is not passed to the native call, only the array itself. The
            // bound check below is the only place where it is enforced on the managed side.
            Minutiae[] minutiae = new Minutiae[256];

            int res = Dll.IEngine_GetMinutiaePoints(user.IEngineUser, index, out count, minutiae);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);

            // count can not be more than max count
            if (count > 256)
            {
                throw new IEngineException(IEngineExceptionCode.Internal);
            }

            // Copies the first count entries into an array of exactly that length. For example, a
            // count of 42 returns 42 elements and drops the other 214 slots, and a count of 0
            // returns an empty array, not null.
            Minutiae[] result = new Minutiae[count];
            for (int i = 0; i < count; ++i)
            {
                result[i] = minutiae[i];
            }

            return result;
        }

        /// <summary>
        /// Same pattern as GetMinutiaePoints, but with a fixed 16-slot array. A reported count
        /// above 16 raises an Internal error, and otherwise only the used slots are returned, so a
        /// count of 3 yields three points.
        /// </summary>
        public static CriticalPoint[] GetDeltasAndCores(UserWrapper user, Int32 index)
        {
            Int32 count = 0;
            CriticalPoint[] points = new CriticalPoint[16];

            int res = Dll.IEngine_GetDeltasAndCores(user.IEngineUser, index, out count, points);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);

            // count can not be more than max count
            if (count > 16)
            {
                throw new IEngineException(IEngineExceptionCode.Internal);
            }

            CriticalPoint[] result = new CriticalPoint[count];
            for (int i = 0; i < count; ++i)
            {
                result[i] = points[i];
            }

            return result;
        }

        /// <summary>
        /// Two-pass read of a rendered minutiae image in the requested format. The size comes from
        /// the first call, and the second call fills a buffer of that size.
        /// </summary>
        public static byte[] GetMinutiaeImage(UserWrapper user, Int32 index, ImageFormat format)
        {
            Int32 imageLength = 0;
            int res = Dll.IEngine_GetMinutiaeImage(user.IEngineUser, index, format, IntPtr.Zero, ref imageLength);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            using (var buffer = new BufferWrapper(imageLength))
            {
                res = Dll.IEngine_GetMinutiaeImage(user.IEngineUser, index, format, buffer.Buffer, ref imageLength);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                byte[] result = buffer.Data;
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
                return result;
            }
        }

        /// <summary>
        /// The file name is sent as a zero-terminated UTF-8 array. No bytes come back to managed
        /// code, and only the status is checked.
        /// </summary>
        public static void SaveMinutiaeImage(UserWrapper user, Int32 index, ImageFormat format, string fileName)
        {
            byte[] fileNameArray = System.Text.Encoding.UTF8.GetBytes(fileName + "\0");
            
            int res = Dll.IEngine_SaveMinutiaeImage(user.IEngineUser, index, format, fileNameArray);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
        }

        /// <summary>
        /// Returns the native quality value for the fingerprint at index without changing its scale
        /// or range.
        /// </summary>
        public static Int32 GetFingerprintQuality(UserWrapper user, Int32 index)
        {
            int res = Dll.IEngine_GetFingerprintQuality(user.IEngineUser, index, out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return result;
        }

        /// <summary>
        /// Face quality value, returned as the native side reports it.
        /// </summary>
        public static Int32 GetFaceQuality(UserWrapper user, Int32 index)
        {
            int res = Dll.IEngine_GetFaceQuality(user.IEngineUser, index, out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return result;
        }

        /// <summary>
        /// Large-print quality value, returned as the native side reports it.
        /// </summary>
        public static Int32 GetLargePrintQuality(UserWrapper user, Int32 index)
        {
            int res = Dll.IEngine_GetLargePrintQuality(user.IEngineUser, index, out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);

            return result;
        }

        /// <summary>
        /// Iris quality value, returned as the native side reports it.
        /// </summary>
        public static Int32 GetIrisQuality(UserWrapper user, Int32 index)
        {
            int res = Dll.IEngine_GetIrisQuality(user.IEngineUser, index, out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return result;
        }

        /// <summary>
        /// Changes only the stored position of the large print at index. No data moves and no
        /// pressure change is reported.
        /// </summary>
        public static void SetLargePrintPosition(UserWrapper user, Int32 index, LargePrintPosition position)
        {
            int res = Dll.IEngine_SetLargePrintPosition(user.IEngineUser, index, position);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
        }

        /// <summary>
        /// Changes only the stored position of the iris at index. No data moves and no pressure
        /// change is reported.
        /// </summary>
        public static void SetIrisPosition(UserWrapper user, Int32 index, IrisPosition position)
        {
            int res = Dll.IEngine_SetIrisPosition(user.IEngineUser, index, position);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
        }

        /// <summary>
        /// Reads the large-print position at index through an out enum parameter.
        /// </summary>
        public static LargePrintPosition GetLargePrintPosition(UserWrapper user, Int32 index)
        {
            int res = Dll.IEngine_GetLargePrintPosition(user.IEngineUser, index, out LargePrintPosition result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return result;
        }

        /// <summary>
        /// Reads the iris position at index through an out enum parameter.
        /// </summary>
        public static IrisPosition GetIrisPosition(UserWrapper user, Int32 index)
        {
            int res = Dll.IEngine_GetIrisPosition(user.IEngineUser, index, out IrisPosition result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return result;
        }

        /// <summary>
        /// A size-then-fill read like the image getters, with one difference described at the size
        /// check below.
        /// </summary>
        public static byte[] GetCustomData(UserWrapper user)
        {
            Int32 size = 0;
            int res = Dll.IEngine_GetCustomData(user.IEngineUser, IntPtr.Zero, ref size);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);

            // A reported size of 0 or less returns null instead of allocating, so callers must
            // handle null as well as a byte array.
            if (size <= 0)
            {
                return null;
            }
            
            using (var buffer = new BufferWrapper(size))
            {
                res = Dll.IEngine_GetCustomData(user.IEngineUser, buffer.Buffer, ref size);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                byte[] result = buffer.Data;
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
                return result;
            }
        }

        /// <summary>
        /// Exports the whole user in the given template format. The first call reports
        /// templateSize, and the second fills a buffer of that size.
        /// </summary>
        public static byte[] ExportUserTemplate(UserWrapper user, TemplateFormat format)
        {
            Int32 templateSize = 0;
            int res = Dll.IEngine_ExportUserTemplate(user.IEngineUser, format, IntPtr.Zero, ref templateSize);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            using (var buffer = new BufferWrapper(templateSize))
            {
                res = Dll.IEngine_ExportUserTemplate(user.IEngineUser, format, buffer.Buffer, ref templateSize);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                byte[] result = buffer.Data;
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
                return result;
            }
        }

        /// <summary>
        /// Reads one face template by index with the same two-pass sizing. The index must stay the
        /// same across both calls for the size to fit.
        /// </summary>
        public static byte[] GetFaceTemplate(UserWrapper user, Int32 index)
        {
            Int32 templateSize = 0;
            int res = Dll.IEngine_GetFaceTemplate(user.IEngineUser, index, IntPtr.Zero, ref templateSize);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            using (var buffer = new BufferWrapper(templateSize))
            {
                res = Dll.IEngine_GetFaceTemplate(user.IEngineUser, index, buffer.Buffer, ref templateSize);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                byte[] result = buffer.Data;
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
                return result;
            }
        }

        /// <summary>
        /// Two-pass read of one large-print template at index.
        /// </summary>
        public static byte[] GetLargePrintTemplate(UserWrapper user, Int32 index)
        {
            Int32 templateSize = 0;
            int res = Dll.IEngine_GetLargePrintTemplate(user.IEngineUser, index, IntPtr.Zero, ref templateSize);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            using (var buffer = new BufferWrapper(templateSize))
            {
                res = Dll.IEngine_GetLargePrintTemplate(user.IEngineUser, index, buffer.Buffer, ref templateSize);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                byte[] result = buffer.Data;
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
                return result;
            }
        }

        /// <summary>
        /// Two-pass read of one iris template at index.
        /// </summary>
        public static byte[] GetIrisTemplate(UserWrapper user, Int32 index)
        {
            Int32 templateSize = 0;
            int res = Dll.IEngine_GetIrisTemplate(user.IEngineUser, index, IntPtr.Zero, ref templateSize);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            using (var buffer = new BufferWrapper(templateSize))
            {
                res = Dll.IEngine_GetIrisTemplate(user.IEngineUser, index, buffer.Buffer, ref templateSize);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                byte[] result = buffer.Data;
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
                return result;
            }
        }

        /// <summary>
        /// Only the buffer pointer and format reach the native import, with no byte count. Pressure
        /// grows by exactly templateData.Length, without the extra 1000 the add methods use. For
        /// example, a 5000-byte template passes 5000.
        /// </summary>
        public static void ImportUserTemplate(UserWrapper user, TemplateFormat format, byte[] templateData)
        {
            using (var buffer = new BufferWrapper(templateData))
            {
                int res = Dll.IEngine_ImportUserTemplate(user.IEngineUser, format, buffer.Buffer);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(templateData.Length);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// The same fingerIndex and maxTemplateSize go to both calls. Changing either between them
        /// would size the buffer for a different request than the one being filled.
        /// </summary>
        public static byte[] ExportCompactTemplate(UserWrapper user, int fingerIndex, int maxTemplateSize)
        {
            Int32 templateSize = 0;
            int res = Dll.IEngine_ExportCompactTemplate(user.IEngineUser, fingerIndex, maxTemplateSize, IntPtr.Zero, ref templateSize);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            using (var buffer = new BufferWrapper(templateSize))
            {
                res = Dll.IEngine_ExportCompactTemplate(user.IEngineUser, fingerIndex, maxTemplateSize, buffer.Buffer, ref templateSize);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                byte[] result = buffer.Data;
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
                return result;
            }
        }

        /// <summary>
        /// Imports a compact template under the given finger position. As with ImportUserTemplate,
        /// no byte count is passed, and pressure grows by the template length alone.
        /// </summary>
        public static void ImportCompactTemplate(UserWrapper user, byte[] templateData, FingerPosition position)
        {
            using (var buffer = new BufferWrapper(templateData))
            {
                int res = Dll.IEngine_ImportCompactTemplate(user.IEngineUser, buffer.Buffer, position);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.AdjustPressure(templateData.Length);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// serializeImages is passed to both calls, so the length from the first call matches the
        /// content written by the second.
        /// </summary>
        public static byte[] SerializeUser(UserWrapper user, bool serializeImages)
        {
            Int32 bufferLength = 0;
            int res = Dll.IEngine_SerializeUser(user.IEngineUser, serializeImages, IntPtr.Zero, ref bufferLength);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            using (var buffer = new BufferWrapper(bufferLength))
            {
                res = Dll.IEngine_SerializeUser(user.IEngineUser, serializeImages, buffer.Buffer, ref bufferLength);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                byte[] result = buffer.Data;
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
                return result;
            }
        }

        /// <summary>
        /// Loads a user from serialized bytes. This uses UpdatePressure with the serialized length,
        /// rather than AdjustPressure, so the value passed is the buffer size itself, for example
        /// 80000 for an 80000-byte buffer.
        /// </summary>
        public static void DeserializeUser(UserWrapper user, byte[] buffer)
        {
            using (var nativeBuffer = new BufferWrapper(buffer))
            {
                int res = Dll.IEngine_DeserializeUser(user.IEngineUser, nativeBuffer.Buffer);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }
                user.UpdatePressure(buffer.Length);
                GC.KeepAlive(user);
                GC.KeepAlive(nativeBuffer);
            }
        }

        /// <summary>
        /// Attaches an image to the existing fingerprint at index. It calls UpdatePressure with
        /// image.Length alone, not AdjustPressure with 1000 added as the add methods do.
        /// </summary>
        public static void AttachFingerprintImage(UserWrapper user, int index, byte[] image)
        {
            using (var buffer = new BufferWrapper(image))
            {
                int res = Dll.IEngine_AttachFingerprintImage(user.IEngineUser, index, buffer.Buffer);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                user.UpdatePressure(image.Length);
                GC.KeepAlive(user);
                GC.KeepAlive(buffer);
            }
        }

        /// <summary>
        /// Both strings are checked for null before any encoding, name first, and each failure
        /// throws NullParam. Each string then goes to the native side as a zero-terminated UTF-8
        /// array.
        /// </summary>
        public static void SetStringTag(UserWrapper user, String name, String value)
        {
            if (name == null)
            {
                throw new IEngineException(IEngineExceptionCode.NullParam);
            }

            if (value == null)
            {
                throw new IEngineException(IEngineExceptionCode.NullParam);
            }

            byte[] nameArray = System.Text.Encoding.UTF8.GetBytes(name + "\0");
            byte[] valueArray = System.Text.Encoding.UTF8.GetBytes(value + "\0");
            int res = Dll.IEngine_SetStringTag(user.IEngineUser, nameArray, valueArray);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
        }

        /// <summary>
        /// A null name throws NullParam. The value is fetched in two passes: a null array first to
        /// obtain len, then a managed array of len bytes.
        /// </summary>
        public static String GetStringTag(UserWrapper user, String name)
        {
            if (name == null)
            {
                throw new IEngineException(IEngineExceptionCode.NullParam);
            }

            byte[] nameArray = System.Text.Encoding.UTF8.GetBytes(name + "\0");
            Int32 len = 0;
            int res = Dll.IEngine_GetStringTag(user.IEngineUser, nameArray, null, ref len);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            byte[] valueArray = new byte[len];
            res = Dll.IEngine_GetStringTag(user.IEngineUser, nameArray, valueArray, ref len);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);

            // The final byte, which len includes, is left out of decoding. For example, a length
            // of 4 decodes three bytes, matching the trailing zero this class appends when it
            // sends strings.
            return System.Text.Encoding.UTF8.GetString(valueArray, 0, valueArray.Length - 1);
        }

        public static void ClearTag(UserWrapper user, String name)
        {
            if (name == null)
            {
                throw new IEngineException(IEngineExceptionCode.NullParam);
            }

            byte[] nameArray = System.Text.Encoding.UTF8.GetBytes(name + "\0");
            int res = Dll.IEngine_ClearTag(user.IEngineUser, nameArray);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
        }

        /// <summary>
        /// Asks the native side whether a tag with this name exists on the user.
        /// </summary>
        public static bool HasTag(UserWrapper user, String name)
        {
            if (name == null)
            {
                throw new IEngineException(IEngineExceptionCode.NullParam);
            }

            byte[] nameArray = System.Text.Encoding.UTF8.GetBytes(name + "\0");
            Int32 exists = 0;
            int res = Dll.IEngine_HasTag(user.IEngineUser, nameArray, out exists);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);

            // Unlike FingerprintImageExists and UserExists, which need exactly 1, any positive
            // value counts as present here.
            return (exists > 0) ? true : false;
        }

        /// <summary>
        /// Stores a 32-bit integer under the name. Only name needs a null check, because the value
        /// is a plain Int32.
        /// </summary>
        public static void SetIntTag(UserWrapper user, String name, Int32 value)
        {
            if (name == null)
            {
                throw new IEngineException(IEngineExceptionCode.NullParam);
            }

            byte[] nameArray = System.Text.Encoding.UTF8.GetBytes(name + "\0");
            int res = Dll.IEngine_SetIntTag(user.IEngineUser, nameArray, value);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
        }

        /// <summary>
        /// Returns the integer stored under name through an out value. A failing status throws
        /// before the value is returned.
        /// </summary>
        public static Int32 GetIntTag(UserWrapper user, String name)
        {
            if (name == null)
            {
                throw new IEngineException(IEngineExceptionCode.NullParam);
            }

            byte[] nameArray = System.Text.Encoding.UTF8.GetBytes(name + "\0");
            int res = Dll.IEngine_GetIntTag(user.IEngineUser, nameArray, out Int32 value);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return value;
        }

        /// <summary>
        /// Returns the number of tags on the user as reported by the native side.
        /// </summary>
        public static Int32 GetTagCount(UserWrapper user)
        {
            int res = Dll.IEngine_GetTagCount(user.IEngineUser, out Int32 count);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);

            return count;
        }

        /// <summary>
        /// offset is passed unchecked. The name is read in two passes into a managed array of the
        /// reported length, and its final byte is dropped when decoding, exactly as in
        /// GetStringTag.
        /// </summary>
        public static String GetTagName(UserWrapper user, Int32 offset)
        {
            Int32 length = 0;
            int res = Dll.IEngine_GetTagName(user.IEngineUser, offset, null, ref length);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            byte[] nameArray = new byte[length];
            res = Dll.IEngine_GetTagName(user.IEngineUser, offset, nameArray, ref length);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);

            return System.Text.Encoding.UTF8.GetString(nameArray, 0, nameArray.Length - 1);
        }

        /// <summary>
        /// Needs no user. The first call, with IntPtr.Zero, fills width and height from the BMP.
        /// </summary>
        public static byte[] ConvertBmp2RawImage(byte[] image, out Int32 width, out Int32 height)
        {
            using (var buffer = new BufferWrapper(image))
            {
                int res = Dll.IEngine_ConvertBmp2RawImage(buffer.Buffer, buffer.Size, IntPtr.Zero, out width, out height);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                // The raw buffer holds one byte per pixel, so width times height bytes are
                // allocated. For example, a 640x480 image needs 307200 bytes. The second call
                // writes pixels there and may refresh width and height.
                using (var rawBuffer = new BufferWrapper(width * height))
                {
                    res = Dll.IEngine_ConvertBmp2RawImage(buffer.Buffer, buffer.Size, rawBuffer.Buffer, out width, out height);
                    if (res != (int)IEngineExceptionCode.Ok)
                    {
                        throw new IEngineException(res);
                    }

                    byte[] result = rawBuffer.Data;
                    GC.KeepAlive(buffer);
                    GC.KeepAlive(rawBuffer);

                    return result;
                }
            }
        }

        /// <summary>
        /// The checks run in a fixed order: the dimensions must be positive, then raw must be
        /// non-null, then raw must hold at least width*height bytes. For example, 4x3 needs 12
        /// bytes, so an 11-byte array throws BadImage.
        /// </summary>
        public static byte[] ConvertRawImage2Bmp(byte[] raw, Int32 width, Int32 height)
        {
            if (width <= 0 || height <= 0)
            {
                throw new IEngineException("Image dimensions must be positive.", IEngineExceptionCode.BadValue);
            }

            if (raw == null)
            {
                throw new IEngineException(IEngineExceptionCode.NullParam);
            }

            if (raw.Length < width * height)
            {
                throw new IEngineException("Raw image buffer too small.", IEngineExceptionCode.BadImage);
            }

            using (var buffer = new BufferWrapper(raw))
            {
                // The BMP size is learned from a first call with IntPtr.Zero. The encoded output
                // is then written into a buffer of that size and returned as a byte array.
                Int32 imageBufferSize = 0;
                int res = Dll.IEngine_ConvertRawImage2Bmp(buffer.Buffer, width, height, IntPtr.Zero, ref imageBufferSize);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                using (var imageBuffer = new BufferWrapper(imageBufferSize))
                {
                    res = Dll.IEngine_ConvertRawImage2Bmp(buffer.Buffer, width, height, imageBuffer.Buffer, ref imageBufferSize);
                    if (res != (int)IEngineExceptionCode.Ok)
                    {
                        throw new IEngineException(res);
                    }

                    byte[] result = imageBuffer.Data;

                    GC.KeepAlive(buffer);
                    GC.KeepAlive(imageBuffer);

                    return result;
                }
            }
        }

        /// <summary>
        /// A null image throws NullParam before any buffer is made. image.Length is passed as the
        /// input size, and the target size comes from a first call with IntPtr.Zero.
        /// </summary>
        public static byte[] ConvertImage(byte[] image, ImageFormat format)
        {
            if (image == null)
            {
                throw new IEngineException(IEngineExceptionCode.NullParam);
            }

            using (var buffer = new BufferWrapper(image))
            {
                Int32 convertedImageSize = 0;
                int res = Dll.IEngine_ConvertImage(buffer.Buffer, image.Length, format, IntPtr.Zero, ref convertedImageSize);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                using (var convertedImageBuffer = new BufferWrapper(convertedImageSize))
                {
                    res = Dll.IEngine_ConvertImage(buffer.Buffer, image.Length, format, convertedImageBuffer.Buffer, ref convertedImageSize);
                    if (res != (int)IEngineExceptionCode.Ok)
                    {
                        throw new IEngineException(res);
                    }

                    byte[] result = convertedImageBuffer.Data;

                    GC.KeepAlive(buffer);
                    GC.KeepAlive(convertedImageBuffer);

                    return result;
                }
            }
        }

        /// <summary>
        /// Classifies a standalone encoded image without a user. result starts at 0 and is passed
        /// by ref for the native side to fill.
        /// </summary>
        public static Int32 GetFingerprintClass(byte[] image)
        {
            if (image == null)
            {
                throw new IEngineException(IEngineExceptionCode.NullParam);
            }

            using (var buffer = new BufferWrapper(image))
            {
                Int32 result = 0;
                int res = Dll.IEngine_GetFingerprintClass(buffer.Buffer, image.Length, ref result);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }
                GC.KeepAlive(buffer);

                return result;
            }
        }

        /// <summary>
        /// Same call shape as GetFingerprintClass: a null check, then a buffer, then a by-ref
        /// result. The int is returned exactly as the native side set it.
        /// </summary>
        public static Int32 GetFingerprintPresence(byte[] image)
        {
            if (image == null)
            {
                throw new IEngineException(IEngineExceptionCode.NullParam);
            }

            using (var buffer = new BufferWrapper(image))
            {
                Int32 result = 0;
                int res = Dll.IEngine_GetFingerprintPresence(buffer.Buffer, image.Length, ref result);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }
                GC.KeepAlive(buffer);

                return result;
            }
        }

        /// <summary>
        /// Sends the connection string as zero-terminated UTF-8. As in InitClient, a null string
        /// arrives as a single zero byte.
        /// </summary>
        public static void Connect(string connectionString)
        {
            byte[] connectionStringArray = System.Text.Encoding.UTF8.GetBytes(connectionString + "\0");
            int res = Dll.IEngine_Connect(connectionStringArray);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
        }

        /// <summary>
        /// Acts on the stored user set as a whole, with no user handle. Only the status is checked.
        /// </summary>
        public static void ClearDatabase()
        {
            int res = Dll.IEngine_ClearDatabase();
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
        }

        /// <summary>
        /// Returns the native user count through an out parameter.
        /// </summary>
        public static Int32 GetUserCount()
        {
            int res = Dll.IEngine_GetUserCount(out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            return result;
        }

        /// <summary>
        /// Returns the memory figure reported by the native side. Its unit is not stated here.
        /// </summary>
        public static Int32 GetMemoryUsage()
        {
            int res = Dll.IEngine_GetMemoryUsage(out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            return result;
        }

        /// <summary>
        /// Returns the native user limit through an out parameter.
        /// </summary>
        public static Int32 GetUserLimit()
        {
            int res = Dll.IEngine_GetUserLimit(out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            return result;
        }

        /// <summary>
        /// A negative maxCount throws BadValue before allocating. The returned array always has
        /// maxCount slots and is not trimmed to the number of ids written, so 0 gives an empty
        /// array.
        /// </summary>
        public static Int32[] GetUserIDs(Int32 maxCount)
        {
            if (maxCount < 0)
            {
                throw new IEngineException(IEngineExceptionCode.BadValue);
            }

            Int32[] ids = new Int32[maxCount];
            int res = Dll.IEngine_GetUserIDs(ids, maxCount);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            return ids;
        }
        
        
        /// <summary>
        /// Uses a native collection handle: create it, fill it with every id, read its size, copy
        /// that many ids into a managed array, and always free it in the finally block.
        /// </summary>
        public static Int32[] GetAllUserIDs()
        {
            IntPtr collection = Dll.IEngine_InitCollection();
            // A zero handle means the collection could not be created. This is reported as a
            // Memory error with a fixed message, because there is no native code to pass on.
            if (collection == IntPtr.Zero)
            {
                throw new IEngineException("Cannot initialize new collection", IEngineExceptionCode.Memory);
            }

            try
            {
                int res = Dll.IEngine_GetAllUserIDs(collection);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                Int32 collectionSize = 0;
                res = Dll.IEngine_GetCollectionSize(collection, out collectionSize);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                // The managed array is sized from the collection size read just before, and that
                // same size is passed as the capacity for the copy.
                Int32[] result = new Int32[collectionSize];
                res = Dll.IEngine_GetCollectionIDs(collection, result, collectionSize);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                return result;
            }
            finally
            {
                // Runs on both the success path and the failure path, so the collection is
                // released either way. A non-Ok result from the free throws its own
                // IEngineException.
                int res = Dll.IEngine_FreeCollection(collection);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }
            }
        }

        /// <summary>
        /// Follows the same collection lifecycle as GetAllUserIDs, but the native side fills the
        /// collection from a zero-terminated UTF-8 query.
        /// </summary>
        public static Int32[] GetUserIDsByQuery(String query)
        {
            byte[] queryArray = System.Text.Encoding.UTF8.GetBytes(query + "\0");

            IntPtr collection = Dll.IEngine_InitCollection();
            if (collection == IntPtr.Zero)
            {
                throw new IEngineException("Cannot initialize new collection", IEngineExceptionCode.Memory);
            }

            try
            {
                int res = Dll.IEngine_GetUserIDsByQuery(collection, queryArray);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                Int32 collectionSize = 0;
                res = Dll.IEngine_GetCollectionSize(collection, out collectionSize);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                Int32[] result = new Int32[collectionSize];
                res = Dll.IEngine_GetCollectionIDs(collection, result, collectionSize);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                return result;
            }
            finally
            {
                int res = Dll.IEngine_FreeCollection(collection);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }
            }
        }

        /// <summary>
        /// Reports whether the id is stored. Only an exact 1 from the native side returns true.
        /// </summary>
        public static bool UserExists(Int32 id)
        {
            Int32 exists = 0;
            int res = Dll.IEngine_UserExists(id, out exists);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            return (exists == 1) ? true : false;
        }

        /// <summary>
        /// Creates an empty UserWrapper and lets the native call fill it. If no user has that id,
        /// the wrapper is disposed and null is returned.
        /// </summary>
        public static UserWrapper GetUserIfExists(Int32 id)
        {
            UserWrapper result = new UserWrapper();
            try
            {
                Int32 exists = 0;
                int res = Dll.IEngine_GetUserIfExists(result.IEngineUser, id, out exists);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                if (exists == 0)
                {
                    result.Dispose();
                    return null;
                }

                // Reached only when the user was found. It then passes a fixed 1000 to
                // UpdatePressure, whatever the size of the loaded user.
                result.UpdatePressure(1000);
            }
            catch
            {
                // Any exception from the calls above disposes the new wrapper before rethrowing,
                // so a failed lookup leaves nothing undisposed. On success, disposing the returned
                // wrapper is the caller's job.
                result.Dispose();
                throw;
            }

            return result;
        }

        /// <summary>
        /// Unlike GetUserIfExists, a missing id surfaces as whatever non-Ok status the native call
        /// returns, thrown as an exception. The wrapper is disposed before the rethrow.
        /// </summary>
        public static UserWrapper GetUser(Int32 id)
        {
            UserWrapper result = new UserWrapper();
            try
            {
                int res = Dll.IEngine_GetUser(result.IEngineUser, id);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }
                result.UpdatePressure(1000);
            }
            catch
            {
                result.Dispose();
                throw;
            }

            return result;
        }

        /// <summary>
        /// Stores the user and returns the id the native side assigned, read through an out
        /// parameter.
        /// </summary>
        public static Int32 RegisterUser(UserWrapper user)
        {
            int res = Dll.IEngine_RegisterUser(user.IEngineUser, out Int32 id);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return id;
        }

        /// <summary>
        /// Stores the user under an id chosen by the caller. Whether an existing id is accepted
        /// depends on the native status.
        /// </summary>
        public static void RegisterUserAs(UserWrapper user, Int32 id)
        {
            int res = Dll.IEngine_RegisterUserAs(user.IEngineUser, id);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
        }

        /// <summary>
        /// Writes the user's current contents to the stored record with the given id.
        /// </summary>
        public static void UpdateUser(UserWrapper user, Int32 id)
        {
            int res = Dll.IEngine_UpdateUser(user.IEngineUser, id);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
        }

        /// <summary>
        /// Removes a stored user by id alone, with no user handle and so no keep-alive.
        /// </summary>
        public static void RemoveUser(Int32 id)
        {
            int res = Dll.IEngine_RemoveUser(id);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
        }

        /// <summary>
        /// ids and scores are passed as the caller allocated them. Their lengths are not passed, so
        /// their size has to suit the native search.
        /// </summary>
        public static void FindUser(UserWrapper user, Int32[] ids, Int32[] scores)
        {
            int res = Dll.IEngine_FindUser(user.IEngineUser, ids, scores);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            GC.KeepAlive(user);
        }

        /// <summary>
        /// selection.Length is passed as the count, so the native side searches exactly the ids in
        /// selection. A null selection throws NullReferenceException here.
        /// </summary>
        public static void FindUserInSelection(UserWrapper user, Int32[] selection, Int32[] ids, Int32[] scores)
        {
            int res = Dll.IEngine_FindUserInSelection(user.IEngineUser, selection.Length, selection, ids, scores);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            GC.KeepAlive(user);
        }

        /// <summary>
        /// Pins every template so the native side gets stable addresses. The handles array keeps
        /// one handle per template so that all of them can be released in the finally block.
        /// </summary>
        public static void FindUserInMemory(UserWrapper user, byte[][] templates, Int32[] ids, Int32[] scores)
        {
            IntPtr[] templatesArray = new IntPtr[templates.Length];
            GCHandle[] templateHandles = new GCHandle[templates.Length];
            try
            {
                for (int i = 0; i < templates.Length; ++i)
                {
                    // A null entry throws NullParam partway through the loop. The finally block
                    // still frees every handle pinned before it.
                    if (templates[i] == null)
                    {
                        throw new IEngineException(IEngineExceptionCode.NullParam);
                    }

                    templateHandles[i] = GCHandle.Alloc(templates[i], GCHandleType.Pinned);
                    templatesArray[i] = templateHandles[i].AddrOfPinnedObject();
                }

                // templatesArray.Length is passed as the template count. Each pointer stays valid
                // because its array remains pinned until the finally block.
                int res = Dll.IEngine_FindUserInMemory(user.IEngineUser, templatesArray.Length, templatesArray, ids, scores);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }
                GC.KeepAlive(user);
            }
            finally
            {
                // Default GCHandle slots report IsAllocated as false, so only the handles actually
                // pinned are freed. This holds on success, on a native failure and after an early
                // null check.
                foreach (var handle in templateHandles)
                {
                    if (handle.IsAllocated)
                    {
                        handle.Free();
                    }
                }
            }
        }

        /// <summary>
        /// The query goes as zero-terminated UTF-8, and results come back through the caller's ids
        /// and scores arrays.
        /// </summary>
        public static void FindUserByQuery(UserWrapper user, String query, Int32[] ids, Int32[] scores)
        {
            byte[] queryArray = System.Text.Encoding.UTF8.GetBytes(query + "\0");

            int res = Dll.IEngine_FindUserByQuery(user.IEngineUser, queryArray, ids, scores);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            GC.KeepAlive(user);
        }

        /// <summary>
        /// Searches with the fingerprint at index and fills three caller arrays. For each match,
        /// bestIndexes receives a fingerprint index, alongside its id and score.
        /// </summary>
        public static void FindFingerprint(UserWrapper user, int index, Int32[] ids, Int32[] bestIndexes, Int32[] scores)
        {
            int res = Dll.IEngine_FindFingerprint(user.IEngineUser, index, ids, bestIndexes, scores);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            GC.KeepAlive(user);
        }

        /// <summary>
        /// Restricts the fingerprint search to the ids in selection, passing selection.Length as
        /// the count.
        /// </summary>
        public static void FindFingerprintInSelection(UserWrapper user, int index, Int32[] selection, Int32[] ids, Int32[] bestIndexes, Int32[] scores)
        {
            int res = Dll.IEngine_FindFingerprintInSelection(user.IEngineUser, index, selection.Length, selection, ids, bestIndexes, scores);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            GC.KeepAlive(user);
        }

        /// <summary>
        /// Uses the same pin, call, unpin pattern as FindUserInMemory, with the fingerprint index
        /// and a bestIndexes output added.
        /// </summary>
        public static void FindFingerprintInMemory(UserWrapper user, int index, byte[][] templates, Int32[] ids, Int32[] bestIndexes, Int32[] scores)
        {
            IntPtr[] templatesArray = new IntPtr[templates.Length];
            GCHandle[] templateHandles = new GCHandle[templates.Length];
            try
            {
                for (int i = 0; i < templates.Length; ++i)
                {
                    if (templates[i] == null)
                    {
                        throw new IEngineException(IEngineExceptionCode.NullParam);
                    }

                    templateHandles[i] = GCHandle.Alloc(templates[i], GCHandleType.Pinned);
                    templatesArray[i] = templateHandles[i].AddrOfPinnedObject();
                }

                int res = Dll.IEngine_FindFingerprintInMemory(user.IEngineUser, index, templatesArray.Length, templatesArray, ids, bestIndexes, scores);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                GC.KeepAlive(user);
            }
            finally
            {
                foreach (var handle in templateHandles)
                {
                    if (handle.IsAllocated)
                    {
                        handle.Free();
                    }
                }
            }
        }

        /// <summary>
        /// Query-restricted fingerprint search, with the query sent as zero-terminated UTF-8.
        /// </summary>
        public static void FindFingerprintByQuery(UserWrapper user, int index, String query, Int32[] ids, Int32[] bestIndexes, Int32[] scores)
        {
            byte[] queryArray = System.Text.Encoding.UTF8.GetBytes(query + "\0");

            int res = Dll.IEngine_FindFingerprintByQuery(user.IEngineUser, index, queryArray, ids, bestIndexes, scores);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            GC.KeepAlive(user);
        }

        /// <summary>
        /// Calls the Ex entry point, which returns both the score and the number of matching
        /// fingers. The score is the return value, and the count comes back through
        /// matchingFingersCount.
        /// </summary>
        public static Int32 MatchUser(UserWrapper user, Int32 id, out Int32 matchingFingersCount)
        {
            int res = Dll.IEngine_MatchUserEx(user.IEngineUser, id, out Int32 result, out matchingFingersCount);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return result;
        }

        /// <summary>
        /// Matches two in-memory users and keeps both wrappers alive until after the call. Outputs
        /// follow the same order as MatchUser: the score is returned and the finger count is set
        /// through out.
        /// </summary>
        public static Int32 MatchUsers(UserWrapper user1, UserWrapper user2, out Int32 matchingFingersCount)
        {
            int res = Dll.IEngine_MatchUsersEx(user1.IEngineUser, user2.IEngineUser, out Int32 result, out matchingFingersCount);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user1);
            GC.KeepAlive(user2);
            return result;
        }

        /// <summary>
        /// ORs the selected modalities into one int mask. For example, members with the values 1
        /// and 4 give 5, a repeated member leaves the mask unchanged, and an empty array sends 0.
        /// </summary>
        public static Int32 MatchUsersModalities(UserWrapper user1, UserWrapper user2, MatchingModalities[] modalities)
        {
            Int32 modalitiesFlags = 0;
            for (int i = 0; i < modalities.Length; ++i)
            {
                modalitiesFlags |= (int)modalities[i];
            }
            
            int res = Dll.IEngine_MatchUsersModalities(user1.IEngineUser, user2.IEngineUser, modalitiesFlags, out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user1);
            GC.KeepAlive(user2);
            return result;
        }

        /// <summary>
        /// Matches one fingerprint of the user against the stored user id. It returns the score and
        /// sets bestIndex through out.
        /// </summary>
        public static Int32 MatchFingerprint(UserWrapper user, Int32 index, Int32 id, out Int32 bestIndex)
        {
            int res = Dll.IEngine_MatchFingerprint(user.IEngineUser, index, id, out bestIndex, out Int32 score);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return score;
        }

        /// <summary>
        /// Face counterpart of MatchFingerprint, with the same output order.
        /// </summary>
        public static Int32 MatchFace(UserWrapper user, Int32 index, Int32 id, out Int32 bestIndex)
        {
            int res = Dll.IEngine_MatchFace(user.IEngineUser, index, id, out bestIndex, out Int32 score);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return score;
        }

        /// <summary>
        /// Large-print counterpart of MatchFingerprint, with the same output order.
        /// </summary>
        public static Int32 MatchLargePrint(UserWrapper user, Int32 index, Int32 id, out Int32 bestIndex)
        {
            int res = Dll.IEngine_MatchLargePrint(user.IEngineUser, index, id, out bestIndex, out Int32 score);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return score;
        }

        /// <summary>
        /// Iris counterpart of MatchFingerprint, with the same output order.
        /// </summary>
        public static Int32 MatchIris(UserWrapper user, Int32 index, Int32 id, out Int32 bestIndex)
        {
            int res = Dll.IEngine_MatchIris(user.IEngineUser, index, id, out bestIndex, out Int32 score);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user);
            return score;
        }

        /// <summary>
        /// Compares entry index1 of user1 with entry index2 of user2 in memory, keeping both
        /// wrappers alive.
        /// </summary>
        public static Int32 MatchFingerprints(UserWrapper user1, Int32 index1, UserWrapper user2, Int32 index2)
        {
            int res = Dll.IEngine_MatchFingerprints(user1.IEngineUser, index1, user2.IEngineUser, index2, out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user1);
            GC.KeepAlive(user2);
            return result;
        }

        /// <summary>
        /// In-memory face comparison between two users by index.
        /// </summary>
        public static Int32 MatchFaces(UserWrapper user1, Int32 index1, UserWrapper user2, Int32 index2)
        {
            int res = Dll.IEngine_MatchFaces(user1.IEngineUser, index1, user2.IEngineUser, index2, out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user1);
            GC.KeepAlive(user2);
            return result;
        }

        /// <summary>
        /// In-memory large-print comparison between two users by index.
        /// </summary>
        public static Int32 MatchLargePrints(UserWrapper user1, Int32 index1, UserWrapper user2, Int32 index2)
        {
            int res = Dll.IEngine_MatchLargePrints(user1.IEngineUser, index1, user2.IEngineUser, index2, out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user1);
            GC.KeepAlive(user2);
            return result;
        }

        /// <summary>
        /// In-memory iris comparison between two users by index.
        /// </summary>
        public static Int32 MatchIrises(UserWrapper user1, Int32 index1, UserWrapper user2, Int32 index2)
        {
            int res = Dll.IEngine_MatchIrises(user1.IEngineUser, index1, user2.IEngineUser, index2, out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user1);
            GC.KeepAlive(user2);
            return result;
        }

        /// <summary>
        /// Besides the score, returns the offset dx and dy and a rotation dAngle through out
        /// parameters. dAngle is a single byte, so its range is 0 to 255.
        /// </summary>
        public static Int32 MatchFingerprints_transformation(UserWrapper user1, Int32 index1, UserWrapper user2, Int32 index2, out Int32 dx, out Int32 dy, out byte dAngle)
        {
            int res = Dll.IEngine_MatchFingerprints_transformation(user1.IEngineUser, index1, user2.IEngineUser, index2, out Int32 result, out dx, out dy, out dAngle);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
            GC.KeepAlive(user1);
            GC.KeepAlive(user2);
            return result;
        }

        /// <summary>
        /// The enum is passed as its int value. On failure, the message names the parameter through
        /// ToString alongside the native code.
        /// </summary>
        public static Int32 GetParameter(Parameters parameter)
        {
            int res = Dll.IEngine_GetParameter((int)parameter, out Int32 result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException("Cannot get parameter " + parameter.ToString(), res);
            }

            return result;
        }

        /// <summary>
        /// Writes paramValue unchecked. A failure names the parameter in the message.
        /// </summary>
        public static void SetParameter(Parameters parameter, Int32 paramValue)
        {
            int res = Dll.IEngine_SetParameter((int)parameter, paramValue);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException("Cannot set parameter " + parameter.ToString(), res);
            }
        }

        /// <summary>
        /// A non-null key must be exactly 32 bytes, or BadCryptKey is thrown without a native call.
        /// A null key passes this check and is forwarded as null.
        /// </summary>
        public static void SetCryptKey(byte[] key)
        {
            if (key != null && key.Length != 32) 
            {
                throw new IEngineException("Invalid crypt key length", IEngineExceptionCode.BadCryptKey);
            }

            int res = Dll.IEngine_SetCryptKey(key);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
        }

        /// <summary>
        /// Reads the version into an IDKitVersion through an out parameter.
        /// </summary>
        public static IDKitVersion GetVersionInfo()
        {
            int res = Dll.IEngine_GetVersionInfo(out IDKitVersion result);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            return result;
        }

        /// <summary>
        /// Converts a native ANSI string pointer for the code. No status is returned, and
        /// Marshal.PtrToStringAnsi yields null for IntPtr.Zero.
        /// </summary>
        public static String GetErrorMsg(Int32 code)
        {
            return Marshal.PtrToStringAnsi(Dll.IEngine_GetErrorMsg(code));
        }

        public static String GetProductString()
        {
            return Marshal.PtrToStringAnsi(Dll.IEngine_GetProductString());
        }

        /// <summary>
        /// The status set by the native call is checked first. A null state string then throws
        /// NotSupported, so callers only ever get a non-null string.
        /// </summary>
        public static String GetServiceState()
        {
            int status = 0;
            String state = Marshal.PtrToStringAnsi(Dll.IEngine_GetServiceState(ref status));

            if (status != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(status);
            }

            if (state == null)
            {
                throw new IEngineException(IEngineExceptionCode.NotSupported);
            }

            return state;
        }

        /// <summary>
        /// A null filename is sent as a null array instead of being encoded. Any other name goes as
        /// zero-terminated UTF-8.
        /// </summary>
        public static void SetLogFile(String filename)
        {
            byte[] filenameArray = null;
            if (filename != null)
            {
                filenameArray = System.Text.Encoding.UTF8.GetBytes(filename + "\0");
            }

            int res = Dll.IEngine_SetLogFile(filenameArray);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }
        }

        /// <summary>
        /// Two-pass read with no user: the first call reports the length, and the second fills a
        /// buffer of that size.
        /// </summary>
        public static byte[] GetHardwareId()
        {
            int bufferLength = 0;
            int res = Dll.IEngine_GetHardwareId(IntPtr.Zero, ref bufferLength);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            using (var buffer = new BufferWrapper(bufferLength))
            {
                res = Dll.IEngine_GetHardwareId(buffer.Buffer, ref bufferLength);
                if (res != (int)IEngineExceptionCode.Ok)
                {
                    throw new IEngineException(res);
                }

                byte[] result = buffer.Data;
                GC.KeepAlive(buffer);
                return result;
            }
        }

        /// <summary>
        /// The first call, with null pointers, reports both id lengths and fills the limit and
        /// expiration fields of result. The second call fills the buffers and writes those fields
        /// again, so the values from the second call are the ones returned.
        /// </summary>
        public static LicenseInformation GetLicenseInformation()
        {
            int hwIdBufferLength = 0;
            int clientIdBufferLength = 0;

            LicenseInformation result = new LicenseInformation();
            int res = Dll.IEngine_GetLicenseInformation(
                IntPtr.Zero, ref hwIdBufferLength,
                IntPtr.Zero, ref clientIdBufferLength,
                out result.userLimit,
                out result.clientLimit,
                out result.expirationYear,
                out result.expirationMonth,
                out result.expirationDay,
                IntPtr.Zero);

            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            var hwIdBuffer = new BufferWrapper(hwIdBufferLength);
            var clientIdBuffer = new BufferWrapper(clientIdBufferLength);
            // The license file location gets a fixed 4096-byte buffer, because no length for it is
            // exchanged: only its pointer is passed.
            var licenseFileLocationBuffer = new BufferWrapper(4096);
            res = Dll.IEngine_GetLicenseInformation(
                hwIdBuffer.Buffer, ref hwIdBufferLength,
                clientIdBuffer.Buffer, ref clientIdBufferLength,
                out result.userLimit,
                out result.clientLimit,
                out result.expirationYear,
                out result.expirationMonth,
                out result.expirationDay,
                licenseFileLocationBuffer.Buffer);
            if (res != (int)IEngineExceptionCode.Ok)
            {
                throw new IEngineException(res);
            }

            // The three byte arrays are read from Data after the second call succeeds. If either
            // call fails, the method throws before any of these fields are set.
            result.hwId = hwIdBuffer.Data;
            result.clientId = clientIdBuffer.Data;
            result.licenseFileLocation = licenseFileLocationBuffer.Data;

            GC.KeepAlive(hwIdBuffer);
            GC.KeepAlive(clientIdBuffer);
            GC.KeepAlive(licenseFileLocationBuffer);

            return result;
        }
    }
}
