// Stand-in for the Neurotec core library (NInfoObject), not the vendor's code.
using System;
using System.Runtime.InteropServices;

namespace Neurotec
{
	public abstract class NInfoObject : IDisposable
	{
		private IntPtr pData;
		private readonly bool ownsData;

		protected NInfoObject(IntPtr pData, bool ownsData)
		{
			this.pData = pData;
			this.ownsData = ownsData;
		}

		~NInfoObject()
		{
			Dispose(false);
		}

		protected IntPtr PData
		{
			get
			{
				Check();
				return pData;
			}
		}

		protected abstract void FreeData(IntPtr pData);

		protected abstract void ResetData();

		protected void Check()
		{
			if (pData == IntPtr.Zero) throw new ObjectDisposedException(GetType().Name);
		}

		protected void UpdateData(object data)
		{
			Marshal.PtrToStructure(PData, data);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (pData == IntPtr.Zero) return;
			if (ownsData) FreeData(pData);
			pData = IntPtr.Zero;
			ResetData();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
