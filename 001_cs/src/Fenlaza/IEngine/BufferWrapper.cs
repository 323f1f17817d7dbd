/*
 * Owns one block of unmanaged memory from Marshal.AllocHGlobal, exposes its pointer for native
 * calls and copies bytes in and out through Data. Dispose and the finalizer both free the block
 * through DoDispose, and after that Buffer and Data throw. Built from a null array, no block is
 * allocated and the size stays 0, so Data returns null.
 */
using System;

namespace Fenlaza.IEngine
{
	internal class BufferWrapper: IDisposable
	{
		private bool Disposed;
		private int NativeSize;
		private IntPtr NativeBuffer = IntPtr.Zero;

		public BufferWrapper(int size)
		{
			NativeSize = size;
			NativeBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
		}

		public BufferWrapper(Byte[] data)
		{
			if (data != null)
			{
				NativeSize = data.Length;
				NativeBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(data.Length);
				try
				{
					// The bytes are copied through the Data setter. If that copy throws, the new
					// block is freed before rethrowing, so it is not leaked.
					Data = data;
				}
				catch
				{
					System.Runtime.InteropServices.Marshal.FreeHGlobal(NativeBuffer);
					NativeBuffer = IntPtr.Zero;
					throw;
				}
			}
		}

		~BufferWrapper()
		{
			DoDispose();
		}

		public void Dispose()
		{
			DoDispose();
			GC.SuppressFinalize(this);
		}

		public IntPtr Buffer
		{
			get
			{
				if (Disposed) 
					throw new IEngineException(IEngineExceptionCode.Internal);
				return NativeBuffer;
			}
		}

		public int Size
		{
			get
			{
				return NativeSize;
			}
		}

		public Byte[] Data
		{
			get
			{
				if (Disposed) 
					throw new IEngineException(IEngineExceptionCode.Internal);
				if (NativeBuffer == IntPtr.Zero)
					return null;
				Byte[] data = new Byte[NativeSize];
				System.Runtime.InteropServices.Marshal.Copy(NativeBuffer, data, 0, NativeSize);
				return data;
			}
			set
			{
				if (Disposed) 
					throw new IEngineException(IEngineExceptionCode.Internal);
				if (value != null)
				{
					// A shorter array writes only its own length from the start. For example, 4
					// bytes into a 16-byte block change bytes 0–3 and leave the rest as they were.
					if (value.Length > NativeSize)
						throw new IEngineException(IEngineExceptionCode.Internal);
					System.Runtime.InteropServices.Marshal.Copy(value, 0, NativeBuffer, value.Length);
				}
			}
		}

		private void DoDispose()
		{
			// The Disposed flag makes a second call do nothing, so the block is never freed twice.
			if (!Disposed)
			{
				if (NativeBuffer != IntPtr.Zero)
				{
					System.Runtime.InteropServices.Marshal.FreeHGlobal(NativeBuffer);
					NativeBuffer = IntPtr.Zero;
					NativeSize = 0;
				}
				Disposed = true;
			}
		}
	}
}
