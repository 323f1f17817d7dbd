/*
 * Owns a native user handle that IEngine_InitUser creates and IEngine_FreeUser releases, and
 * Dispose or the finalizer performs the release. Clone and Copy both pass two handles to
 * IEngine_CopyUser and turn a nonzero result into IEngineException.
 */
using System;

namespace Fenlaza.IEngine
{
	internal class UserWrapper: IDisposable
	{
		IntPtr NativeUser;

		public UserWrapper()
		{
			NativeUser = Dll.IEngine_InitUser();
			if (NativeUser == IntPtr.Zero) 
				throw new IEngineException("Cannot initialize new user", IEngineExceptionCode.Init);
		}
		 
		~UserWrapper()
		{
			DoDispose();
		}

		public UserWrapper Clone(bool withImages)
		{
			UserWrapper clone = new UserWrapper();
			// The clone already holds its own fresh handle from its constructor, and this call
			// fills that handle from this user.
			int err = Dll.IEngine_CopyUser(NativeUser, clone.NativeUser, withImages);
			if (err != 0) throw new IEngineException(err);
			return clone;
		}

		public void Copy(UserWrapper destination, bool withImages)
		{
			int err = Dll.IEngine_CopyUser(NativeUser, destination.NativeUser, withImages);
			if (err != 0) throw new IEngineException(err);
		}

		public void Dispose()
		{
			DoDispose();
			GC.SuppressFinalize(this);
		}

		public IntPtr IEngineUser
		{
			get
			{
				// The handle is zeroed on disposal, so access after that throws.
				if (NativeUser == IntPtr.Zero) 
					throw new IEngineException(IEngineExceptionCode.Internal);
				return NativeUser;
			}
		}
		
		private void DoDispose()
		{
			UpdatePressure(0); // zero adjustment
			// The zero check makes a repeat disposal do nothing. The handle is cleared only after
			// a successful free, so a nonzero result throws and leaves it set.
			if (NativeUser != IntPtr.Zero)
			{
				int err = Dll.IEngine_FreeUser(NativeUser);
				if (err != 0) 
					throw new IEngineException(err);	
				NativeUser = IntPtr.Zero;
			}
		}	

		internal void AdjustPressure(int difference)
		{
			// nothing
		}

		internal void UpdatePressure(int pressure)
		{
			// nothing
		}
	}
}
