/*
 * Wraps one native engine connection handle and routes every engine operation through it. Each
 * public operation first calls SelectConnection, which checks the Disposed flag and passes Handle
 * to the native select call, and only then forwards its arguments unchanged to the matching static
 * Wrapper method. The Wrapper methods take no connection argument, so that preceding select is the
 * only link between this object and the work done. After each call, GC.KeepAlive holds the object
 * reachable so the finalizer cannot close Handle while native work runs. Dispose or the finalizer
 * closes a non-zero handle once, and after that every operation throws.
 */
using System;
using System.Drawing.Imaging;

namespace Fenlaza.IEngine
{
	/// <summary>
	/// Connection class. Allocates new inner IEngine connection.
	/// </summary>
	unsafe class Connection
	{
		/// <summary>
		/// Native connection handle passed to the select and close calls. Zero stands for the
		/// default connection, and that value is never closed. It is also reset to zero after a
		/// successful close.
		/// </summary>
		private IntPtr Handle;
		/// <summary>
		/// Set on the first dispose attempt, even if the native close then fails. Once set,
		/// SelectConnection refuses every further operation.
		/// </summary>
		private bool Disposed;

		/// <summary>
		/// Constructor. Allocates new connection.
		/// </summary>
        /// <param name="isDefault">Use static default</param>
		public Connection(bool isDefault)
        {
            // A default connection allocates nothing. Its zero handle still goes through
            // SelectConnection like any other, and DoDispose skips the close for it.
            if (isDefault)
            {
                Handle = IntPtr.Zero;
                return;
            }

            // A zero result is the only failure signal checked here. No error code comes back, so
            // the exception carries the fixed Init code.
            Handle = Dll.IEngine_InitConnection();
            // If this throws, the object is already built and finalizable. Its finalizer runs
            // DoDispose, finds Handle still zero, and closes nothing.
            if (Handle == IntPtr.Zero)
            {
                throw new IEngineException("Cannot initialize new connection", IEngineExceptionCode.Init);
            }
            // Keeps the object reachable until after the handle is stored, so the finalizer cannot
            // run while the constructor is still working.
            GC.KeepAlive(this);
		}


		// destructor
		~Connection()
		{
			// The finalizer only closes the native handle. It runs DoDispose, which does nothing
			// if Dispose already ran or the handle is zero.
			try { DoDispose(); }
			catch (IEngineException) { } // a finalizer must not throw: that ends the process
		}


		/// <summary>
		/// Explicit deallocation method
		/// </summary>
		public void Dispose()
		{
			// If the native close fails here, the exception propagates and SuppressFinalize is
			// skipped. The finalizer will still run later, but it then finds Disposed already true
			// and does nothing.
			DoDispose();
		
			GC.KeepAlive(this);
			// This comes after DoDispose so finalization is suppressed only once the close has
			// succeeded or was not needed.
			GC.SuppressFinalize(this);
		}


		// internal disposer
		private void DoDispose()
		{
			// Guards against closing twice. Calling Dispose repeatedly, or Dispose followed by
			// finalization, closes the handle at most once.
			if (!Disposed)
			{
				// The flag is set before the native close. A failing close is therefore never
				// retried, and the handle keeps its old non-zero value.
				Disposed = true;
				if (Handle != IntPtr.Zero)
				{
					// A non-zero return from the native close is treated as an error code.
					int result = Dll.IEngine_CloseConnection(Handle);
					// This throws before Handle is reset, so on failure the object stays marked
					// disposed while still holding the old handle value.
					if (result != 0) { throw new IEngineException(result); }
					Handle = IntPtr.Zero;
				}
			}
		}


		// select inner connection. Wrapper calls automatically
		private void SelectConnection()
		{
			// Every public operation passes through here first, so after Dispose all of them fail
			// with the Disposed code before any native call is made.
			if (Disposed) { throw new IEngineException(IEngineExceptionCode.Disposed); }

			// Makes this handle the one the native side acts on. The Wrapper calls that follow
			// receive no handle, so they rely on this step having just succeeded. A zero handle
			// selects the default connection.
			int result = Dll.IEngine_SelectConnection(Handle);
			// A non-zero result becomes an IEngineException carrying that code, and the following
			// Wrapper call is then never made.
			if (result != 0) { throw new IEngineException(result); }
		}

