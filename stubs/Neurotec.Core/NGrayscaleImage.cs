// Stand-in for the Neurotec core library (NGrayscaleImage), not the vendor's code.
using System;

namespace Neurotec.Images
{
	public sealed class NGrayscaleImage
	{
		public NGrayscaleImage(IntPtr handle)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; }
	}
}
