using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;

namespace Fenlaza.IEngine
{
	/// <summary>
	/// An <c>IDKit</c> object is the hearth of IEngine library and provides methods
	/// for manipulation with fingerprint bioteplates and matching.
	/// It is provided via singleton design pattern - there can be only one instance at the
	/// same time. The object supports database operations, too - users can be added, updated
	/// or deleted from the database, fingerprint images can be stored and retrieved.
	/// Another database operations are: counting and listing of users.
	/// </summary>
	public sealed class IDKit : IDisposable
	{
		#region Constants
		/// <summary>
		/// The length of the key used for encryption and decryption.
		/// </summary>
		public const int CryptKeyLength = 32;
		#endregion

#region Fields
		internal const int MaxMinutiaeCount = 256;
		internal const int MaxCriticalPointCount = 16;
		private static IDKit Instance; //  == null
		/// <summary>
		/// This lock serialises lifetime changes against use. GetInstance, the public constructor
		/// and Dispose take it for writing. Every operation takes it for reading, so teardown waits
		/// for calls in flight. The order is always GlobalLock first, then a User or Fingerprint
		/// lock.
		/// </summary>
		internal static SharedLock GlobalLock = new SharedLock();
#endregion

#region Public methods

		/// <summary>
		/// <para>Unloads library after it was initialized.
		/// This method can be called only after Dispose() is called.</para>
		///</summary>
		/// <returns>
		///		Returns nothing (void)
		///</returns>
		public void UnloadLibrary()
		{
			// This only drops the singleton reference and unloads the library. It takes no lock
			// and does not call TerminateModule, which is why the summary requires Dispose() to
			// come first.
			Instance = null;
			Wrapper.UnloadLibrary();
		}

		/// <summary>
		///		Retrieves the instance of the <c>IDKit</c>.
		///		By calling this method an instance is created and initialized for first time.
		///</summary>
		///<returns>
		///		Instance of <c>IDKit</c>
		///</returns>
		public static IDKit GetInstance()
		{
			// The write lock stops two threads from both seeing null and creating two instances.
			// Once an instance exists, every overload returns it unchanged, so a later connection
			// string or license argument is ignored.
			using (GlobalLock.Write())
			{
				if (Instance == null)
				{
					Instance = new IDKit(true);
				}

				return Instance;
			}
		}

		/// <summary>
		///		Second overlaoded version of <c>GetInstance()</c>
		///</summary>
		/// <returns>
		///		Instance of <c>IDKit</c>
		///</returns>
		public static IDKit GetInstance(string connectionString)
		{
			using (GlobalLock.Write())
			{
				if (Instance == null)
				{
					Instance = new IDKit(connectionString);
				}

				return Instance;
			}
		}

		/// <summary>
		///		Third overlaoded version of <c>GetInstance()</c>
		///</summary>
		/// <returns>
		///		Instance of <c>IDKit</c>
		///</returns>
		public static IDKit GetInstance(byte[] license)
		{
			using (GlobalLock.Write())
			{
				if (Instance == null)
				{
					Instance = new IDKit(license);
				}

				return Instance;
			}
		}

		/// <summary>
		///		Destructor of <c>IDKit</c>.
		///		Destroying an instance will cause terminating internal module.
		///		<example>
		///			After this code is executed, IDKit instance will be null and other methods
		///			that are NOT <c>GetInstance()</c> will throw an exception
		///			<code>
		///				IDKit idKit = IDKit.GetInstance();
		///				idKit = null;
		///			</code>
		///		</example>
		///</returns>
		~IDKit()
		{
			// The finalizer passes false so that only the native module state is torn down, and
			// only when this object is still the singleton.
			DoDispose(false);
		}

		/// <summary>
		///		Constructor of <c>IDKit</c> without explicit initialization.
		///		It automatically initializes with default init method.
		///		<example>
		///			Following example is the same as the defualt constructor
		///			<code>
		///				IDKit idKit = new IDKit();
		///				idKit = null;
		///			</code>
		///		</example>
		///</returns>
		public IDKit()
		{
			// This builds a second IDKit object, separate from the singleton. GetInstance() runs
			// first so that the native module is initialised before this object opens its own
			// Connection. Because this object never equals Instance, disposing or finalising it
			// releases only its own connection and never terminates the module.
			GetInstance();

			using (GlobalLock.Write())
			{
				ConnectionPtr = new Connection(false);
			}
		}

		/// <summary>
		///		Default initialization
		///</returns>
		private IDKit(bool isDefault)
		{
			Wrapper.InitModule();
			// This keeps the object reachable until InitModule has returned, so the finalizer
			// cannot run during native initialisation.
			GC.KeepAlive(this);
			ConnectionPtr = new Connection(true);
		}

		/// <summary>
		///		Another initialization constructor overloading
		///</returns>
		private IDKit(string connectionString)
		{
			try
			{
				Wrapper.InitClient(connectionString);
				GC.KeepAlive(this);
				ConnectionPtr = new Connection(true);
			}
			catch (EntryPointNotFoundException e)
			{
				// A native library without the InitClient export is reported as MissingDll rather
				// than as the raw interop exception.
				throw new IEngineException("InitClient supported only in IDKit PRO SDK", IEngineExceptionCode.MissingDll, e);
			}
		}

		/// <summary>
		/// Another initialization constructor overloading
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="storePassword">
		/// Obsolete parameter (it's not used anymore). Password is not stored anymore because of security
		/// issues in version 3.2.0. Use the other constructor overloading.
		/// </param>
		private IDKit(string connectionString, bool storePassword)
			: this(connectionString)
		{
		}

		/// <summary>
		///		The last initialization constructor overloading
		///</returns>
		private IDKit(byte[] license)
		{
			Wrapper.InitWithLicense(license);
			ConnectionPtr = new Connection(true);
		}