		#region User managment operations

		// Direct call to wrapper
		public void ClearUser(UserWrapper user)
		{
			// Same pattern as every operation below: select this connection, make one Wrapper call
			// with the arguments unchanged, then keep this object alive. If either call throws,
			// the exception reaches the caller unwrapped.
			SelectConnection();

				Wrapper.ClearUser(user);

			// Holds this object reachable until the Wrapper call returns, so the finalizer cannot
			// close Handle in the middle of native work. Every operation in the class ends with
			// this.
			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void AddFingerprint(UserWrapper user, FingerPosition position, byte[] image)
		{
			SelectConnection();

				// The image is passed as an encoded byte array. The RAW variants below take pixel
				// bytes plus explicit width and height instead.
				Wrapper.AddFingerprint(user, position, image);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void AddFingerprintRAW(UserWrapper user, FingerPosition position, byte[] rawImage, int width, int height)
		{
			SelectConnection();

				// The width and height must describe rawImage, since nothing here checks them
				// against the array length. ConvertBmp2RawImage produces exactly these three
				// values.
				Wrapper.AddFingerprintRAW(user, position, rawImage, width, height);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void AddFingerprintFromUser(UserWrapper user, UserWrapper fromUser, int fromIndex, bool withImage)
		{
			SelectConnection();

				// Reads from a second user object, identified by fromIndex and a flag for whether
				// the image comes along. Both users are handled under the same selected
				// connection.
				Wrapper.AddFingerprintFromUser(user, fromUser, fromIndex, withImage);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void AddFace(UserWrapper user, byte[] image, int minEyeDist, int maxEyeDist)
		{
			SelectConnection();

				// minEyeDist and maxEyeDist are passed through unchecked. Nothing here requires
				// that the minimum not exceed the maximum.
				Wrapper.AddFace(user, image, minEyeDist, maxEyeDist);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void AddFaceTemplate(UserWrapper user, byte[] templateData)
		{
			SelectConnection();

				// Takes already-built template bytes rather than an image, so no image parameters
				// are needed.
				Wrapper.AddFaceTemplate(user, templateData);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void AddFaceRAW(UserWrapper user, byte[] rawImage, int width, int height, int minEyeDist, int maxEyeDist)
		{
			SelectConnection();

				Wrapper.AddFaceRAW(user, rawImage, width, height, minEyeDist, maxEyeDist);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void AddLargePrint(UserWrapper user, LargePrintPosition position, byte[] image)
		{
			SelectConnection();

				Wrapper.AddLargePrint(user, position, image);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void AddLargePrintTemplate(UserWrapper user, byte[] templateData)
		{
			SelectConnection();

				Wrapper.AddLargePrintTemplate(user, templateData);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void AddLargePrintRAW(UserWrapper user, LargePrintPosition position, byte[] rawImage, int width, int height)
		{
			SelectConnection();

				Wrapper.AddLargePrintRAW(user, position, rawImage, width, height);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void AddIris(UserWrapper user, IrisPosition position, IrisImageType imageType, byte[] image)
		{
			SelectConnection();

				Wrapper.AddIris(user, position, imageType, image);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void AddIrisTemplate(UserWrapper user, byte[] templateData)
		{
			SelectConnection();

				Wrapper.AddIrisTemplate(user, templateData);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void AddIrisRAW(UserWrapper user, IrisPosition position, IrisImageType imageType, byte[] rawImage, int width, int height)
		{
			SelectConnection();

				Wrapper.AddIrisRAW(user, position, imageType, rawImage, width, height);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetFingerprint(UserWrapper user, int index, FingerPosition position, byte[] image)
		{
			SelectConnection();

				// Set variants take an index into the user's existing entries of that kind, while
				// the matching Add variants take none. Any range check on index is left to the
				// Wrapper.
				Wrapper.SetFingerprint(user, index, position, image);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetFingerprintRAW(UserWrapper user, int index, FingerPosition position, byte[] rawImage, int width, int height)
		{
			SelectConnection();

				Wrapper.SetFingerprintRAW(user, index, position, rawImage, width, height);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetFingerprintFromUser(UserWrapper user, int index, UserWrapper fromUser, int fromIndex, bool withImage)
		{
			SelectConnection();

				Wrapper.SetFingerprintFromUser(user, index, fromUser, fromIndex, withImage);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetFace(UserWrapper user, int index, byte[] image, int minEyeDist, int maxEyeDist)
		{
			SelectConnection();

				Wrapper.SetFace(user, index, image, minEyeDist, maxEyeDist);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetFaceTemplate(UserWrapper user, int index, byte[] templateData)
		{
			SelectConnection();

				Wrapper.SetFaceTemplate(user, index, templateData);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetFaceRAW(UserWrapper user, int index, byte[] rawImage, int width, int height, int minEyeDist, int maxEyeDist)
		{
			SelectConnection();

				Wrapper.SetFaceRAW(user, index, rawImage, width, height, minEyeDist, maxEyeDist);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetLargePrint(UserWrapper user, int index, LargePrintPosition position, byte[] image)
		{
			SelectConnection();

				Wrapper.SetLargePrint(user, index, position, image);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetLargePrintTemplate(UserWrapper user, int index, byte[] templateData)
		{
			SelectConnection();

				Wrapper.SetLargePrintTemplate(user, index, templateData);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetLargePrintRAW(UserWrapper user, int index, LargePrintPosition position, byte[] rawImage, int width, int height)
		{
			SelectConnection();

				Wrapper.SetLargePrintRAW(user, index, position, rawImage, width, height);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetIris(UserWrapper user, int index, IrisPosition position, IrisImageType imageType, byte[] image)
		{
			SelectConnection();

				Wrapper.SetIris(user, index, position, imageType, image);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetIrisTemplate(UserWrapper user, int index, byte[] templateData)
		{
			SelectConnection();

				Wrapper.SetIrisTemplate(user, index, templateData);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetIrisRAW(UserWrapper user, int index, IrisPosition position, IrisImageType imageType, byte[] rawImage, int width, int height)
		{
			SelectConnection();

				Wrapper.SetIrisRAW(user, index, position, imageType, rawImage, width, height);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void RemoveFingerprint(UserWrapper user, int index)
		{
			SelectConnection();

				// Removal by index. Any later indices for that user may shift, depending on the
				// Wrapper, so callers should reread the counts rather than keep indices across
				// this call.
				Wrapper.RemoveFingerprint(user, index);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void RemoveFace(UserWrapper user, int index)
		{
			SelectConnection();

				Wrapper.RemoveFace(user, index);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void RemoveIris(UserWrapper user, int index)
		{
			SelectConnection();

				Wrapper.RemoveIris(user, index);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetFingerPosition(UserWrapper user, int index, FingerPosition position)
		{
			SelectConnection();

				// Changes only the stored position for an existing index and passes no image data.
				Wrapper.SetFingerPosition(user, index, position);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetCustomData(UserWrapper user, byte[] data)
		{
			SelectConnection();

				Wrapper.SetCustomData(user, data);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public int GetFingerprintCount(UserWrapper user)
		{
			SelectConnection();

				// The count is read while this connection is selected and returned after
				// KeepAlive. The same pattern applies to every value-returning operation.
				int result = Wrapper.GetFingerprintCount(user);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int GetFaceCount(UserWrapper user)
		{
			SelectConnection();

				int result = Wrapper.GetFaceCount(user);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int GetLargePrintCount(UserWrapper user)
		{
			SelectConnection();

				int result = Wrapper.GetLargePrintCount(user);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int GetIrisCount(UserWrapper user)
		{
			SelectConnection();

				int result = Wrapper.GetIrisCount(user);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public FingerPosition GetFingerPosition(UserWrapper user, int index)
		{
			SelectConnection();

				FingerPosition result = Wrapper.GetFingerPosition(user, index);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public bool FingerprintImageExists(UserWrapper user, int index)
		{
			SelectConnection();

				// Checks for a stored image at the index. GetFingerprintImage below returns that
				// image's bytes.
				bool result = Wrapper.FingerprintImageExists(user, index);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public byte[] GetFingerprintImage(UserWrapper user, int index, ImageFormat format)
		{
			SelectConnection();

				// ImageFormat is the System.Drawing.Imaging type. It is passed through to choose
				// the encoding of the returned bytes.
				byte[] result = Wrapper.GetFingerprintImage(user, index, format);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public Minutiae[] GetMinutiaePoints(UserWrapper user, int index)
		{
			SelectConnection();

				Minutiae[] result = Wrapper.GetMinutiaePoints(user, index);
			
			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public CriticalPoint[] GetDeltasAndCores(UserWrapper user, int index)
		{
			SelectConnection();

				CriticalPoint[] result = Wrapper.GetDeltasAndCores(user, index);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public byte[] GetMinutiaeImage(UserWrapper user, int index, ImageFormat format)
		{
			SelectConnection();

				byte[] result = Wrapper.GetMinutiaeImage(user, index, format);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public void SaveMinutiaeImage(UserWrapper user, int index, ImageFormat format, string fileName)
		{
			SelectConnection();

				// Writes to the given file path through the Wrapper and returns nothing. The path
				// is not checked here.
				Wrapper.SaveMinutiaeImage(user, index, format, fileName);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public int GetFingerprintQuality(UserWrapper user, int index)
		{
			SelectConnection();

				// The quality score is returned as the Wrapper gives it. No range is enforced
				// here.
				int result = Wrapper.GetFingerprintQuality(user, index);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int GetFaceQuality(UserWrapper user, int index)
		{
			SelectConnection();

				int result = Wrapper.GetFaceQuality(user, index);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int GetLargePrintQuality(UserWrapper user, int index)
		{
			SelectConnection();

				int result = Wrapper.GetLargePrintQuality(user, index);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int GetIrisQuality(UserWrapper user, int index)
		{
			SelectConnection();

				int result = Wrapper.GetIrisQuality(user, index);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public void SetLargePrintPosition(UserWrapper user, int index, LargePrintPosition position)
		{
			SelectConnection();

				Wrapper.SetLargePrintPosition(user, index, position);
				
			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetIrisPosition(UserWrapper user, int index, IrisPosition position)
		{
			SelectConnection();

				Wrapper.SetIrisPosition(user, index, position);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public LargePrintPosition GetLargePrintPosition(UserWrapper user, int index)
		{
			SelectConnection();

				LargePrintPosition result = Wrapper.GetLargePrintPosition(user, index);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public IrisPosition GetIrisPosition(UserWrapper user, int index)
		{
			SelectConnection();

				IrisPosition result = Wrapper.GetIrisPosition(user, index);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public byte[] GetCustomData(UserWrapper user)
		{
			SelectConnection();

				// Reads back the bytes stored by SetCustomData.
				byte[] result = Wrapper.GetCustomData(user);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public byte[] ExportUserTemplate(UserWrapper user, TemplateFormat format)
		{
			SelectConnection();

				// Exports the whole user in the chosen template format. ImportUserTemplate takes
				// the same format value together with the bytes.
				byte[] result = Wrapper.ExportUserTemplate(user, format);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public byte[] GetFaceTemplate(UserWrapper user, int index)
		{
			SelectConnection();

				byte[] result = Wrapper.GetFaceTemplate(user, index);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public byte[] GetLargePrintTemplate(UserWrapper user, int index)
		{
			SelectConnection();

				byte[] result = Wrapper.GetLargePrintTemplate(user, index);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public byte[] GetIrisTemplate(UserWrapper user, int index)
		{
			SelectConnection();

				byte[] result = Wrapper.GetIrisTemplate(user, index);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public void ImportUserTemplate(UserWrapper user, TemplateFormat format, byte[] templateData)
		{
			SelectConnection();

				Wrapper.ImportUserTemplate(user, format, templateData);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public byte[] ExportCompactTemplate(UserWrapper user, int fingerIndex, int maxTemplateSize)
		{
			SelectConnection();

				// maxTemplateSize is passed through as a limit on the exported size.
				// ImportCompactTemplate takes such bytes along with a finger position.
				byte[] result = Wrapper.ExportCompactTemplate(user, fingerIndex, maxTemplateSize);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public void ImportCompactTemplate(UserWrapper user, byte[] templateData, FingerPosition position)
		{
			SelectConnection();

				Wrapper.ImportCompactTemplate(user, templateData, position);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public byte[] SerializeUser(UserWrapper user, bool serializeImages)
		{
			SelectConnection();

				// The flag controls whether images are included. DeserializeUser loads such a
				// buffer into a user object.
				byte[] result = Wrapper.SerializeUser(user, serializeImages);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public void DeserializeUser(UserWrapper user, byte[] buffer)
		{
			SelectConnection();

				// Fills the given user object from buffer and returns nothing.
				Wrapper.DeserializeUser(user, buffer);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void AttachFingerprintImage(UserWrapper user, int index, byte[] image)
		{
			SelectConnection();

				Wrapper.AttachFingerprintImage(user, index, image);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetStringTag(UserWrapper user, string name, string value)
		{
			SelectConnection();

				// Tags are looked up by name. String and int variants exist, and HasTag and
				// ClearTag work by the same name.
				Wrapper.SetStringTag(user, name, value);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public string GetStringTag(UserWrapper user, string name)
		{
			SelectConnection();

				string result = Wrapper.GetStringTag(user, name);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public void ClearTag(UserWrapper user, string name)
		{
			SelectConnection();

				Wrapper.ClearTag(user, name);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public bool HasTag(UserWrapper user, string name)
		{
			SelectConnection();

				bool result = Wrapper.HasTag(user, name);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public void SetIntTag(UserWrapper user, string name, int value)
		{
			SelectConnection();

				Wrapper.SetIntTag(user, name, value);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public int GetIntTag(UserWrapper user, string name)
		{
			SelectConnection();

				int result = Wrapper.GetIntTag(user, name);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int GetTagCount(UserWrapper user)
		{
			SelectConnection();

				int result = Wrapper.GetTagCount(user);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public string GetTagName(UserWrapper user, int offset)
		{
			SelectConnection();

				// offset is passed through as an index into the user's tags. It pairs with
				// GetTagCount to enumerate tag names, which can then be read with GetStringTag or
				// GetIntTag.
				string result = Wrapper.GetTagName(user, offset);

			GC.KeepAlive(this);

			return result;		}

		#endregion

		#region General operations

		// Direct call to wrapper
		public byte[] ConvertBmp2RawImage(byte[] image, out int width, out int height)
		{
			SelectConnection();

				// Returns raw pixel bytes, with the dimensions written to the out parameters.
				// These three values can be fed straight into the RAW add and set methods.
				byte[] result = Wrapper.ConvertBmp2RawImage(image, out width, out height);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public byte[] ConvertRawImage2Bmp(byte[] raw, int width, int height)
		{
			SelectConnection();

				// The inverse of the conversion above. The width and height must match raw, since
				// they are passed through unchecked.
				byte[] result = Wrapper.ConvertRawImage2Bmp(raw, width, height);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public byte[] ConvertImage(byte[] image, ImageFormat format)
		{
			SelectConnection();

				// Re-encodes an image into the given ImageFormat, independent of any user.
				byte[] result = Wrapper.ConvertImage(image, format);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int GetFingerprintClass(byte[] image)
		{
            SelectConnection();

				// Works on a bare image with no user involved. It still selects this connection
				// first, like every other operation.
				int result = Wrapper.GetFingerprintClass(image);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int GetFingerprintPresence(byte[] image)
		{
            SelectConnection();

				int result = Wrapper.GetFingerprintPresence(image);

			GC.KeepAlive(this);

			return result;		}

		#endregion

		#region Database operations

		// Direct call to wrapper
		public void Connect(string connectionString)
		{
            SelectConnection();

				// The connection string goes to the Wrapper for the selected connection. Because
				// of the select step, database calls made on different Connection objects go to
				// their own handles.
				Wrapper.Connect(connectionString);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void ClearDatabase()
		{
            SelectConnection();

				// Applies to the database of the currently selected connection. This object offers
				// no undo.
				Wrapper.ClearDatabase();

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public int GetUserCount()
		{
			SelectConnection();

				int result = Wrapper.GetUserCount();

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int GetMemoryUsage()
		{
			SelectConnection();

				int result = Wrapper.GetMemoryUsage();

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int GetUserLimit()
		{
			SelectConnection();

				int result = Wrapper.GetUserLimit();

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int[] GetUserIDs(int maxCount)
		{
			SelectConnection();

				// maxCount is passed through as a limit on the returned IDs. GetAllUserIDs below
				// takes no limit.
				int[] result = Wrapper.GetUserIDs(maxCount);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int[] GetAllUserIDs()
		{
			SelectConnection();

				int[] result = Wrapper.GetAllUserIDs();

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int[] GetUserIDsByQuery(string query)
		{
			SelectConnection();

				int[] result = Wrapper.GetUserIDsByQuery(query);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public bool UserExists(int id)
		{
			SelectConnection();

				bool result = Wrapper.UserExists(id);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public UserWrapper GetUserIfExists(int id)
		{
			SelectConnection();

				// Two lookups by ID are exposed here, GetUserIfExists and GetUser. How each
				// behaves for a missing ID is decided by the Wrapper.
				UserWrapper result = Wrapper.GetUserIfExists(id);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public UserWrapper GetUser(int id)
		{
			SelectConnection();

				UserWrapper result = Wrapper.GetUser(id);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int RegisterUser(UserWrapper user)
		{
			SelectConnection();

				// Returns the int produced by the Wrapper. RegisterUserAs below takes the ID from
				// the caller instead of returning one.
				int result = Wrapper.RegisterUser(user);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public void RegisterUserAs(UserWrapper user, int id)
		{
			SelectConnection();

				// Registers under a caller-chosen ID. UpdateUser takes the same pair of arguments.
				Wrapper.RegisterUserAs(user, id);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void UpdateUser(UserWrapper user, int id)
		{
			SelectConnection();

				Wrapper.UpdateUser(user, id);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void RemoveUser(int id)
		{
			SelectConnection();

				Wrapper.RemoveUser(id);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void FindUser(UserWrapper user, int[] ids, int[] scores)
		{
			SelectConnection();

				// ids and scores are caller-allocated arrays handed on as they are. This method
				// returns nothing, so their sizes are set by the caller.
				Wrapper.FindUser(user, ids, scores);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void FindUserInSelection(UserWrapper user, int[] selection, int[] ids, int[] scores)
		{
			SelectConnection();

				// selection is a caller-supplied array of IDs to search within, passed through
				// with the output arrays.
				Wrapper.FindUserInSelection(user, selection, ids, scores);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void FindUserInMemory(UserWrapper user, byte[][] templates, int[] ids, int[] scores)
		{
			SelectConnection();

				// Searches the given template byte arrays rather than the database. Each array in
				// templates is passed through as it is.
				Wrapper.FindUserInMemory(user, templates, ids, scores);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void FindUserByQuery(UserWrapper user, string query, int[] ids, int[] scores)
		{
			SelectConnection();

				Wrapper.FindUserByQuery(user, query, ids, scores);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void FindFingerprint(UserWrapper user, int index, int[] ids, int[] bestIndexes, int[] scores)
		{
			SelectConnection();

				// index picks the probe fingerprint of user. bestIndexes is a third caller array
				// that sits alongside ids and scores.
				Wrapper.FindFingerprint(user, index, ids, bestIndexes, scores);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void FindFingerprintInSelection(UserWrapper user, int index, int[] selection, int[] ids, int[] bestIndexes, int[] scores)
		{
            SelectConnection();

				Wrapper.FindFingerprintInSelection(user, index, selection, ids, bestIndexes, scores);
			
			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void FindFingerprintInMemory(UserWrapper user, int index, byte[][] templates, int[] ids, int[] bestIndexes, int[] scores)
		{
			SelectConnection();

				Wrapper.FindFingerprintInMemory(user, index, templates, ids, bestIndexes, scores);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void FindFingerprintByQuery(UserWrapper user, int index, string query, int[] ids, int[] bestIndexes, int[] scores)
		{
			SelectConnection();

				Wrapper.FindFingerprintByQuery(user, index, query, ids, bestIndexes, scores);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public int MatchUser(UserWrapper user, int id, out int matchingFingersCount)
		{
			SelectConnection();

				// Returns the Wrapper's score, and the out parameter receives the count of
				// matching fingers.
				int result = Wrapper.MatchUser(user, id, out matchingFingersCount);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int MatchUsers(UserWrapper user1, UserWrapper user2, out int matchingFingersCount)
		{
			SelectConnection();

				int result = Wrapper.MatchUsers(user1, user2, out matchingFingersCount);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int MatchUsersModalities(UserWrapper user1, UserWrapper user2, MatchingModalities[] modalities)
		{
			SelectConnection();

				// modalities is an array passed through to choose what the two users are compared
				// on.
				int result = Wrapper.MatchUsersModalities(user1, user2, modalities);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int MatchFingerprint(UserWrapper user, int index, int id, out int bestIndex)
		{
			SelectConnection();

				// index selects the probe entry, id selects the stored user, and bestIndex
				// receives the index reported back. The same shape is used for face, large print
				// and iris.
				int result = Wrapper.MatchFingerprint(user, index, id, out bestIndex);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int MatchFace(UserWrapper user, int index, int id, out int bestIndex)
		{
			SelectConnection();

				int result = Wrapper.MatchFace(user, index, id, out bestIndex);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int MatchLargePrint(UserWrapper user, int index, int id, out int bestIndex)
		{
			SelectConnection();

				int result = Wrapper.MatchLargePrint(user, index, id, out bestIndex);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int MatchIris(UserWrapper user, int index, int id, out int bestIndex)
		{
			SelectConnection();

				int result = Wrapper.MatchIris(user, index, id, out bestIndex);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int MatchFingerprints(UserWrapper user1, int index1, UserWrapper user2, int index2)
		{
			SelectConnection();

				int result = Wrapper.MatchFingerprints(user1, index1, user2, index2);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int MatchFingerprints_transformation(UserWrapper user1, int index1, UserWrapper user2, int index2, out int dx, out int dy, out byte dAngle)
		{
			SelectConnection();

				// Beside the score, dx, dy and dAngle come back as out values. dAngle is a byte,
				// so it holds only values from 0 to 255.
				int result = Wrapper.MatchFingerprints_transformation(user1, index1, user2, index2, out dx, out dy, out dAngle);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int MatchFaces(UserWrapper user1, int index1, UserWrapper user2, int index2)
		{
			SelectConnection();

				int result = Wrapper.MatchFaces(user1, index1, user2, index2);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int MatchLargePrints(UserWrapper user1, int index1, UserWrapper user2, int index2)
		{
			SelectConnection();

				int result = Wrapper.MatchLargePrints(user1, index1, user2, index2);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public int MatchIrises(UserWrapper user1, int index1, UserWrapper user2, int index2)
		{
			SelectConnection();

				int result = Wrapper.MatchIrises(user1, index1, user2, index2);

			GC.KeepAlive(this);

			return result;		}
		#endregion

		#region Parameter operations

		// Direct call to wrapper
		public int GetParameter(Parameters parameter)
		{
			SelectConnection();

				// Parameters are read and written per selected connection, so a value set through
				// one Connection is read back by selecting the same handle.
				int result = Wrapper.GetParameter(parameter);

			GC.KeepAlive(this);

			return result;		}


		// Direct call to wrapper
		public void SetParameter(Parameters parameter, int paramValue)
		{
			SelectConnection();

				// paramValue is passed through unchecked.
				Wrapper.SetParameter(parameter, paramValue);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public void SetCryptKey(byte[] key)
		{
			SelectConnection();

				// The key bytes are passed through as they are and not kept by this class.
				Wrapper.SetCryptKey(key);

			GC.KeepAlive(this);
		}


		// Direct call to wrapper
		public LicenseInformation GetLicenseInformation()
		{
			SelectConnection();

				// Returns the license details reported by the Wrapper for the selected connection.
				LicenseInformation result = Wrapper.GetLicenseInformation();

			GC.KeepAlive(this);

			return result;		}
		#endregion
	}
}
