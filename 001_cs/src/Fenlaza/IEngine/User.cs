using System;
using System.Collections;

namespace Fenlaza.IEngine
{
	/// <summary>
	/// A user record: native UserWrapper data plus a managed list of Fingerprint wrappers that is
	/// kept index-aligned with the native fingerprints. Faces, large prints and irises exist only
	/// in the native data. Lock order everywhere: IDKit.GlobalLock read, then this user's Lock,
	/// then fingerprint locks sorted by SharedLock.
	/// </summary>
	public sealed class User : CollectionBase, IDisposable, ICloneable
	{
		/// <summary>
		/// Null after Dispose. Data then throws Disposed.
		/// </summary>
		private UserWrapper RawData;
		/// <summary>
		/// Created on first use of Fingerprints and reused afterwards.
		/// </summary>
		private FingerprintCollection FpCollection;
		/// <summary>
		/// Guards RawData and InnerList. Always taken after IDKit.GlobalLock and before any
		/// fingerprint lock.
		/// </summary>
		internal SharedLock Lock = new SharedLock();

		/// <summary>
		/// Creates a new instance of the class User. Uses unicode character encoding (UTF16, little endian).
		/// </summary>
		public User()
		{
			using (IDKit.GlobalLock.Read())
			 RawData = new UserWrapper();
		}

		/// <summary>
		/// Creates a new instance of the class User. Uses unicode character encoding (UTF16, little endian).
		/// </summary>
		/// 
		/// <exception cref="IEngineException">
		/// The parameter idkit cannot be null.</exception>
		[Obsolete("IDKit parameter is no longer required.")]
		public User(IDKit idkit)
		{
      using (IDKit.GlobalLock.Read())
			{
				// The idkit argument is only null-checked; nothing else uses it.
				if (idkit == null)
					throw new IEngineException(IEngineExceptionCode.NullParam);
				RawData = new UserWrapper();
			}
		}

		/// <summary>
		/// Creates a new instance of the class User containing the specified fingerprint.
		/// The fingerprint is attached to the User, so all additional changes to it are
		/// reflected in the User.
		/// </summary>
		/// 
		/// <param name="fp">The fingerprint to add to the User.</param>
		public User(Fingerprint fp)
		{
			using (IDKit.GlobalLock.Read()) {
				// Both locks are held before Add, which takes them again; reentrancy makes this
				// fine. RawData must exist before Add because OnInsert writes into Data.
				using (Lock.Write()) {
					using (fp.Lock.Write()) {
						RawData = new UserWrapper();
						Add(fp);
					}
				}
			}
		}

		/// <summary>
		/// Takes ownership of data. If building the wrappers fails, data is disposed and the
		/// exception is rethrown. No locks are taken.
		/// </summary>
		internal User(UserWrapper data)
		{
			RawData = data;
			try
			{
				// One Fingerprint wrapper per native fingerprint, in native index order, so
				// wrapper i always refers to native fingerprint i.
				int n = Wrapper.GetFingerprintCount(Data);
				for (int i = 0; i < n; ++i)
					InnerList.Add(new Fingerprint(this, i));
			} catch {
				RawData.Dispose();
				RawData = null;
				throw;
			}
		}

		private void CreateFromSerialized(byte[] serialized)
		{
			// A null input throws before any native allocation, so there is nothing to free.
			if (serialized == null)
				throw new IEngineException(IEngineExceptionCode.NullParam);
			RawData = new UserWrapper();
			try {
			// Deserializing into the fresh wrapper replaces its empty contents.
			Wrapper.DeserializeUser(Data, serialized);
			int n = Wrapper.GetFingerprintCount(Data);
			for (int i = 0; i < n; ++i)
				InnerList.Add(new Fingerprint(this, i));
			} catch {
				// Dispose frees the native data and drops any wrappers added so far, so a failed
				// deserialization leaves nothing allocated.
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// Creates a new instance of the class User and deserializes from the specified array of bytes.
		/// </summary>
		/// 
		/// <param name="serialized">The array of bytes, which contains the user to deserialize.</param>
		/// <exception cref="IEngineException">
		/// The array of bytes doesn't contain a serialized User.</exception>
		public User(byte[] serialized)
		{
			using (IDKit.GlobalLock.Read())
				CreateFromSerialized(serialized);
		}

		/// <summary>
		/// Creates a new instance of the class User and deserializes from the specified array of bytes.
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit to initialize the User with. This parameter cannot be null.</param>
		/// 
		/// <param name="serialized">The array of bytes, which contains the user to deserialize.</param>
		/// 
		/// <exception cref="IEngineException">
		/// The array of bytes doesn't contain a serialized User.</exception>
		[Obsolete("IDKit parameter is no longer required.")]
		public User(IDKit idkit, byte[] serialized)
		{
			using (IDKit.GlobalLock.Read()) {
				if (idkit == null)
					throw new IEngineException(IEngineExceptionCode.NullParam);
				CreateFromSerialized(serialized);
			}
		}

		/// <summary>
		/// Adds a fingerprint to the User. The fingerprint is attached to this User,
		/// so all additional changes to it are reflected in the User.
		/// </summary>
		/// 
		/// <param name="fp">The fingerprint to add.</param>
		public int Add(Fingerprint fp)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					// Checked before fp.Lock is touched, which would otherwise throw a
					// NullReferenceException.
					if (fp == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					using (fp.Lock.Write()) {
						// List.Add runs OnValidate and OnInsert, which copy the fingerprint into
						// the native data before the wrapper joins InnerList. The new index is
						// returned.
						return List.Add(fp);
					}
				}
			}
		}

		/// <summary>
		/// Adds a single fingerprint from a template from another User to this User.
		/// </summary>
		/// 
		/// <param name="fromUser">The source User from which to get the fingerprint.</param>
		/// <param name="fromIndex">Index of the fingerprint to be extracted from the source User.</param>
		/// <param name="withImage">If true, the fingerprint image is also extracted from the source
		/// User.</param>
		/// 
		/// <returns>Index of the newly added fingerprint.</returns>
		public int Add(User fromUser, int fromIndex, bool withImage)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (fromUser == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);

