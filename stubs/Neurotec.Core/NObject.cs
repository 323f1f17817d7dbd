// Stand-in for the Neurotec core library (NObject), not the vendor's code.
using System;

namespace Neurotec
{
	public abstract class NObject : IDisposable
	{
		private IntPtr handle;
		private readonly bool ownsHandle;

		protected NObject(IntPtr handle, bool ownsHandle)
		{
			this.handle = handle;
			this.ownsHandle = ownsHandle;
		}

		~NObject()
		{
			Dispose(false);
		}

		public IntPtr Handle
		{
			get
			{
				if (handle == IntPtr.Zero) throw new ObjectDisposedException(GetType().Name);
				return handle;
			}
		}

		protected abstract void FreeHandle(IntPtr handle);

		protected virtual void Dispose(bool disposing)
		{
			if (handle != IntPtr.Zero && ownsHandle) FreeHandle(handle);
			handle = IntPtr.Zero;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