		/// <summary>
		///		Implementation of <c>IDisposable</c> interface
		///</summary>
		public void Dispose()
		{
			// The write lock waits until all readers, meaning every in-flight operation, have left
			// before teardown starts.
			using (GlobalLock.Write())
			{
				DoDispose(true);

				// SuppressFinalize comes after DoDispose, so a successful Dispose stops the
				// finalizer from running a second teardown.
				GC.KeepAlive(this);
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// When forced is false (the finalizer path), only the native module teardown runs. The
		/// managed Connection is left alone because it may already have been finalised. Only the
		/// object stored in Instance clears the singleton and terminates the module; any other
		/// IDKit just drops its connection.
		/// </summary>
		private void DoDispose(bool forced)
		{
			if (forced)
			{
				ConnectionPtr.Dispose();
			}

			// Instance is cleared before TerminateModule, so any later call fails in CheckInit
			// with Init instead of reaching a terminated module.
			if (this == Instance)
			{
				Instance = null;
				Wrapper.TerminateModule();
			}
		}

		/// <summary>
		///		Establishes a connection to <c>MySQL</c> or <c>Microsoft SQL</c> database.
		///		Specifies the credetials.
		///</summary>
		///<returns>
		///		Opens a new connection.
		///</returns>
		public void Connect(string connectionString)
		{
			using (GlobalLock.Read())
			{
				Connection.Connect(connectionString);
			}
		}

		/// <summary>
		///<para>Clears the opened database. No users will be stored.</para>
		///</summary>
		/// <returns>
		///		Clears the database.
		///</returns>
		public void ClearDatabase()
		{
			using (GlobalLock.Read())
			{
				Connection.ClearDatabase();
			}
		}

		/// <summary>
		///<para>Enrolls (add to the database) the <c>User</c> instance and assigns the ID to him.</para>
		///</summary>
		/// <param name="user">
		///		<para>The instance to be enrolled.</para>
		///</param>
		/// <returns>
		///		Returns the assigned ID.
		///</returns>
		public int RegisterUser(User user)
		{
			using (GlobalLock.Read())
			{
				if (user == null)
				{
					throw new IEngineException(IEngineExceptionCode.NullParam);
				}

				// The read lock on the user keeps its data from changing while the native call
				// uses it.
				using (user.Lock.Read())
				{
					return Connection.RegisterUser(user.Data);
				}
			}
		}

		/// <summary>
		///<para>Enrolls (add to the database) the <c>User</c> instance with the predefined id.</para>
		///</summary>
		/// <param name="user">
		///		<para>The instance to be enrolled.</para>
		///</param>
		/// <param name="id">
		///		<para>The predefined ID of the instance to be added.</para>
		///</param>
		/// <returns>
		///		Returns nothing (void).
		///</returns>
		public void RegisterUserAs(User user, int id)
		{
			using (GlobalLock.Read())
			{
				if (user == null)
				{
					throw new IEngineException(IEngineExceptionCode.NullParam);
				}

				using (user.Lock.Read())
				{
					Connection.RegisterUserAs(user.Data, id);
				}
			}
		}

		/// <summary>
		///<para>Change fingerprint bioteplates and fingerprint images of the user in the database for another user with the predefined ID.</para>
		///</summary>
		/// <param name="user">
		///		<para>The new user.</para>
		///</param>
		/// <param name="id">
		///		<para>The predefined ID to be updated.</para>
		///</param>
		/// <returns>
		///		Returns nothing (void).
		///</returns>
		public void UpdateUser(User user, int id)
		{
			using (GlobalLock.Read())
			{
				if (user == null)
				{
					throw new IEngineException(IEngineExceptionCode.NullParam);
				}

				using (user.Lock.Read())
				{
					Connection.UpdateUser(user.Data, id);
				}
			}
		}

		/// <summary>
		///<para>Remove user from the database with the predefined ID.</para>
		///</summary>
		/// <param name="id">
		///		<para>The predefined ID to be removed.</para>
		///</param>
		/// <returns>
		///		Returns nothing (void).
		///</returns>
		public void RemoveUser(int id)
		{
			using (GlobalLock.Read())
			{
				Connection.RemoveUser(id);
			}
		}

		/// <summary>
		///<para>Obtains the user from the database with the specified <c>id</c></para>
		///</summary>
		/// <param name="id">
		///		<para>The predefined user's ID</para>
		///</param>
		/// <returns>
		///		Returns the instance of <c>User</c>
		///</returns>
		public User GetUser(int id)
		{
			using (GlobalLock.Read())
			{
				// Each call wraps the fetched native data in a new User, so repeated calls give
				// separate objects.
				return new User(Connection.GetUser(id));
			}
		}

		/// <summary>
		///<para>Check whether an user with the given id exists in the database</para>
		///</summary>
		/// <param name="id">
		///		<para>The ID to be checked</para>
		///</param>
		/// <returns>
		///		Returns a boolean value, true if the user exists, false otherwise.
		///</returns>
		public bool UserExists(int id)
		{
			using (GlobalLock.Read())
			{
				return Connection.UserExists(id);
			}
		}

		/// <summary>
		///<para>If an user with the given id exists in the database it get the user.</para>
		///</summary>
		/// <param name="id">
		///		<para>The predefined user's ID</para>
		///</param>
		/// <returns>
		///		Returns the instance of <c>User</c> or null if the user does not exists.
		///</returns>
		public User GetUserIfExists(int id)
		{
			using (GlobalLock.Read())
			{
				// A null wrapper means no user has this id; no User object is created.
				UserWrapper user = Connection.GetUserIfExists(id);
				if (user == null)
				{
					return null;
				}
				else
				{
					return new User(user);
				}
			}
		}

		/// <summary>
		///<para>Obtains an instance of IDKit and retrieves the number of the users that
		///are stored in the opened database</para>
		///</summary>
		/// <returns>
		///		Returns the numbers of users stored in the database.
		///</returns>
		public int GetUserCount()
		{
			using (GlobalLock.Read())
			{
				return Connection.GetUserCount();
			}
		}

		/// <summary>
		///<para>Obtains the amount of memory used of current version of IDKit</para>
		///</summary>
		/// <returns>
		///		Returns bytes used by IDKit structures
		///</returns>
		public int GetMemoryUsage()
		{
			using (GlobalLock.Read())
			{
				return Connection.GetMemoryUsage();
			}
		}

		/// <summary>
		///<para>Obtains the user limit imported from license</para>
		///</summary>
		/// <returns>
		///		Returns a cound of users which license allows at most
		///</returns>
		public int GetUserLimit()
		{
			using (GlobalLock.Read())
			{
				return Connection.GetUserLimit();
			}
		}

		/// <summary>
		///<para>Obatins an instance of IDKit and obtains the IDs of the users that are stored in the opened database.</para>
		///</summary>
		/// <param name="maxCount">
		///		<para>The maximum count of IDs to be retrieved.</para>
		///</param>
		/// <returns>
		///		Returns the IDs of the users stored in the database.
		///</returns>
		[Obsolete("The maxCount parameter is unnecessary.")]
		public int[] GetUserIDs(int maxCount)
		{
			using (GlobalLock.Read())
			{
				// The padded native result is compacted so that only positive IDs are returned.
				return CompactIDs(Connection.GetUserIDs(maxCount));
			}
		}

		/// <summary>
		///<para>Obatins an instance of IDKit and obtains the IDs of the users that are stored in the opened database.</para>
		///</summary>
		/// <returns>
		///		Returns the IDs of the users stored in the database.
		///</returns>
		public int[] GetUserIDs()
		{
			using (GlobalLock.Read())
			{
				return Connection.GetAllUserIDs();
			}
		}

		/// <summary>
		///<para>Obatins an instance of IDKit and obtains the IDs of the users that are stored in the opened database
		///and match query condition.</para>
		///<para>Warning: Feature for MSSQL only.</para>
		///</summary>
		///<returns>
		///		Returns list of user IDs matching the query.
		///</returns>
		public int[] GetUserIDs(string query)
		{
			using (GlobalLock.Read())
			{
				return Connection.GetUserIDsByQuery(query);
			}
		}

		/// <summary>
		/// Remove unused items from a list
		/// </summary>
		/// <param name="padded">List of items which can have some unused / dummy items</param>
		/// <returns>List of items without dummy items</returns>
		private int[] CompactIDs(int[] padded)
		{
			// Only positive IDs survive, and they keep their order; zero and negative entries
			// count as padding. The first pass sizes the result exactly. Example: {5, 0, 7, -1}
			// gives {5, 7}, and an all-padding input gives an empty array.
			int count = 0;
			foreach (int x in padded)
			{
				if (x > 0)
				{
					count++;
				}
			}

			int[] ids = new int[count];
			int i = 0;
			foreach (int x in padded)
			{
				if (x > 0)
				{
					ids[i++] = x;
				}
			}

			return ids;
		}

		/// <summary>
		///<para>Transforms a given fingerprint BMP image to RAW fingerprint image.</para>
		///</summary>
		/// <param name="bmp">
		///		<para>Stores the given BMP bitmap.</para>
		///</param>
		/// <returns>
		///		Sets the <c>width</c> parameter to the RAW's image width
		///		and the <c>height</c> parameter to the RAW's image height.
		///		Returns the RAW image.
		///</returns>
		public byte[] ConvertBmp2Raw(Bitmap bmp, out int width, out int height)
		{
			using (GlobalLock.Read())
			{
				if (bmp == null)
				{
					throw new IEngineException(IEngineExceptionCode.NullParam);
				}

				using (MemoryStream bmpStream = new MemoryStream())
				{
					bmp.Save(bmpStream, System.Drawing.Imaging.ImageFormat.Bmp);

					// The BMP bytes come from the stream's whole underlying buffer, and the native
					// call reports the raw width and height back through the out parameters.
					return Connection.ConvertBmp2RawImage(bmpStream.GetBuffer(), out width, out height);
				}
			}
		}

		/// <summary>
		///<para>Transforms the given RAW fingerprint to a bitmap.</para>
		///</summary>
		/// <param name="raw">
		///		<para>Stores the given RAW fingerprint.</para>
		///</param>
		/// <param name="width">
		///		<para>Stores the width of RAW fingerprint.</para>
		///</param>
		///<param name="height">
		///		<para>Stores the height of RAW fingerprint.</para>
		///</param>
		/// <returns>
		///		Returns the converted bitmap.
		///</returns>
		public Bitmap ConvertRaw2Bmp(byte[] raw, int width, int height)
		{
			using (GlobalLock.Read())
			{
				byte[] bmp = Connection.ConvertRawImage2Bmp(raw, width, height);
				// The MemoryStream is not disposed, because a Bitmap created from a stream needs
				// that stream open for the bitmap's whole lifetime.
				return new Bitmap(new MemoryStream(bmp));
			}
		}

		/// <summary>
		///<para>Tranforms a given fingerprint image.</para>
		///</summary>
		/// <param name="image">
		///		<para>Stores the given fingerprint image.</para>
		///</param>
		/// <param name="format">
		///		<para>Represents the type of the format to be stored.</para>
		///</param>
		/// <returns>
		///		Returns the transformed image.
		///</returns>
		public byte[] ConvertImage(byte[] image, ImageFormat format)
		{
			using (GlobalLock.Read())
			{
				return Connection.ConvertImage(image, format);
			}
		}

		/// <summary>
		///<para>Classifies the given image to an fingerprint class. The <c>IEngine</c> supports
		/// classification to arch, simple left loop, simple right <c>loop</c>, double loop,
		/// tented arch, whorl and ten fingerprint class. Ten fingerprint classification is
		/// used when fingerprint type is Unknown/undefined.</para>
		/// <para>Warning: Feature supported only in FP SDK</para>
		///</summary>
		/// <param name="image">
		///		<para>The given fingerprint image to be classified.</para>
		///</param>
		/// <returns>
		///		Returns the found fingerprint class.
		///</returns>
		public FingerprintClass GetFingerprintClass(byte[] image)
		{
			using (GlobalLock.Read())
			{
				// The native int is cast unchecked, so a value outside 0 to 4 yields an undefined
				// FingerprintClass.
				return (FingerprintClass)Connection.GetFingerprintClass(image);
			}
		}

		/// <summary>
		///<para>Classifies the given image to an fingerprint presence. Presence can be with a delta, without a delta or unknown</para>
		///<para>Warning: Feature supported only in FP SDK</para>
		///</summary>
		/// <param name="image">
		///		<para>The given fingerprint image to be classified.</para>
		///</param>
		/// <returns>
		///		Returns the found fingerprint presence.
		///</returns>
		public int GetFingerprintPresence(byte[] image)
		{
			using (GlobalLock.Read())
			{
				return Connection.GetFingerprintPresence(image);
			}
		}

		/// <summary>
		///<para>Throws an exception when array size is not correct</para>
		///</summary>
		/// <param name="array">
		///		<para>Array in argument</para>
		///</param>
		/// <returns>
		///		Returns nothing (void).
		///</returns>
		private void CheckArrayResultSize(int[] array, string name)
		{
			// A null array passes this check, and a longer array is accepted. An array shorter
			// than CandidatesCount is rejected. Example: with CandidatesCount 5, a length-3 score
			// array throws BadValue.
			if (array != null && array.Length < CandidatesCount)
			{
				throw new IEngineException("Parameter " + name + " has incorrect size", IEngineExceptionCode.BadValue);
			}
		}

		/// <summary>
		///<para>Checks if CandidatesCount is 1</para>
		///</summary>
		///<returns>
		///		Returns nothing (void).
		///</returns>
		private void CheckCandidatesCount()
		{
			// The out-int overloads give the native call one-slot buffers, so any CandidatesCount
			// above 1 is refused. Values of 1 or less pass.
			if (CandidatesCount > 1)
			{
				throw new IEngineException("Parameters id and score have to be of type array. CandidatesCount is set to greater value than 1",
					IEngineExceptionCode.BadValue);
			}
		}

		/// <summary>
		///<para>Checks if object is null</para>
		///</summary>
		///<returns>
		///		Returns nothing (void).
		///</returns>
		private void CheckNull(params object[] objects)
		{
			foreach (object o in objects)
			{
				if (o == null)
				{
					throw new IEngineException(IEngineExceptionCode.NullParam);
				}
			}
		}

		/// <summary>
		///<para>Checks if user is written</para>
		///</summary>
		///<returns>
		///		Returns nothing (void).
		///</returns>
		private void CheckUser(User user)
		{
			if (user == null)
			{
				throw new IEngineException(IEngineExceptionCode.NullParam);
			}
		}

		/// <summary>
		///<para>Checks if fingerprinit presents</para>
		///</summary>
		///<returns>
		///		Returns nothing (void).
		///</returns>
		private void CheckFingerprint(Fingerprint fingerprint)
		{
			if (fingerprint == null)
			{
				throw new IEngineException(IEngineExceptionCode.NullParam);
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Finds similar user stored in the database. The performance of identification
		/// significantly grows on server side when an user is identified only by his name.</para>
		/// <para>The parameter CandidatesCount is ignored and ID and score are not returning 
		/// lists of occurrences (singular value).</para>
		///</summary>
		[Obsolete("Use method Find(User).")]
		public void FindUser(User user, out int id, out int score)
		{
			using (GlobalLock.Read())
			{
				CheckCandidatesCount();
				// CheckNull must run before user.Lock is touched, otherwise a null user would
				// raise NullReferenceException instead of NullParam.
				CheckNull(user);
				using (user.Lock.Read())
				{
					CheckUser(user);

					// One-element arrays let the single-value out parameters use the same
					// array-based native call as the list overloads.
					int[] _id = new int[1];
					int[] _score = new int[1];
					
					Connection.FindUser(user.Data, _id, _score);
					
					id = _id[0];
					score = _score[0];
				}
			}
		}
		
		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Finds similar user stored in the database. The performance of identification
		/// significantly grows on server side when an user is identified only by his name.</para>
		///</summary>
		[Obsolete("Use method Find(User).")]
		public void FindUser(User user, int[] id, int[] score)
		{
			using (GlobalLock.Read())
			{
				CheckArrayResultSize(id, "id");
				CheckArrayResultSize(score, "score");

				CheckNull(user);
				using (user.Lock.Read())
				{
					CheckUser(user);
					
					Connection.FindUser(user.Data, id, score);
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Finds similar user stored in the database. The performance of identification
		/// significantly grows on server side when an user is identified only by his name.</para>
		///</summary>
		public SearchResult Find(User user)
		{
			using (GlobalLock.Read())
			{
				CheckNull(user);

				using (user.Lock.Read())
				{
					CheckUser(user);

					// The buffers are sized from CandidatesCount at the moment of the call, so the
					// size of the result follows the current native setting.
					int[] ids = new int[CandidatesCount];
					int[] score = new int[CandidatesCount];
					Connection.FindUser(user.Data, ids, score);
					
					return new SearchResult(ids, score);
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Finds similar user which is in the selection. The performance of identification
		/// significantly grows on server side when a selection is used.</para>
		/// <para>The parameter CandidatesCount is ignored and ID and score are not returning 
		/// lists of occurrences (singular value).</para>
		///</summary>
		[Obsolete("Use method Find(User, int[]).")]
		public void FindUserInSelection(User user, int[] selection, out int id, out int score)
		{
			using (GlobalLock.Read())
			{
				CheckCandidatesCount();
				CheckNull(user, selection);
				
				using (user.Lock.Read())
				{
					CheckUser(user);
					
					int[] _id = new int[1];
					int[] _score = new int[1];
					
					Connection.FindUserInSelection(user.Data, selection, _id, _score);

					id = _id[0];
					score = _score[0];
				}
			}
		}
		
		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Finds similar user which is in the selection. The performance of identification
		/// significantly grows on server side when a selection is used.</para>
		///</summary>
		[Obsolete("Use method Find(User, int[]).")]
		public void FindUserInSelection(User user, int[] selection, int[] id, int[] score)
		{
			using (GlobalLock.Read())
			{
				CheckArrayResultSize(id, "id");
				CheckArrayResultSize(score, "score");

				CheckNull(user, selection);
				
				using (user.Lock.Read())
				{
					CheckUser(user);
					
					Connection.FindUserInSelection(user.Data, selection, id, score);
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Finds similar user which is in the selection. The performance of identification
		/// significantly grows on server side when a selection is used.</para>
		///</summary>
		public SearchResult Find(User user, int[] selection)
		{
			using (GlobalLock.Read())
			{
				CheckNull(user, selection);

				using (user.Lock.Read())
				{
					CheckUser(user);

					int[] ids = new int[CandidatesCount];
					int[] score = new int[CandidatesCount];
					Connection.FindUserInSelection(user.Data, selection, ids, score);
					
					return new SearchResult(ids, score);
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Finds a best candidate from all fingerprints templates for a specified user.
		/// If specified user is found it retunrns user ID, the best match index and score.
		/// (IEngine.CFG_SIMILARITY_THRESHOLD) from specified user and return false if
		/// the user was not found.</para>
		/// <para>The parameter CandidatesCount is ignored and ID, score, bestIndex are not returning 
		/// lists of occurrences (singular value).</para>
		///</summary>
		[Obsolete("Use method Find(Fingerprint).")]
		public void FindFingerprint(User user, int index, out int id, out int bestIndex, out int score)
		{
			using (GlobalLock.Read())
			{
				CheckCandidatesCount();
				CheckNull(user);
				
				using (user.Lock.Read())
				{
					CheckUser(user);
					
					int[] _id = new int[1];
					int[] _bestIndex = new int[1];
					int[] _score = new int[1];
					
					Connection.FindFingerprint(user.Data, index, _id, _bestIndex, _score);
					
					id = _id[0];
					bestIndex = _bestIndex[0];
					score = _score[0];
				}
			}
		}
		
		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Finds a best candidate from all fingerprints templates for a specified user.
		/// If specified user is found it retunrns user ID, the best match index and score.
		/// (IEngine.CFG_SIMILARITY_THRESHOLD) from specified user and return false if
		/// the user was not found.</para>
		///</summary>
		[Obsolete("Use method Find(Fingerprint).")]
		public void FindFingerprint(User user, int index, int[] id, int[] bestIndex, int[] score)
		{
			using (GlobalLock.Read())
			{
				CheckArrayResultSize(id, "id");
				CheckArrayResultSize(bestIndex, "bestIndex");
				CheckArrayResultSize(score, "score");

				CheckNull(user);
				
				using (user.Lock.Read())
				{
					CheckUser(user);
					
					Connection.FindFingerprint(user.Data, index, id, bestIndex, score);
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Finds a best candidate from all fingerprints templates for a specified user.
		/// If specified user is found it retunrns user ID, the best match index and score.
		/// (IEngine.CFG_SIMILARITY_THRESHOLD) from specified user and return false if
		/// the user was not found.</para>
		///</summary>
		public SearchResult Find(Fingerprint fingerprint)
		{
			using (GlobalLock.Read())
			{
				CheckFingerprint(fingerprint);

				using (fingerprint.Lock.Read())
				{
					int[] ids = new int[CandidatesCount];
					int[] scores = new int[CandidatesCount];
					int[] bestIndexes = new int[CandidatesCount];
					// A standalone Fingerprint always passes index 0. A bound one passes its slot
					// in the owning User's data.
					Connection.FindFingerprint(fingerprint.Data, fingerprint.ItemIndex, ids, bestIndexes, scores);
					
					return new SearchResult(ids, scores, bestIndexes);
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Finds a best candidate from all fingerprints templates for a specified user
		/// in the specified selection. If specified user is found it retunrns user ID, the best
		/// match index and score. (IEngine.CFG_SIMILARITY_THRESHOLD) from specified
		/// user and return false if the user was not found.</para>
		/// <para>The parameter CandidatesCount is ignored and ID, score, bestIndex are not returning 
		/// lists of occurrences (singular value).</para>
		///</summary>
		[Obsolete("Use method Find(Fingerprint, int[]).")]
		public void FindFingerprintInSelection(User user, int index, int[] selection,
											   out int id, out int bestIndex, out int score)
		{
			using (GlobalLock.Read())
			{
				CheckCandidatesCount();
				CheckNull(user, selection);
				
				using (user.Lock.Read())
				{
					CheckUser(user);
					
					int[] _id = new int[1];
					int[] _bestIndex = new int[1];
					int[] _score = new int[1];
					
					Connection.FindFingerprintInSelection(user.Data, index, selection, _id, _bestIndex, _score);
					
					id = _id[0];
					bestIndex = _bestIndex[0];
					score = _score[0];
				}
			}
		}
		
		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Finds a best candidate from all fingerprints templates for a specified user
		/// in the specified selection. If specified user is found it retunrns user ID, the best
		/// match index and score. (IEngine.CFG_SIMILARITY_THRESHOLD) from specified
		/// user and return false if the user was not found.</para>
		///</summary>
		[Obsolete("Use method Find(Fingerprint, int[]).")]
		public void FindFingerprintInSelection(User user, int index, int[] selection,
											   int[] id, int[] bestIndex, int[] score)
		{
			using (GlobalLock.Read())
			{
				CheckArrayResultSize(id, "id");
				CheckArrayResultSize(bestIndex, "bestIndex");
				CheckArrayResultSize(score, "score");

				CheckNull(user, selection);
				
				using (user.Lock.Read())
				{
					CheckUser(user);
					
					Connection.FindFingerprintInSelection(user.Data, index, selection, id, bestIndex, score);
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Finds a best candidate from all fingerprints templates for a specified user
		/// in the specified selection. If specified user is found it retunrns user ID, the best
		/// match index and score. (IEngine.CFG_SIMILARITY_THRESHOLD) from specified
		/// user and return false if the user was not found.</para>
		///</summary>
		public SearchResult Find(Fingerprint fingerprint, int[] selection)
		{
			using (GlobalLock.Read())
			{
				CheckFingerprint(fingerprint);

				using (fingerprint.Lock.Read())
				{
					CheckNull(selection);

					int[] ids = new int[CandidatesCount];
					int[] scores = new int[CandidatesCount];
					int[] bestIndexes = new int[CandidatesCount];
					Connection.FindFingerprintInSelection(fingerprint.Data, fingerprint.ItemIndex, selection, ids, bestIndexes, scores);
        
					return new SearchResult(ids, scores, bestIndexes);
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition - search of a fingerprint in an array of templates (in memory).
		/// The array is compared against probe fingerprint.
		/// </summary>
		public SearchResult Find(User user, byte[][] templates)
		{
			using (GlobalLock.Read())
			{
				CheckNull(user, templates);

				using (user.Lock.Read())
				{
					CheckUser(user);

					int[] ids = new int[CandidatesCount];
					int[] scores = new int[CandidatesCount];
					Connection.FindUserInMemory(user.Data, templates, ids, scores);
        
					// Only this overload and the fingerprint in-memory search pass -1 as the last
					// SearchResult argument; the query search passes 0.
					return new SearchResult(ids, scores, -1);
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition - search of a fingerprint in an array of templates (in memory).
		/// The array is compared against probe fingerprint.
		/// </summary>
		public SearchResult Find(Fingerprint fingerprint, byte[][] templates)
		{
			using (GlobalLock.Read())
			{
				CheckFingerprint(fingerprint);

				using (fingerprint.Lock.Read())
				{
					CheckNull(templates);

					int[] ids = new int[CandidatesCount];
					int[] scores = new int[CandidatesCount];
					int[] bestIndexes = new int[CandidatesCount];
					Connection.FindFingerprintInMemory(fingerprint.Data, fingerprint.ItemIndex, templates, ids, bestIndexes, scores);

					return new SearchResult(ids, scores, bestIndexes, -1);
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition 
		/// (Microsoft SQL and Microsoft Access only): 
		/// Searches fingerprints by specified query (i.e. matching part by plus bucket).
		/// In this query a Microsoft SQL / Access expression can be used.
		/// </summary>
		public SearchResult Find(User user, string query)
		{
			using (GlobalLock.Read())
			{
				CheckNull(user, query);

				using (user.Lock.Read())
				{
					CheckUser(user);

					int[] ids = new int[CandidatesCount];
					int[] scores = new int[CandidatesCount];

					Connection.FindUserByQuery(user.Data, query, ids, scores);
					return new SearchResult(ids, scores);
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition 
		/// (Microsoft SQL and Microsoft Access only): 
		/// Searches fingerprints by specified query (i.e. matching part by plus bucket).
		/// In this query a Microsoft SQL / Access expression can be used.
		/// </summary>
		public SearchResult Find(Fingerprint fingerprint, string query)
		{
			using (GlobalLock.Read())
			{
			  // The query is checked first, so a null query is reported even when the fingerprint
			  // is also null; both paths throw NullParam.
			  if (query == null)
			  {
				  throw new IEngineException(IEngineExceptionCode.NullParam);
			  }

			  CheckFingerprint(fingerprint);

				using (fingerprint.Lock.Read())
				{
					int[] ids = new int[CandidatesCount];
					int[] scores = new int[CandidatesCount];
					int[] bestIndexes = new int[CandidatesCount];

					Connection.FindFingerprintByQuery(fingerprint.Data, fingerprint.ItemIndex, query, ids, bestIndexes, scores);

					return new SearchResult(ids, scores, bestIndexes, 0);
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Matches <c>User</c> instance to user previously enrolled in database.</para>
		/// <para>Match score is stored in out parameter <paramref name="score"/>.</para> 
		///</summary>
		/// <param name="user">
		///		<para>The user instance created by constructor <c>User()</c> and
		///		initialized with data from another users.</para>
		///</param>
		/// <param name="id">
		///		<para>The predefined ID to match the <code>user</code> with.</para>
		///</param>
		/// <param name="score">
		///		<para>Best fingerprint match of the <paramref name="user"/>.</para>
		///</param>
		[Obsolete("Use method Match(User, int).")]
		public void MatchUser(User user, int id, out int score)
		{
			using (GlobalLock.Read())
			{
				CheckNull(user);
				
				using (user.Lock.Read())
				{
					CheckUser(user);

					// The matching-fingers count is computed but discarded by this obsolete
					// overload.
					int matchingFingersCount = 0;

					score = Connection.MatchUser(user.Data, id, out matchingFingersCount);
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Match <c>User</c> instance to user previously enrolled in database.</para>
		///</summary>
		public MatchResult Match(User user, int id)
		{
			using (GlobalLock.Read())
			{
				CheckNull(user);

				using (user.Lock.Read())
				{
					CheckUser(user);

					int matchingFingersCount = 0, score = 0;
					score = Connection.MatchUser(user.Data, id, out matchingFingersCount);

					// A result is reported when the score is positive or when Threshold is 0, so a
					// threshold of 0 lets even a zero score through. Any other case yields a
					// default MatchResult. Threshold is read from the native parameter on each
					// call.
					if (score > 0 || Threshold == 0)
					{
						return new MatchResult(id, score, -1, matchingFingersCount);
					}

					return new MatchResult();
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition
		/// <para>Matches the first <c>User</c> instance to the second previously loaded
		/// in the memory.</para>
		/// <para>Match score is stored in out parameter <paramref name="score"/></para> 
		///</summary>
		/// <param name="user1">
		///		<para>The user instance created by constructor <c>User()</c>, initialized
		///		with data from another database.</para>
		///</param>
		/// <param name="user2">
		///		<para>The user instance created by constructor <c>User()</c>, initialized
		///		with data from another database.</para>
		///</param>
		/// <param name="score">
		///		<para>Best fingerprint match between <paramref name="user1"/> and <paramref name="user2"/>.</para>
		///</param>
		[Obsolete("Use method Match(User, User).")]
		public void MatchUsers(User user1, User user2, out int score)
		{
			using (GlobalLock.Read())
			{
				CheckNull(user1, user2);

				// Both user locks are taken through one SharedLock.Read call instead of two nested
				// Read() calls.
				using (SharedLock.Read(user1.Lock, user2.Lock))
				{
					CheckUser(user1);
					CheckUser(user2);

					int matchingFingersCount = 0;
					
					score = Connection.MatchUsers(user1.Data, user2.Data, out matchingFingersCount);
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Matches the first <c>User</c> instance to the second previously loaded
		/// in the memory.</para>
		///</summary>
		public MatchResult Match(User user1, User user2)
		{
			using (GlobalLock.Read())
			{
				CheckNull(user1, user2);

				using (SharedLock.Read(user1.Lock, user2.Lock))
				{
					CheckUser(user1);
					CheckUser(user2);

					int matchingFingersCount = 0;
					int score = Connection.MatchUsers(user1.Data, user2.Data, out matchingFingersCount);

					if (score > 0 || Threshold == 0)
					{
						return new MatchResult(0, score, -1, matchingFingersCount);
					}

					return new MatchResult();
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Matches the first <c>User</c> instance to the second previously loaded
		/// in the memory while checking only the specified modalities.</para>
		///</summary>
		public MatchResult Match(User user1, User user2, MatchingModalities[] modalities)
		{
			using (GlobalLock.Read())
			{
				CheckNull(user1, user2);

				using (SharedLock.Read(user1.Lock, user2.Lock))
				{
					CheckUser(user1);
					CheckUser(user2);

					int score = Connection.MatchUsersModalities(user1.Data, user2.Data, modalities);

					if (score > 0 || Threshold == 0)
					{
						return new MatchResult(0, score, -1);
					}

					return new MatchResult();
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Match <c>User</c> instance to user previously enrolled in database.</para>
		///</summary>
		/// <param name="user">
		///		<para>The user instance created by constructor <c>User()</c> and
		///		initialized with data from another database.</para>
		///</param>
		/// <param name="index">
		///		<para>.</para>
		///</param>
		/// <param name="id">
		///		<para>The predefined ID to match the <paramref name="user"/> with.</para>
		///</param>
		/// <param name="bestIndex">
		///		<para>.</para>
		///</param>
		/// <param name="score">
		///		<para>Best fingerprint match of the <paramref name="user"/>.</para>
		///</param>
		/// <returns>
		///			Returns nothing (void)
		///</returns> 
		[Obsolete("Use method Match(Fingerprint, int).")]
		public void MatchFingerprint(User user, int index, int id, out int bestIndex, out int score)
		{
			using (GlobalLock.Read())
			{
				CheckNull(user);

				using (user.Lock.Read())
				{
					CheckUser(user);

					score = Connection.MatchFingerprint(user.Data, index, id, out bestIndex);
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Match <c>User</c> instance to user previously enrolled in database.</para>
		///</summary>
		public MatchResult Match(Fingerprint fingerprint, int id)
		{
			using (GlobalLock.Read())
			{
				CheckFingerprint(fingerprint);

				using (fingerprint.Lock.Read())
				{
					int bestIndex;
					int score = Connection.MatchFingerprint(fingerprint.Data, fingerprint.ItemIndex, id, out bestIndex);

					if (score > 0 || Threshold == 0)
					{
						return new MatchResult(id, score, bestIndex);
					}

					return new MatchResult();
				}
			}
		}

		/// <summary>
		/// A part of face recognition.
		/// <para>Match face from <c>User</c> instance to user previously enrolled in database.</para>
		/// </summary>
		/// <param name="probeUser">
		/// The user instance created by constructor <c>User()</c> and
		/// initialized with face data from messages such as VIS
		/// </param>
		/// <param name="faceIndex">
		/// The index of face in the <paramref name="probeUser"/> used for recognition.
		/// </param>
		/// <param name="galleryUserID">
		///	The predefined ID to match the <paramref name="probeUser"/> with.
		/// </param>
		public MatchResult MatchFace(User probeUser, int faceIndex, int galleryUserID)
		{
			using (GlobalLock.Read())
			{
				CheckNull(probeUser);

				using (probeUser.Lock.Read())
				{
					CheckUser(probeUser);

					int bestIndex;
					int score = Connection.MatchFace(probeUser.Data, faceIndex, galleryUserID, out bestIndex);

					if (score > 0 || Threshold == 0)
					{
						return new MatchResult(galleryUserID, score, bestIndex);
					}

					return new MatchResult();
				}
			}
		}

		/// <summary>
		/// A part of large fingerprint recognition.
		/// <para>Match LargePrint from <c>User</c> instance to user previously enrolled in database.</para>
		///</summary>
		public MatchResult MatchLargePrint(User probeUser, int printIndex, int galleryUserID)
		{
			using (GlobalLock.Read())
			{
				CheckNull(probeUser);

				using (probeUser.Lock.Read())
				{
					CheckUser(probeUser);

					int bestIndex;
					int score = Connection.MatchLargePrint(probeUser.Data, printIndex, galleryUserID, out bestIndex);

					if (score > 0 || Threshold == 0)
					{
						return new MatchResult(galleryUserID, score, bestIndex);
					}

					return new MatchResult();
				}
			}
		}

		/// <summary>
		/// A part of iris recognition.
		/// <para>Match Iris from <c>User</c> instance to user previously enrolled in database.</para>
		///</summary>
		public MatchResult MatchIris(User probeUser, int irisIndex, int galleryUserID)
		{
			using (GlobalLock.Read())
			{
				CheckNull(probeUser);

				using (probeUser.Lock.Read())
				{
					CheckUser(probeUser);

					int bestIndex;
					int score = Connection.MatchIris(probeUser.Data, irisIndex, galleryUserID, out bestIndex);

					if (score > 0 || Threshold == 0)
					{
						return new MatchResult(galleryUserID, score, bestIndex);
					}

					return new MatchResult();
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Match the specified user's fingerprint to second user's previously
		/// loaded in the memory.</para>
		///</summary>
		/// <param name="user1">
		///		<para>The user instance created by constructor <c>User()</c> and
		///		initialized with data from another database.</para>
		///</param>
		/// <param name="index1">
		///		<para>.</para>
		///</param>
		/// <param name="user2">
		///		<para>The user instance created by constructor <c>User()</c> and
		///		initialized with data from another database.</para>
		///</param>
		/// <param name="index2">
		///		<para>.</para>
		///</param>
		/// <param name="score">
		///		<para>Best fingerprint match of the user's fingerprint.</para>
		///</param>
		/// <returns>
		///			Returns nothing (void)
		///</returns> 
		[Obsolete("Use method Match(Fingerprint, Fingerprint).")]
		public void MatchFingerprints(User user1, int index1, User user2, int index2, out int score)
		{
			using (GlobalLock.Read())
			{
				CheckNull(user1, user2);

				using (SharedLock.Read(user1.Lock, user2.Lock))
				{
					CheckUser(user1);
					CheckUser(user2);

					score = Connection.MatchFingerprints(user1.Data, index1, user2.Data, index2);
				}
			}
		}

		/// <summary>
		/// A part of face recognition.
		/// <para>Match the specified user's face to second user's previously
		/// loaded in the memory.</para>
		/// </summary>
		/// <param name="user1">
		/// The user instance created by constructor <c>User()</c> and
		/// initialized with face data from messages such as VIS
		/// </param>
		/// <param name="faceIndex1">
		/// The index of face in the <paramref name="user1"/> used for recognition.
		/// </param>
		/// <param name="user2">
		/// The user instance created by constructor <c>User()</c> and
		/// initialized with face data from messages such as VIS
		/// </param>
		/// <param name="faceIndex2">
		/// The index of face in the <paramref name="user2"/> used for recognition.
		/// </param>
		public MatchResult MatchFaces(User user1, int faceIndex1, User user2, int faceIndex2)
		{
			using (GlobalLock.Read())
			{
				CheckNull(user1, user2);

				using (SharedLock.Read(user1.Lock, user2.Lock))
				{
					CheckUser(user1);
					CheckUser(user2);

					int score = Connection.MatchFaces(user1.Data, faceIndex1, user2.Data, faceIndex2);

					if (score > 0 || Threshold == 0)
					{
						// Pair matches report id 0, because neither side is a database user.
						return new MatchResult(0, score, -1, -1);
					}

					return new MatchResult();
				}
			}
		}

		/// <summary>
		/// A part of large fingerprint recognition.
		/// <para>Match the specified user's LargePrint to second user's previously
		/// loaded in the memory.</para>
		///</summary>
		/// <param name="user1">
		///		<para>The user instance created by constructor <c>User()</c> and
		///		initialized with data from another database.</para>
		///</param>
		/// <param name="printIndex1">
		///		<para>.</para>
		///</param>
		/// <param name="user2">
		///		<para>The user instance created by constructor <c>User()</c> and
		///		initialized with data from another database.</para>
		///</param>
		/// <param name="printIndex2">
		///		<para>.</para>
		///</param>
		public MatchResult MatchLargePrints(User user1, int printIndex1, User user2, int printIndex2)
		{
			using (GlobalLock.Read())
			{
				CheckNull(user1, user2);

				using (SharedLock.Read(user1.Lock, user2.Lock))
				{
					CheckUser(user1);
					CheckUser(user2);

					int score = Connection.MatchLargePrints(user1.Data, printIndex1, user2.Data, printIndex2);

					if (score > 0 || Threshold == 0)
					{
						return new MatchResult(0, score, -1, -1);
					}

					return new MatchResult();
				}
			}
		}

		/// <summary>
		/// A part of iris recognition.
		/// <para>Match the specified user's Iris to second user's previously
		/// loaded in the memory.</para>
		///</summary>
		/// <param name="user1">
		///		<para>The user instance created by constructor <c>User()</c> and
		///		initialized with data from another database.</para>
		///</param>
		/// <param name="irisIndex1">
		///		<para>.</para>
		///</param>
		/// <param name="user2">
		///		<para>The user instance created by constructor <c>User()</c> and
		///		initialized with data from another database.</para>
		///</param>
		/// <param name="irisIndex2">
		///		<para>.</para>
		///</param>
		public MatchResult MatchIrises(User user1, int irisIndex1, User user2, int irisIndex2)
		{
			using (GlobalLock.Read())
			{
				CheckNull(user1, user2);

				using (SharedLock.Read(user1.Lock, user2.Lock))
				{
					CheckUser(user1);
					CheckUser(user2);

					int score = Connection.MatchIrises(user1.Data, irisIndex1, user2.Data, irisIndex2);

					if (score > 0 || Threshold == 0)
					{
						return new MatchResult(0, score, -1, -1);
					}

					return new MatchResult();
				}
			}
		}

		/// <summary>
		/// A part of fingerprint recognition.
		/// <para>Match the first fingerprint to a second <c>Fingerprint</c> instance previously loaded
		/// in the memory.</para>
		///</summary>
		public MatchResult Match(Fingerprint fingerprint1, Fingerprint fingerprint2)
		{
			using (GlobalLock.Read())
			{
				CheckFingerprint(fingerprint1);
				CheckFingerprint(fingerprint2);

				using (SharedLock.Read(fingerprint1.Lock, fingerprint2.Lock))
				{
					// Each fingerprint supplies its own data and ItemIndex, so bound and
					// standalone prints can be mixed freely.
					int score = Connection.MatchFingerprints(fingerprint1.Data, fingerprint1.ItemIndex, fingerprint2.Data, fingerprint2.ItemIndex);

					if (score > 0 || Threshold == 0)
					{
						return new MatchResult(0, score, -1, -1);
					}

					return new MatchResult();
				}
			}
		}

		/// <summary>
		/// 		Warning: New algorithm for template matching has been included recently.
		///		Test this method before use.
		/// </summary>
		public MatchResult MatchTransformation(Fingerprint fingerprint1, Fingerprint fingerprint2)
		{
			using (GlobalLock.Read())
			{
				CheckFingerprint(fingerprint1);
				CheckFingerprint(fingerprint2);

				using (SharedLock.Read(fingerprint1.Lock, fingerprint2.Lock))
				{
					// These are filled by the native call and returned whether or not the score
					// passes the threshold.
					int transformationX, transformationY;
					byte transformationAngle;
					int score = Connection.MatchFingerprints_transformation(fingerprint1.Data, fingerprint1.ItemIndex, fingerprint2.Data, fingerprint2.ItemIndex,
																out transformationX, out transformationY, out transformationAngle);

					// Unlike the other Match methods, the transformation values are always
					// returned. Below the threshold only the score is replaced by 0.
					if (score > 0 || Threshold == 0)
					{
						return new MatchResult(0, score, -1, -1, transformationX, transformationY, transformationAngle);
					}

					return new MatchResult(0, 0, -1, -1, transformationX, transformationY, transformationAngle);
				}
			}
		}

		/// <summary>
		/// <para>Obtains a license HardwareId.</para>
		/// </summary>
		/// <returns>
		///		<para>Hardware Id</para>
		///</returns>
		public static byte[] GetHardwareId()
		{
			// This takes no GlobalLock and uses no instance; it calls straight into Wrapper.
			return Wrapper.GetHardwareId();
		}

		/// <summary>
		/// <para>Obtains a license related information</para>
		/// <para>Note that license information is read and cached in engine internally
		/// and you should not see any performance penalty calling this repetitively.
		/// </para>
		/// </summary>
		/// <returns>
		///		<para>License information</para>
		///</returns>
		public LicenseInformation GetLicenseInformation()
		{
			using (GlobalLock.Read())
			{
				return Connection.GetLicenseInformation();
			}
		}

		/// <summary>
		/// <para>Obtains license related information from any IDKit P2 version (statically)</para>
		/// <para>In case of having multiple versions of IEngine installed, a different IEngine.dll file
		/// may be picked up, yielding a different format of LicenseInformation, according to the product
		/// version and then this method will return correct LicenseInformation according to which P2 
		/// version's IEngine.dll is loaded. Therefore it is recomended to use this method statically to
		/// get License information without creating IDKit object (not calling IDKit.GetInstance()).
		/// In other cases use normal method GetLicenseInformation() (non-static)
		/// </para>
		/// </summary>
		/// <returns>
		///		<para>License information</para>
		///</returns>
		public static LicenseInformation GetLicenseInformationStatic()
		{
			// This reads through Wrapper rather than Connection, so it never throws Init and needs
			// no IDKit instance.
			using (GlobalLock.Read())
			{
				return Wrapper.GetLicenseInformation();
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// <para>Gets or sets a maximal candidates count - maximal number of results
		/// for one and N to M matching. This value must be positive, values less than
		/// 1 will be ignored.</para>
		/// </summary>
		/// <exception cref="System.ArgumentOutOfRangeException">
		///		If ultimately set value is not positive integer.
		/// </exception>
		public int CandidatesCount
		{
			// Parameter setters take only a read lock. They change native settings, not the
			// instance lifetime, so they may run concurrently with searches.
			get
			{
				using (GlobalLock.Read())
				{
					return Connection.GetParameter(Parameters.CFG_BEST_CANDIDATES_COUNT);
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetParameter(Parameters.CFG_BEST_CANDIDATES_COUNT, value);
				}
			}
		}
		
		/// <summary>
		/// <para>Sets the encryption and decryption key used to store fingerprint templates
		/// in the database. The key must be exactly 32 bytes long (<see cref="CryptKeyLength"/>).</para>
		/// </summary>
		/// <exception cref="System.ArgumentException">
		///		If the key is not 32 bytes long.
		/// </exception>
		/// <exception cref="Fenlaza.IEngine.IEngineException">
		///		If the key is null or license does not support templates encrpytion.
		/// </exception>
		/// <exception cref="System.Security.Cryptography.CryptographicException">
		///		If such an error occured when setting the encryption key into
		///		the native cryptographic engine.
		/// </exception>
		public byte[] CryptKey
		{
			// This property is write-only; the key cannot be read back through it.
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetCryptKey(value);
				}
			}
		}

		/// <summary>
		/// <para>Sets the fingerprint image DPI (dots per inch) used for fingerprint
		/// acquisition.</para>
		/// </summary>
		public int Dpi
		{
			get
			{
				using (GlobalLock.Read())
				{
					return Connection.GetParameter(Parameters.CFG_RESOLUTION_DPI);
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetParameter(Parameters.CFG_RESOLUTION_DPI, value);
				}
			}
		}
		
		/// <summary>
		/// <para>Gets or sets a maximal rotation besides fingerprint matching.</para>
		/// </summary>
		public int MaxRotation
		{
			get
			{
				using (GlobalLock.Read())
				{
					return Connection.GetParameter(Parameters.CFG_MAX_ROTATION);
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetParameter(Parameters.CFG_MAX_ROTATION, value);
				}
			}
		}

		/// <summary>
		/// <para>Sets the scanner type.</para>
		/// </summary>
		public ScannerType ScannerType
		{
			get
			{
				using (GlobalLock.Read())
				{
					// This reads and writes a parameter ID marked obsolete. The native value is
					// cast unchecked, so values other than General or Rolled can come back.
					return (ScannerType)Connection.GetParameter(Parameters.CFG_SCANNER_TYPE);
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetParameter(Parameters.CFG_SCANNER_TYPE, (int)value);
				}
			}
		}

		#region Database

		/// <summary>
		/// <para>Gets or sets the templates extracting and matching algorithm used for
		// identification (FindUser) by name or by user identification number. </para>
		/// <para>Warning: It is not recomended to set IdentificationSpeed to 100, unless
		/// you have really small dabase.</para>
		/// </summary>
		public int IdentificationSpeed
		{
			get
			{
				using (GlobalLock.Read())
				{
					return Connection.GetParameter(Parameters.CFG_IDENTIFICATION_SPEED);
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetParameter(Parameters.CFG_IDENTIFICATION_SPEED, value);
				}
			}
		}

		/// <summary>
		/// <para>Gets or sets the <c>Boolean</c> value to store the fingerprint images.
		/// <c>true</c> means that fingerprint images will be stored; <c>false</c> otherwise.</para>
		/// </summary>
		public bool StoreImages
		{
			get
			{
				using (GlobalLock.Read())
				{
					// Any nonzero native value reads as true, and writes store only 0 or 1. The
					// other bool properties follow the same mapping.
					return (Connection.GetParameter(Parameters.CFG_STORE_IMAGES) == 0) ? false : true;
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetParameter(Parameters.CFG_STORE_IMAGES, (value == false) ? 0 : 1);
				}
			}
		}

		public bool Compression
		{
			get
			{
				using (GlobalLock.Read())
				{
					return (Connection.GetParameter(Parameters.CFG_NETWORK_COMPRESSION) == 0) ? false : true;
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetParameter(Parameters.CFG_NETWORK_COMPRESSION,
									 (value == false) ? 0 : 1);
				}
			}
		}


		public int Threshold
		{
			get
			{
				using (GlobalLock.Read())
				{
					return Connection.GetParameter(Parameters.CFG_SIMILARITY_THRESHOLD);
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetParameter(Parameters.CFG_SIMILARITY_THRESHOLD, value);
				}
			}
		}

		/// <summary>
		/// This is static and goes through Wrapper, not Connection, so it skips CheckInit and can
		/// be used before GetInstance.
		/// </summary>
		public static int LogLevel
		{
			get
			{
				using (GlobalLock.Read())
				{
					return Wrapper.GetParameter(Parameters.CFG_LOG_LEVEL);
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Wrapper.SetParameter(Parameters.CFG_LOG_LEVEL, value);
				}
			}
		}

		public int TemplateSize
		{
			get
			{
				using (GlobalLock.Read())
					return Connection.GetParameter(Parameters.CFG_MAX_TEMPLATE_SIZE);
			}
			set
			{
				using (GlobalLock.Read())
					Connection.SetParameter(Parameters.CFG_MAX_TEMPLATE_SIZE, value);
			}
		}

		public int Jpeg2kCompressionRatio
		{
			get
			{
				using (GlobalLock.Read())
				{
					return Connection.GetParameter(Parameters.CFG_JPEG2K_COMPRESSION_RATIO);
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetParameter(Parameters.CFG_JPEG2K_COMPRESSION_RATIO, value);
				}
			}
		}

		public int WsqBitrate
		{
			get
			{
				using (GlobalLock.Read())
				{
					return Connection.GetParameter(Parameters.CFG_WSQ_BITRATE);
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetParameter(Parameters.CFG_WSQ_BITRATE, value);
				}
			}
		}

		/// <summary>
		/// <para>Gets or sets the DB storing image format.</para>
		/// </summary>
		public ImageFormat DBImageFormat
		{
			get
			{
				using (GlobalLock.Read())
				{
					return (ImageFormat)Connection.GetParameter(Parameters.CFG_DB_IMAGE_FORMAT);
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetParameter(Parameters.CFG_DB_IMAGE_FORMAT, (int)value);
				}
			}
		}
		
		/// <summary>
		/// <para>Sets the <c>Boolean</c> value to store the fingerprint images.
		/// <c>true</c> means that fingerprint images will be stored; <c>false</c> otherwise.</para>
		/// </summary>
		public bool LoadImages
		{
			get
			{
				using (GlobalLock.Read())
				{
					return (Connection.GetParameter(Parameters.CFG_LOAD_IMAGES) == 0)?false:true;
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetParameter(Parameters.CFG_LOAD_IMAGES,
									 (value==false)?0:1);
				}
			}
		}

		/// <summary>
		/// <para>Gets or sets the maximum number of created ODBC loading threads.</para>
		/// </summary>
		public static int MaxODBCLoadingThreads
		{
			// This is static and goes through Wrapper, so it is usable without an instance, like
			// LogLevel.
			get
			{
				using (GlobalLock.Read())
				{
					return Wrapper.GetParameter(Parameters.CFG_MAX_ODBC_LOADING_THREADS);
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Wrapper.SetParameter(Parameters.CFG_MAX_ODBC_LOADING_THREADS, value);
				}
			}
		}
		#endregion
		public int ICSTemplateVersion
		{
			get
			{
				using (GlobalLock.Read())
				{
					return Connection.GetParameter(Parameters.CFG_ICS_TEMPLATE_VERSION);
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetParameter(Parameters.CFG_ICS_TEMPLATE_VERSION, value);
				}
			}
		}
		
		/// <summary>
		/// <para>Gets or sets "Include Critical Points" - the parameter for extraction.</para>
		///</summary>
		public bool ExtractCriticalPoints
		{
			get
			{
				using (GlobalLock.Read())
				{
					return (Connection.GetParameter(Parameters.CFG_EXTRACT_CRITICAL_POINTS) == 0) ? false : true;
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetParameter(Parameters.CFG_EXTRACT_CRITICAL_POINTS, (value == false) ? 0 : 1);
				}
			}
		}

		/// <summary>
		/// <para>Gets or sets "Extractor algorithm" - the parameter for extraction.</para>
		///</summary>
		public ExtractorAlgorithmSpeed ExtractorAlgorithm
		{
			get
			{
				using (GlobalLock.Read())
				{
					return (ExtractorAlgorithmSpeed)Connection.GetParameter(Parameters.CFG_EXTRACTOR_ALGORITHM);
				}
			}
			set
			{
				using (GlobalLock.Read())
				{
					Connection.SetParameter(Parameters.CFG_EXTRACTOR_ALGORITHM, (int)value);
				}
			}
		}
		#endregion
		public static System.Version Version
		{
			get
			{
				using (GlobalLock.Read())
				{
					IDKitVersion version = Wrapper.GetVersionInfo();

					// The uint parts are cast to int; System.Version rejects negative components.
					return new Version((int)version.Major, (int)version.Minor);
				}
			}
		}

		public static String LogFile
		{
			set
			{
				using (GlobalLock.Read())
				{
					Wrapper.SetLogFile(value);
				}
			}
		}

		public static String ProductString
		{
			get
			{
				using (GlobalLock.Read())
				{
					return Wrapper.GetProductString();
				}
			}
		}

		public String GetServiceState()
		{
			using (GlobalLock.Read())
			{
				return Wrapper.GetServiceState();
			}
		}

		

		#region internal

		/// <summary>
		/// Instance is read without locking here. Every caller shown already holds GlobalLock, and
		/// that keeps the read consistent with Dispose.
		/// </summary>
		internal static void CheckInit()
		{
			if (Instance == null)
			{
				throw new IEngineException(IEngineExceptionCode.Init);
			}
		}

		internal static IDKit GlobalInstance()
		{
			CheckInit();
			return Instance;
		}

		/// <summary>
		/// This throws Init once the singleton is gone, even on an IDKit built by the public
		/// constructor that still holds its own ConnectionPtr. It throws Disposed only when
		/// ConnectionPtr is null.
		/// </summary>
		internal Connection Connection
		{
			get
			{
				CheckInit();
				if (ConnectionPtr == null)
				{
					throw new IEngineException(IEngineExceptionCode.Disposed);
				}

				return ConnectionPtr;
			}
		}

		#endregion
		/// <summary>
		/// Each IDKit owns its own Connection. The singleton's is created with true and the public
		/// constructor's with false. Dispose(true) releases it.
		/// </summary>
		Connection ConnectionPtr;
	}
}