					using (fromUser.Lock.Read()) {
						// The native call appends the copied fingerprint after the existing ones.
						Wrapper.AddFingerprintFromUser(Data, fromUser.Data, fromIndex, withImage);
						// Count has not changed yet, so the new native fingerprint's index is the
						// old Count. The wrapper on the next line uses the same value.
						int index = Count;
						InnerList.Add(new Fingerprint(this, Count));
						return index;
					}
				}
			}
		}

		/// <summary>
		/// Adds face to the user using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="image">The image containing face</param>
		/// 
		/// <exception cref="IEngineException">
		/// The  image doesn't contain a face that can be used for verification</exception>
		/// 
		public void AddFace(IDKit idkit, System.Drawing.Image image)
		{
			AddFace(idkit, image, 0, 0);
		}

		/// <summary>
		/// Adds face to the user using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="image">The image containing face</param>
		/// <param name="minEyeDist">The minimum distance between the eyes in millimeters or zero for default scaling.</param>
		/// <param name="maxEyeDist">The maximum distance between the eyes in millimeters or zero for default scaling.</param>
		///
		/// <exception cref="IEngineException">
		/// The  image doesn't contain a face that can be used for verification</exception>
		/// 
		public void AddFace(IDKit idkit, System.Drawing.Image image, int minEyeDist, int maxEyeDist)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					// A null idkit falls back to the global instance; a null image still throws.
					// All image overloads below follow this pattern.
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (image == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);

					// Faces are stored only in the native data and get no wrapper, so no InnerList
					// bookkeeping is needed. The image is serialized to bytes first.
					conn.AddFace(Data, Fingerprint.SerializeImage(image), minEyeDist, maxEyeDist);
				}
			}
		}

		/// <summary>
		/// Adds face to the user using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="image">The image containing face</param>
		/// 
		/// <exception cref="IEngineException">
		/// The  image doesn't contain a face that can be used for verification</exception>
		/// 
		public void AddFace(IDKit idkit, byte[] image)
		{
			AddFace(idkit, image, 0, 0);
		}

		/// <summary>
		/// Adds face to the user using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="image">The image containing face</param>
		/// <param name="minEyeDist">The minimum distance between the eyes in millimeters or zero for default scaling.</param>
		/// <param name="maxEyeDist">The maximum distance between the eyes in millimeters or zero for default scaling.</param>
		/// 
		/// <exception cref="IEngineException">
		/// The  image doesn't contain a face that can be used for verification</exception>
		/// 
		public void AddFace(IDKit idkit, byte[] image, int minEyeDist, int maxEyeDist)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (image == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);

					conn.AddFace(Data, image, minEyeDist, maxEyeDist);
				}
			}
		}

		/// <summary>
		/// Adds face to the user using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="rawImage">The raw image containing face</param>
		/// <param name="width">The width of the raw image</param>
		/// <param name="height">The height of the raw image</param>
		/// 
		/// <exception cref="IEngineException">
		/// The  image doesn't contain a face that can be used for verification</exception>
		/// 
		public void AddFaceRAW(IDKit idkit, byte[] rawImage, int width, int height)
		{
			// Goes to the six-argument AddFace, which uses the RAW native call.
			AddFace(idkit, rawImage, width, height, 0, 0);
		}

		/// <summary>
		/// Adds face to the user using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="rawImage">The raw image containing face</param>
		/// <param name="width">The width of the raw image</param>
		/// <param name="height">The height of the raw image</param>
		/// <param name="minEyeDist">The minimum distance between the eyes in millimeters or zero for default scaling.</param>
		/// <param name="maxEyeDist">The maximum distance between the eyes in millimeters or zero for default scaling.</param>
		/// 
		/// <exception cref="IEngineException">
		/// The  image doesn't contain a face that can be used for verification</exception>
		/// 
		public void AddFace(IDKit idkit, byte[] rawImage, int width, int height, int minEyeDist, int maxEyeDist)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (rawImage == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);

					// width and height describe the raw buffer and are passed on unchecked.
					conn.AddFaceRAW(Data, rawImage, width, height, minEyeDist, maxEyeDist);
				}
			}
		}

		/// <summary>
		/// Adds a face from a template to the user.
		/// </summary>
		/// 
		/// <param name="templateData">The buffer containing ISO/IEC 19794-5 template.</param>
		public void AddFaceTemplate(byte[] templateData)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (templateData == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					Wrapper.AddFaceTemplate(Data, templateData);
				}
			}
		}

		/// <summary>
		/// Sets a previously added face to the User using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="image">The image containing face</param>
		/// <param name="faceIndex">The index of the face to be rewritted</param>
		/// 
		/// <exception cref="IEngineException">
		/// The  image doesn't contain a face that can be used for verification</exception>
		/// 
		public void SetFaceAt(IDKit idkit, int faceIndex, System.Drawing.Image image)
		{
			SetFaceAt(idkit, faceIndex, image, 0, 0);
		}

		/// <summary>
		/// Sets the face image to the user using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="image">The image containing face</param>
		/// <param name="faceIndex">The index of the face to be rewritted</param>
		/// <param name="minEyeDist">The minimum distance between the eyes in millimeters or zero for default scaling.</param>
		/// <param name="maxEyeDist">The maximum distance between the eyes in millimeters or zero for default scaling.</param>
		///
		/// <exception cref="IEngineException">
		/// The  image doesn't contain a face that can be used for verification</exception>
		/// 
		public void SetFaceAt(IDKit idkit, int faceIndex, System.Drawing.Image image, int minEyeDist, int maxEyeDist)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (image == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);

					// faceIndex is passed on unchecked; the native side decides on range errors.
					conn.SetFace(Data, faceIndex, Fingerprint.SerializeImage(image), minEyeDist, maxEyeDist);
				}
			}
		}

		/// <summary>
		/// Sets a previously added face to the User using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="image">The image containing face</param>
		/// <param name="faceIndex">The index of the face to be rewritted</param>
		/// 
		/// <exception cref="IEngineException">
		/// The  image doesn't contain a face that can be used for verification</exception>
		/// 
		public void SetFaceAt(IDKit idkit, int faceIndex, byte[] image)
		{
			SetFaceAt(idkit, faceIndex, image, 0, 0);
		}

		/// <summary>
		/// Sets the face image to the user using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="image">The image containing face</param>
		/// <param name="faceIndex">The index of the face to be rewritted</param>
		/// <param name="minEyeDist">The minimum distance between the eyes in millimeters or zero for default scaling.</param>
		/// <param name="maxEyeDist">The maximum distance between the eyes in millimeters or zero for default scaling.</param>
		/// 
		/// <exception cref="IEngineException">
		/// The  image doesn't contain a face that can be used for verification</exception>
		/// 
		public void SetFaceAt(IDKit idkit, int faceIndex, byte[] image, int minEyeDist, int maxEyeDist)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (image == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);

					conn.SetFace(Data, faceIndex, image, minEyeDist, maxEyeDist);
				}
			}
		}

		/// <summary>
		/// Sets a previously added face to the User using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="rawImage">The raw image containing face</param>
		/// <param name="width">The width of the raw image</param>
		/// <param name="height">The height of the raw image</param>
		/// <param name="faceIndex">The index of the face to be rewritted</param>
		/// 
		/// <exception cref="IEngineException">
		/// The  image doesn't contain a face that can be used for verification</exception>
		/// 
		public void SetFaceRAWAt(IDKit idkit, int faceIndex, byte[] rawImage, int width, int height)
		{
			// Zero eye distances select default scaling.
			SetFaceRAWAt(idkit, faceIndex, rawImage, width, height, 0, 0);
		}

		/// <summary>
		/// Sets a previously added face to the User using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="rawImage">The raw image containing face</param>
		/// <param name="width">The width of the raw image</param>
		/// <param name="height">The height of the raw image</param>
		/// <param name="faceIndex">The index of the face to be rewritted</param>
		/// <param name="minEyeDist">The minimum distance between the eyes in millimeters or zero for default scaling.</param>
		/// <param name="maxEyeDist">The maximum distance between the eyes in millimeters or zero for default scaling.</param>
		/// 
		/// <exception cref="IEngineException">
		/// The  image doesn't contain a face that can be used for verification</exception>
		/// 
		public void SetFaceRAWAt(IDKit idkit, int faceIndex, byte[] rawImage, int width, int height, int minEyeDist, int maxEyeDist)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (rawImage == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);

					conn.SetFaceRAW(Data, faceIndex, rawImage, width, height, minEyeDist, maxEyeDist);
				}
			}
		}

		/// <summary>
		/// Sets a face from a template to the user.
		/// </summary>
		/// 
		/// <param name="faceIndex">Index of the face to change.</param>
		/// <param name="templateData">The buffer containing ISO/IEC 19794-5 template.</param>
		public void SetFaceTemplateAt(int faceIndex, byte[] templateData)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (templateData == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					Wrapper.SetFaceTemplate(Data, faceIndex, templateData);
				}
			}
		}

		/// <summary>
		/// Adds a large print to the user using the specified image.
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image.</param>
		/// <param name="position">The position of the large print.</param>
		/// <param name="image">The image containing the large print.</param>
		///
		public void AddLargePrint(IDKit idkit, LargePrintPosition position, System.Drawing.Image image)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (image == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					conn.AddLargePrint(Data, position, Fingerprint.SerializeImage(image));
				}
			}
		}

		/// <summary>
		/// Adds a iris to the user using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="position">The position of the iris</param>
		/// <param name="imageType">Image type of the iris image.</param>
		/// <param name="image">The image containing iris</param>
		///
		public void AddIris(IDKit idkit, IrisPosition position, IrisImageType imageType, System.Drawing.Image image)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (image == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					conn.AddIris(Data, position, imageType, Fingerprint.SerializeImage(image));
				}
			}
		}

		/// <summary>
		/// Adds a large print to the user using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="position">The position of the large print</param>
		/// <param name="image">The image containing large print</param>
		/// 
		public void AddLargePrint(IDKit idkit, LargePrintPosition position, byte[] image)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (image == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					conn.AddLargePrint(Data, position, image);
				}
			}
		}

		/// <summary>
		/// Adds a iris to the user using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="position">The position of the iris</param>
		/// <param name="imageType">Image type of the iris image.</param>
		/// <param name="image">The image containing iris</param>
		/// 
		public void AddIris(IDKit idkit, IrisPosition position, IrisImageType imageType, byte[] image)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (image == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					conn.AddIris(Data, position, imageType, image);
				}
			}
		}

		/// <summary>
		/// Adds a large print to the user using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="position">The position of the large print</param>
		/// <param name="rawImage">The raw image containing large print</param>
		/// <param name="width">The width of the raw image</param>
		/// <param name="height">The height of the raw image</param>
		/// 
		public void AddLargePrint(IDKit idkit, LargePrintPosition position, byte[] rawImage, int width, int height)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (rawImage == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					conn.AddLargePrintRAW(Data, position, rawImage, width, height);
				}
			}
		}

		/// <summary>
		/// Adds a iris to the user using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="position">The position of the iris</param>
		/// <param name="imageType">Image type of the iris image.</param>
		/// <param name="rawImage">The raw image containing iris</param>
		/// <param name="width">The width of the raw image</param>
		/// <param name="height">The height of the raw image</param>
		/// 
		public void AddIris(IDKit idkit, IrisPosition position, IrisImageType imageType, byte[] rawImage, int width, int height)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (rawImage == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					conn.AddIrisRAW(Data, position, imageType, rawImage, width, height);
				}
			}
		}

		/// <summary>
		/// Adds a large print from a template to the user.
		/// </summary>
		/// 
		/// <param name="templateData">The buffer containing ISO/IEC 39794-5 template.</param>
		public void AddLargePrintTemplate(byte[] templateData)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (templateData == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					Wrapper.AddLargePrintTemplate(Data, templateData);
				}
			}
		}

		/// <summary>
		/// Adds a iris from a template to the user.
		/// </summary>
		/// 
		/// <param name="templateData">The buffer containing ISO/IEC 19794-6 iris image or 19794-2 coordinates template.</param>
		public void AddIrisTemplate(byte[] templateData)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (templateData == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					Wrapper.AddIrisTemplate(Data, templateData);
				}
			}
		}

		/// <summary>
		/// Sets already added print on the given position to the User using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="printIndex">Index of the large print</param>
		/// <param name="position">The position of the large print</param>
		/// <param name="image">The image containing large print</param>
		///
		public void SetLargePrintAt(IDKit idkit, int printIndex, LargePrintPosition position, System.Drawing.Image image)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (image == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					conn.SetLargePrint(Data, printIndex, position, Fingerprint.SerializeImage(image));
				}
			}
		}

		/// <summary>
		/// Sets a previously added iris to the User using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="irisIndex">The index of the iris to be rewritted</param>
		/// <param name="position">The position of the iris</param>
		/// <param name="imageType">Image type of the iris image.</param>
		/// <param name="image">The image containing iris</param>
		///
		public void SetIrisAt(IDKit idkit, int irisIndex, IrisPosition position, IrisImageType imageType, System.Drawing.Image image)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (image == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					conn.SetIris(Data, irisIndex, position, imageType, Fingerprint.SerializeImage(image));
				}
			}
		}

		/// <summary>
		/// Sets already added large print on the given position to the User using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="printIndex">Index of the large print</param>
		/// <param name="position">The position of the large print</param>
		/// <param name="image">The image containing large print</param>
		/// 
		public void SetLargePrintAt(IDKit idkit, int printIndex, LargePrintPosition position, byte[] image)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (image == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					conn.SetLargePrint(Data, printIndex, position, image);
				}
			}
		}

		/// <summary>
		/// Sets a previously added iris to the User using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="irisIndex">The index of the iris to be rewritted</param>
		/// <param name="position">The position of the iris</param>
		/// <param name="imageType">Image type of the iris image.</param>
		/// <param name="image">The image containing iris</param>
		/// 
		public void SetIrisAt(IDKit idkit, int irisIndex, IrisPosition position, IrisImageType imageType, byte[] image)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (image == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					conn.SetIris(Data, irisIndex, position, imageType, image);
				}
			}
		}

		/// <summary>
		/// Sets already added large print on the given position to the User using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="printIndex">Index of the large print</param>
		/// <param name="position">The position of the large print</param>
		/// <param name="rawImage">The raw image containing large print</param>
		/// <param name="width">The width of the raw image</param>
		/// <param name="height">The height of the raw image</param>
		/// 
		public void SetLargePrintAt(IDKit idkit, int printIndex, LargePrintPosition position, byte[] rawImage, int width, int height)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (rawImage == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					conn.SetLargePrintRAW(Data, printIndex, position, rawImage, width, height);
				}
			}
		}

		/// <summary>
		/// Sets a previously added iris to the User using the specified image
		/// </summary>
		/// 
		/// <param name="idkit">The IDKit instance to process the image</param>
		/// <param name="irisIndex">The index of the iris to be rewritted</param>
		/// <param name="position">The position of the iris</param>
		/// <param name="imageType">Image type of the iris image.</param>
		/// <param name="rawImage">The raw image containing iris</param>
		/// <param name="width">The width of the raw image</param>
		/// <param name="height">The height of the raw image</param>
		/// 
		public void SetIrisAt(IDKit idkit, int irisIndex, IrisPosition position, IrisImageType imageType, byte[] rawImage, int width, int height)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (idkit == null)
						idkit = IDKit.GlobalInstance();
					Connection conn = idkit.Connection;

					if (rawImage == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					conn.SetIrisRAW(Data, irisIndex, position, imageType, rawImage, width, height);
				}
			}
		}

		/// <summary>
		/// Sets a large print from a template to the user.
		/// </summary>
		/// 
		/// <param name="printIndex">Index of the large print to change.</param>
		/// <param name="templateData">The buffer containing ISO/IEC 39794-5 template.</param>
		public void SetLargePrintTemplateAt(int printIndex, byte[] templateData)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (templateData == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					Wrapper.SetLargePrintTemplate(Data, printIndex, templateData);
				}
			}
		}

		/// <summary>
		/// Sets a iris from a template to the user.
		/// </summary>
		/// 
		/// <param name="irisIndex">The index of the iris to be changed.</param>
		/// <param name="templateData">The buffer containing ISO/IEC 19794-6 iris image or 19794-2 coordinates template.</param>
		public void SetIrisTemplateAt(int irisIndex, byte[] templateData)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					if (templateData == null)
						throw new IEngineException(IEngineExceptionCode.NullParam);
					Wrapper.SetIrisTemplate(Data, irisIndex, templateData);
				}
			}
		}

		/// <summary>
		/// Returns the face quality of the face specific by the index.
		/// </summary>
		/// <param name="faceIndex">Index of the face.</param>
		/// 
		/// <returns>
		/// The constant quality value ranging from 0 to 100.
		/// </returns>
		public int GetFaceQuality(int faceIndex)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Read()) {
					// The index is passed straight to the native call without a range check here.
					return Wrapper.GetFaceQuality(Data, faceIndex);
				}
			}
		}
		
		/// <summary>
		/// Returns the large print quality of the large print specific by the index.
		/// </summary>
		/// <param name="printIndex">Index of the large print.</param>
		/// 
		/// <returns>
		/// The constant quality value ranging from 0 to 100.
		/// </returns>
		public int GetLargePrintQuality(int printIndex)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Read()) {
					return Wrapper.GetLargePrintQuality(Data, printIndex);
				}
			}
		}

		/// <summary>
		/// Returns the iris quality of the iris specific by the index.
		/// </summary>
		/// <param name="irisIndex">Index of the iri.</param>
		/// 
		/// <returns>
		/// The constant quality value ranging from 0 to 100.
		/// </returns>
		public int GetIrisQuality(int irisIndex)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Read()) {
					return Wrapper.GetIrisQuality(Data, irisIndex);
				}
			}
		}

		/// <summary>
		/// Changes the position of the large print.
		/// </summary>
		/// <param name="printIndex">Index of the large print.</param>
		/// <param name="position">The new position of the large print.</param>
		public void SetLargePrintPosition(int printIndex, LargePrintPosition position)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					Wrapper.SetLargePrintPosition(Data, printIndex, position);
				}
			}
		}

		/// <summary>
		/// Changes the position of the iris.
		/// </summary>
		/// <param name="irisIndex">Index of the iris.</param>
		/// <param name="position">The new position of the iris.</param>
		public void SetIrisPosition(int irisIndex, IrisPosition position)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					Wrapper.SetIrisPosition(Data, irisIndex, position);
				}
			}
		}

		/// <summary>
		/// Returns the position of the specified large print.
		/// </summary>
		/// <param name="printIndex">Index of the large print.</param>
		public LargePrintPosition GetLargePrintPosition(int printIndex)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Read()) {
					return Wrapper.GetLargePrintPosition(Data, printIndex);
				}
			}
		}

		/// <summary>
		/// Returns the position of the specified iris.
		/// </summary>
		/// <param name="irisIndex">Index of the iris.</param>
		public IrisPosition GetIrisPosition(int irisIndex)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Read()) {
					return Wrapper.GetIrisPosition(Data, irisIndex);
				}
			}
		}

		/// <summary>
		/// Remoes a fingerprint from the User.
		/// </summary>
		/// 
		/// <param name="fp">The fingerprint to remove.</param>
		/// 
		/// <exception cref="IEngineException">
		/// The parameter fp cannot be null.</exception>
		/// 
		public void Remove(Fingerprint fp)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					// Locks every current fingerprint plus fp, because removing one shifts the
					// indexes of those after it. GetFpLocks throws NullParam for a null fp before
					// OnValidate runs.
					using (SharedLock.Write(GetFpLocks(fp))) {
						OnValidate(fp);
						// Checked here so that a fingerprint not in this User raises
						// IEngineException BadValue rather than CollectionBase's own error.
						if (!InnerList.Contains(fp))
							throw new IEngineException("Fingerprint not found in User", IEngineExceptionCode.BadValue);
						// List.Remove runs OnRemove, which deletes the native fingerprint before
						// InnerList drops the wrapper.
						List.Remove(fp);
					}
				}
			}
		}

		/// <summary>
		/// Removes a face from the user
		/// </summary>
		/// 
		/// <param name="faceIndex">Face index</param>
		///
		public void RemoveFaceAt(int faceIndex)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					// Faces are not mirrored in InnerList, so removing one needs no wrapper
					// reindexing.
					Wrapper.RemoveFace(Data, faceIndex);
				}
			}
		}

		/// <summary>
		/// Removes a large print from the user
		/// </summary>
		/// 
		/// <param name="printIndex">Large print index</param>
		///
		public void RemoveLargePrintAt(int printIndex)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					Wrapper.RemoveLargePrint(Data, printIndex);
				}
			}
		}

		/// <summary>
		/// Removes a iris from the user
		/// </summary>
		/// 
		/// <param name="irisIndex">Iris index</param>
		///
		public void RemoveIrisAt(int irisIndex)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					Wrapper.RemoveIris(Data, irisIndex);
				}
			}
		}

		/// <summary>
		/// Queries the number of faces attached to the user
		/// </summary>
		/// 
		public int FaceCount()
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					return Wrapper.GetFaceCount(Data);
				}
			}
		}

		/// <summary>
		/// Queries the number of large prints attached to the user
		/// </summary>
		///
		public int LargePrintCount()
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					return Wrapper.GetLargePrintCount(Data);
				}
			}
		}

		/// <summary>
		/// Queries the number of irises attached to the user
		/// </summary>
		///
		public int IrisCount()
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					return Wrapper.GetIrisCount(Data);
				}
			}
		}

		/// <summary>
		/// Removes a fingerprint from the User at the specified index.
		/// </summary>
		/// 
		/// <param name="index">The zero-based index of the item to remove.</param>
		public void RemoveAt(int index)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					// All fingerprint locks are needed because OnRemove renumbers every wrapper
					// after index.
					using (SharedLock.Write(GetFpLocks())) {
						try {
							// base.RemoveAt calls OnRemove. An index outside 0..Count-1 surfaces
							// as BadIndex.
							base.RemoveAt(index);
						} catch(ArgumentOutOfRangeException  ex) {
							throw new  IEngineException(IEngineExceptionCode.BadIndex, ex);
						}
					}
				}
			}
		}

		/// <summary>
		/// Determines if this User contains a specific fingerprint.
		/// </summary>
		/// 
		/// <param name="fp">The Fingerprint to check for.</param>
		/// <returns>true if the User contains the fingerprint; otherwise false.</returns>
		public bool Contains(Fingerprint fp)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Read()) {
					return List.Contains(fp);
				}
			}
		}

		/// <summary>
		/// Returns the index of the specified fingerprint.
		/// </summary>
		/// 
		/// <param name="fp">The fingerprint to get.</param>
		/// <returns>The index of the Fingerprint, or -1 if it is not found in the User.</returns>
		public int IndexOf(Fingerprint fp)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Read()) {
					return List.IndexOf(fp);
				}
			}
		}

		/// <summary>
		/// Inserts a fingerprint at the specified index.
		/// </summary>
		/// 
		/// <param name="index">The zero-based index at which to insert the fingerprint.</param>
		/// 
		/// <param name="fp">The fingerprint to insert.</param>
		/// 
		public void Insert(int index, Fingerprint fp)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					using (SharedLock.Write(GetFpLocks(fp))) {
						try {
							// List.Insert runs OnValidate, then OnInsert. An index outside
							// 0..Count surfaces as BadIndex.
							List.Insert(index, fp);
						} catch (ArgumentOutOfRangeException ex) {
							throw new IEngineException(IEngineExceptionCode.BadIndex, ex);
						}
					}
				}
			}
		}

		/// <summary>
		/// Deserializes a fingerprint template.
		/// </summary>
		/// 
		/// <param name="templ">The buffer containing the serialized template.</param>
		/// <param name="format">Template format deserialize from.</param>
		/// <exception cref="IEngineException">
		/// The template doesn't contain a valid instance of the specified fingerprint format.<br>
		/// Platform: All</br></exception>
		public void ImportTemplate(byte[] templ, TemplateFormat format)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					// The native import only appends, so wrappers are made only for indexes past
					// the old count. For example, 2 existing fingerprints and an import giving 5
					// produce wrappers for 2, 3 and 4.
					int oldCount = InnerList.Count;
					Wrapper.ImportUserTemplate(Data, format, templ);

					int newCount = Wrapper.GetFingerprintCount(Data);
					for (int i = oldCount; i < newCount; ++i)
						InnerList.Add(new Fingerprint(this, i));
				}
			}
		}

		/// <summary>
		/// Serializes the whole User.
		/// </summary>
		/// <param name="format">USer export format.</param>
		/// <exception cref="IEngineException">
		/// This exception is thrown if the fingerprint is empty, or the format doesn't contain such information.
		/// <br>Platform: All</br></exception>
		public byte[] ExportTemplate(TemplateFormat format)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Read()) {
					return Wrapper.ExportUserTemplate(Data, format);
				}
			}
		}

		/// <summary>
		/// Serializes a template of the selected face.
		/// </summary>
		/// 
		/// <param name="faceIndex">The index of the face.</param>
		/// <exception cref="IEngineException">
		/// This exception is thrown if the fingerprint is empty, or the format doesn't contain such information.
		/// </exception>
		public byte[] GetFaceTemplate(int faceIndex)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Read()) {
					return Wrapper.GetFaceTemplate(Data, faceIndex);
				}
			}
		}

		/// <summary>
		/// Serializes a template of the selected print.
		/// </summary>
		/// 
		/// <param name="printIndex">The index of the print.</param>
		/// <exception cref="IEngineException">
		/// This exception is thrown if the fingerprint is empty, or the format doesn't contain such information.
		/// </exception>
		public byte[] GetLargePrintTemplate(int printIndex)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Read()) {
					return Wrapper.GetLargePrintTemplate(Data, printIndex);
				}
			}
		}

		/// <summary>
		/// Serializes a template of the selected iris.
		/// </summary>
		/// 
		/// <param name="irisIndex">The index of the iris.</param>
		/// <exception cref="IEngineException">
		/// This exception is thrown if the fingerprint is empty, or the format doesn't contain such information.
		/// </exception>
		public byte[] GetIrisTemplate(int irisIndex)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Read()) {
					return Wrapper.GetIrisTemplate(Data, irisIndex);
				}
			}
		}

		/// <summary>
		/// Deserializes a compact fingerprint template.
		/// </summary>
		///
		/// <param name="templ">The buffer containing the serialized compact template.</param>
		/// <param name="position">Position of the imported compact finger.</param>
		///
		/// <exception cref="IEngineException">
		/// The template doesn't contain a valid instance of compact template.</exception>
		///
		public void ImportCompactTemplate(byte[] templ, FingerPosition position)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					// One compact template adds exactly one fingerprint at the end, so its index
					// is the old InnerList.Count.
					Wrapper.ImportCompactTemplate(Data, templ, position);
					InnerList.Add(new Fingerprint(this, InnerList.Count));
				}
			}
		}

		/// <summary>
		/// Serializes the whole User to a compact template.
		/// </summary>
		///
		/// <param name="fingerIndex">Index of the finger to be exported to a compact template.</param>
		/// <param name="maxTemplateSize">Maximum size of the exported compact template.</param>
		/// <exception cref="IEngineException">
		/// This exception is thrown if the fingerprint is empty.<br>Platform: All</br>
		/// If the maximum template size is smaller than the required size of the compact template.<br>Platform: All</br></exception>
		///
		public byte[] ExportCompactTemplate(int fingerIndex, int maxTemplateSize)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Read()) {
					return Wrapper.ExportCompactTemplate(Data, fingerIndex, maxTemplateSize);
				}
			}
		}
		
		/// <summary>
		/// Serializes the whole User to the buffer.
		/// </summary>
		public byte[] Serialize()
		{
			return Serialize(true);
		}

		/// <summary>
		/// Serializes the whole User to the buffer.
		/// </summary>
		/// 
		/// <param name="serializeImages">
		/// Determines if the Serialize method should include fingerprint images or not.
		/// If equals true, then fingerprint images are serialized to the buffer.
		/// If equals false, then fingerprint images are not serialized to the buffer.</param>
		/// 
		public byte[] Serialize(bool serializeImages)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Read()) {
					return Wrapper.SerializeUser(Data, serializeImages);
				}
			}
		}

		/// <summary>
		/// Returns the Fingerprint at the specified index.
		/// </summary>
		/// 
		/// <param name="index">The zero-based index of the item to retrieve.</param>
		/// 
		/// <returns>The item at specified index.</returns>
		/// 
		/// <exception cref="IEngineException">
		/// The index parameter is not within the range.</exception>
		/// 
		[Obsolete("This method has been replaced with Fingerprints property.")]
		public Fingerprint get_Item(int index)
		{
			return GetAt(index);
		}

		internal Fingerprint GetAt(int index)
		{
			try {
				using (IDKit.GlobalLock.Read()) {
					using (Lock.Read()) {
						// An index outside 0..Count-1 is translated to BadIndex after the locks
						// are released.
						return (Fingerprint)List[index];
					}
				}
			} catch(ArgumentOutOfRangeException ex) {
				throw new IEngineException(IEngineExceptionCode.BadIndex, ex);
			}
		}

		/// <summary>
		/// Sets the Fingerprint at the specified index.
		/// </summary>
		/// 
		/// <param name="index">The zero-based index of the item to set.</param>
		/// 
		/// <param name="fp">The Fingerprint to set at the specified index.</param>
		/// 
		/// <exception cref="IEngineException">
		/// The index parameter is not within the range, or the parameter fp is null.</exception>
		/// 
		[Obsolete("This method has been replaced with Fingerprints property.")]
		public void set_Item(int index, Fingerprint fp)
		{
			SetAt(index, fp);
		}

		internal void SetAt(int index, Fingerprint fp)
		{
			try {
				using (IDKit.GlobalLock.Read()) {
					using(Lock.Write()) {
						if (fp == null)
							throw new IEngineException(IEngineExceptionCode.NullParam);

						// Reading List[index] for the old lock throws for a bad index before OnSet
						// runs. If fp is already at that index, the same lock appears twice, which
						// reentrancy allows.
						using (SharedLock.Write(new SharedLock[] { fp.Lock, ((Fingerprint)List[index]).Lock }))
							List[index] = fp;
					}
				}
			} catch(ArgumentOutOfRangeException  ex) {
				throw new IEngineException(IEngineExceptionCode.BadIndex, ex);
			}
		}

		/// <summary>
		/// Gets or sets the custom data.
		/// </summary>
		/// <value>Custom data.</value>
		/// <remarks>
		/// You can store small amounts of custom data in the User. Only the newest custom data
		/// is serialized with the User, but the User can be deserialized with any older IDKit version.
		/// </remarks>
		public byte[] CustomData
		{
			get {
				using (IDKit.GlobalLock.Read()) {
					using (Lock.Read()) {
						return Wrapper.GetCustomData(Data);
					}
				}
			}

			set {
				using (IDKit.GlobalLock.Read()) {
					using (Lock.Write()) {
						Wrapper.SetCustomData(Data, value);
					}
				}
			}
		}

		/// <summary>
		/// Performs additional custom processes when validating a value.
		/// </summary>
		/// 
		/// <param name="item">The object to validate.</param>
		/// 
		/// <exception cref="IEngineException">
		/// The parameter item is null or is not of type Fenlaza.IEngine.Fingerprint.</exception>
		/// 
		protected override void OnValidate(object item)
		{
			using (IDKit.GlobalLock.Read()) {
				if (item == null)
					throw new IEngineException(IEngineExceptionCode.NullParam);
				// An exact type match is required, so types derived from Fingerprint are refused.
				if (item.GetType() != typeof(Fingerprint))
					throw new IEngineException("User can contain only objects of type Fingerprint.", IEngineExceptionCode.BadValue);
			}
		}

		/// <summary>
		/// Appends the fingerprints and their images of one user data to another.
		/// </summary>
		private void AppendFingerprints(UserWrapper to, UserWrapper from)
		{
			// The old count is read before the import so that image i of from lands on index
			// fingerCount + i of to. For example, with 3 existing and 2 new, images go to 3 and 4.
			int fingerCount = Wrapper.GetFingerprintCount(to);
			int newCount = Wrapper.GetFingerprintCount(from);
			// An empty source is a no-op.
			if (newCount > 0) {
				byte[] serialized = Wrapper.ExportUserTemplate(from, TemplateFormat.ICS);
				Wrapper.ImportUserTemplate(to, TemplateFormat.ICS, serialized); // it won't overwrite the old fingerprints because we're using the ICS format
				// now attach the image
				for (int i = 0; i < newCount; ++i) {
					try {
						// Images are copied separately as BMP. A fingerprint without an image
						// (NoImage) is skipped; any other error propagates.
						byte[] image = Wrapper.GetFingerprintImage(from, i, ImageFormat.BMP);
						Wrapper.AttachFingerprintImage(to, fingerCount + i, image);
					} catch (IEngineException ex) {
						if (ex.Code != IEngineExceptionCode.NoImage)
							throw;
					}
				}
			}
		}

		/// <summary>
		/// Returns a new native user holding fingerprints [from, to) of user; the caller owns and
		/// must dispose it. When to &lt;= from the result is empty. It copies everything, images
		/// included, then deletes outside the range from the highest index down, so each deletion
		/// leaves lower indexes unshifted. For example, with 5 fingerprints, from 1 and to 3, it
		/// deletes 4, 3 and 0, keeping the original 1 and 2.
		/// </summary>
		internal static UserWrapper GetFingerprintRange(UserWrapper user, int from, int to)
		{
			UserWrapper range = new UserWrapper();
			try {
				if (to - from > 0) {
					Wrapper.DeserializeUser(range, Wrapper.SerializeUser(user, true));
					int count = Wrapper.GetFingerprintCount(user);
					for (int i = count - 1; i >= 0; --i) {
						if (i < from || i >= to)
							Wrapper.RemoveFingerprint(range, i);
					}
				}
			} catch {
				// The partial copy is freed before rethrowing.
				range.Dispose();
				throw;
			}
			return range;
		}

		/// <summary>
		/// Performs additional custom processes when inserting a new fingerprint into the User.
		/// </summary>
		protected override void OnInsert(int index, object item)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					Fingerprint fp = (Fingerprint)item;
					// OnInsert runs before CollectionBase adds the item, so InnerList.Count is
					// still the old count and index == Count means append.
					if (index == InnerList.Count) {
						// easy insert to the end
						using (fp.Lock.Write()) {
							// The UserWrapper from AttachToUser is disposed once its fingerprint
							// has been copied into Data.
							using (UserWrapper userFp = fp.AttachToUser(this, index))
								AppendFingerprints(Data, userFp);
						}
					} else {
						using (SharedLock.Write(GetFpLocks(fp))) {
							// templates first
							UserWrapper newUser = GetFingerprintRange(Data, 0, index);
							// Native data is rebuilt into newUser as [0, index), then the new
							// fingerprint, then [index, Count). For example, inserting at 1 into 4
							// gives old 0, new, old 1, 2, 3. Data is swapped only after every step
							// succeeds, so a failure leaves the original intact.
							try {
								using (UserWrapper userFp = fp.AttachToUser(this, index))
									AppendFingerprints(newUser, userFp);
								using (UserWrapper userPart = GetFingerprintRange(Data, index, InnerList.Count))
									AppendFingerprints(newUser, userPart);
								// Wrappers from index onward move up by one to match the rebuilt
								// native order. CollectionBase inserts the new wrapper into
								// InnerList after this method returns.
								for (int i = index; i < InnerList.Count; ++i)
									((Fingerprint)InnerList[i]).MoveInUser(i + 1);
							} catch {
								newUser.Dispose();
								throw;
							}
							UserWrapper old = RawData; // we need to dispose after replacing the pointer, otherwise Clear would crash
							RawData = newUser;
							old.Dispose();
						}
					}
				}
			}
		}

		/// <summary>
		/// Performs additional custom processes when removing a fingerprint from the User.
		/// </summary>
		protected override void OnRemove(int index, object item)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					using (SharedLock.Write(GetFpLocks())) {
						((Fingerprint)item).DisposeInsideUser();
						// InnerList still holds the removed wrapper here, so the wrappers after it
						// (index + 1 onward) shift down by one to follow the native removal.
						Wrapper.RemoveFingerprint(Data, index);
						for (int i = index + 1; i < InnerList.Count; ++i)
							((Fingerprint)InnerList[i]).MoveInUser(i - 1);
					}
				}
			}
		}

		/// <summary>
		/// Performs additional custom processes when setting a value in the User.
		/// </summary>
		protected override void OnSet(int index, object oldValue, object newValue)
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					Fingerprint fp = (Fingerprint)newValue;
					using (SharedLock.Write(GetFpLocks(fp))) {
						// templates first
						UserWrapper newUser = GetFingerprintRange(Data, 0, index);
						// Native data is rebuilt as [0, index), then the new fingerprint, then
						// [index + 1, Count), which drops the replaced fingerprint. Wrapper
						// indexes do not change. Data is swapped only after every step succeeds.
						try {
							using (UserWrapper userFp = fp.AttachToUser(this, index))
								AppendFingerprints(newUser, userFp);
							// index + 1 skips the fingerprint being replaced.
							using (UserWrapper userPart = GetFingerprintRange(Data, index + 1, InnerList.Count))
								AppendFingerprints(newUser, userPart);
							((Fingerprint)oldValue).DisposeInsideUser();
						} catch {
							newUser.Dispose();
							throw;
						}
						UserWrapper old = RawData; // we need to dispose after replacing the pointer, otherwise Clear would crash
						RawData = newUser;
						old.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Gets a collection of fingerprints in the User.
		/// </summary>
		public FingerprintCollection Fingerprints
		{
			get {
				using (IDKit.GlobalLock.Read()) {
					using (Lock.Read()) {
						// Created on first use and returned on every later call.
						if (FpCollection == null)
							FpCollection = new FingerprintCollection(this);
						return FpCollection;
					}
				}
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Releases all resources used by the User.
		/// </summary>
		public void Dispose()
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					using (SharedLock.Write(GetFpLocks())) {
						// A second call finds RawData null and only clears the already empty list.
						if (RawData != null) {
							RawData.Dispose();
							RawData = null;
						}
						// InnerList.Clear bypasses OnClear, so no native call is made on the freed
						// data.
						InnerList.Clear();
					}
				}
			}
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Creates a new duplicated object of the current instance.
		/// </summary>
		public User Clone()
		{
			return Clone(true);
		}

		/// <summary>
		/// Creates an exact copy of the current instance.
		/// </summary>
		/// 
		/// <param name="withImages">If true, fingerprint images will be copied,
		/// otherwise, no fingerprint images will be copied and the new object will have "No image available".
		/// This affects all fingerprints in the User.</param>
		/// 
		/// <returns>A copy of this instance.</returns>
		public User Clone(bool withImages)
		{
			using (Lock.Read()) {
				// The internal constructor wraps the copied native data and creates one
				// Fingerprint per copied fingerprint.
				return new User(Data.Clone(withImages));
			}
		}

		/// <summary>
		/// Creates a new copy of Users contents, to given destination user.
		/// </summary>
		/// <param name="destinationUser">destination address for user</param>
		/// <param name="withImages">specifies, whether include images on copy operation.</param>
		public void Copy(User destinationUser, bool withImages)
		{
			using (Lock.Read()) {
				using (destinationUser.Lock.Write()) {
					// The loop below adds wrappers for indexes count to count + Count - 1, which
					// matches this user's fingerprints placed after the destination's existing
					// ones. For example, destination 2 and source 3 give wrappers 2, 3 and 4.
					Data.Copy(destinationUser.Data, withImages);

					int count = destinationUser.Count;
					for (int i = count; i < Count + count; i++)
						destinationUser.InnerList.Add(new Fingerprint(destinationUser, i));
				}
			}
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		#endregion

		#region CollectionBase Members

		/// <summary>
		/// Removes all elements from the fingerprint collection.
		/// </summary>
		/// 
		public void Clear()
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					// base.Clear calls OnClear for the native cleanup, then empties InnerList.
					using (SharedLock.Write(GetFpLocks()))
						base.Clear();
				}
			}
		}

		/// <summary>
		/// Removes all elements from the fingerprint collection
		/// </summary>
		protected override void OnClear()
		{
			using (IDKit.GlobalLock.Read()) {
				using (Lock.Write()) {
					using (SharedLock.Write(GetFpLocks())) {
						// Native data is cleared first, then each wrapper is detached.
						// CollectionBase empties InnerList afterwards.
						Wrapper.ClearUser(Data);
						for (int i = 0; i < InnerList.Count; ++i)
							((Fingerprint)InnerList[i]).DisposeInsideUser();
					}
				}
			}
		}

		#endregion

    /// <summary>
    /// Returns Tags of the user
    /// </summary>
    public System.Collections.Generic.IDictionary<string, string> Tags 
    {
      get
      {
        // Returns a new view on each call; it holds no tag data of its own.
        return new TagCollection(this);
      }
    }

		internal UserWrapper Data
		{
			get {
				// Every native access goes through here, so any use after Dispose throws Disposed.
				if (RawData == null)
					throw new IEngineException(IEngineExceptionCode.Disposed);
				return RawData;
			}
		}

		/// <summary>
		/// The locks of all current fingerprints, in list order. SharedLock.Write sorts them by Id
		/// before acquiring.
		/// </summary>
		private SharedLock[] GetFpLocks()
		{
			SharedLock[] locks = new SharedLock[List.Count];
			for (int i = 0; i < locks.Length; ++i)
				locks[i] = ((Fingerprint)List[i]).Lock;
			return locks;
		}

		private SharedLock[] GetFpLocks(Fingerprint extra)
		{
			// A null extra is refused before any lock is touched.
			if(extra == null)
				throw new IEngineException(IEngineExceptionCode.NullParam);

			SharedLock[] locks = GetFpLocks();
			SharedLock[] allLocks = new SharedLock[locks.Length + 1];
			Array.Copy(locks, allLocks, locks.Length);
			// extra goes last. It may already be in the list, which gives a duplicate lock that
			// the reentrant ReaderWriterLock accepts.
			allLocks[allLocks.Length - 1] = extra.Lock;
			return allLocks;
		}
	}
}
