using System;
using System.IO;

namespace Fenlaza.IEngine
{
	/// <summary> A fingerprint template: standalone (its own native user holding it at index 0)
	/// or bound to a User, where it is the print at ItemIndex of the User's native data.
	/// </summary>
	public sealed class Fingerprint
	{
		/// <summary>
		/// This is always taken after IDKit.GlobalLock, never before.
		/// </summary>
		internal SharedLock Lock = new SharedLock();
		private UserWrapper RawData;
		private User Owner;
		private int Index;

		/// <summary> Extracts a fingerprint from a raw 8-bit grayscale image.
		/// </summary>
		public Fingerprint(byte[] image, int width, int height, FingerPosition position)
		{
			// Holding the global read lock keeps the IDKit instance from being disposed during
			// extraction.
			using (IDKit.GlobalLock.Read())
			{
				if (image == null)
					throw new IEngineException(IEngineExceptionCode.NullParam);
				Connection conn = IDKit.GlobalInstance().Connection;
				RawData = new UserWrapper();
				try
				{
					conn.AddFingerprintRAW(RawData, position, image, width, height);
				}
				catch
				{
					RawData.Dispose();
					RawData = null;
					throw;
				}
			}
		}

		internal Fingerprint(User owner, int index)
		{
			Owner = owner;
			Index = index;
		}

		/// <summary>
		/// A bound print always reads its owner's data. A standalone print with no data left, after
		/// a failed extraction or DisposeInsideUser, throws Disposed.
		/// </summary>
		internal UserWrapper Data
		{
			get
			{
				if (Owner != null)
					return Owner.Data;
				if (RawData == null)
					throw new IEngineException(IEngineExceptionCode.Disposed);
				return RawData;
			}
		}

		/// <summary>
		/// A standalone print is the only item in its own wrapper, so its index is 0.
		/// </summary>
		internal int ItemIndex
		{
			get { return Owner != null ? Index : 0; }
		}

		/// <summary> Gets the minutiae points of the fingerprint.
		/// </summary>
		public Minutiae[] GetMinutiae()
		{
			using (IDKit.GlobalLock.Read())
			using (Lock.Read())
				return Wrapper.GetMinutiaePoints(Data, ItemIndex);
		}

		/// <summary> Gets the quality of the fingerprint.
		/// </summary>
		public int Quality
		{
			get
			{
				using (IDKit.GlobalLock.Read())
				using (Lock.Read())
					return Wrapper.GetFingerprintQuality(Data, ItemIndex);
			}
		}

		// Binds the print to user at index and hands over its own data (the caller disposes it).
		internal UserWrapper AttachToUser(User user, int index)
		{
			// A print can be bound only once. Data is read before RawData is cleared, so a
			// disposed standalone print throws Disposed instead of handing over null.
			if (Owner != null)
				throw new IEngineException(IEngineExceptionCode.BoundFingerprint);
			UserWrapper data = Data;
			RawData = null;
			Owner = user;
			Index = index;
			return data;
		}

		/// <summary>
		/// Only the slot changes; the owner and its data stay the same.
		/// </summary>
		internal void MoveInUser(int index)
		{
			Index = index;
		}

		/// <summary>
		/// The data is not disposed here, because it belongs to the User. Both references are
		/// dropped, so later use throws Disposed.
		/// </summary>
		internal void DisposeInsideUser()
		{
			Owner = null;
			RawData = null;
		}

		/// <summary>
		/// The image is always re-encoded as BMP, whatever its source format.
		/// </summary>
		internal static byte[] SerializeImage(System.Drawing.Image image)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				image.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
				return stream.ToArray();
			}
		}
	}
}
