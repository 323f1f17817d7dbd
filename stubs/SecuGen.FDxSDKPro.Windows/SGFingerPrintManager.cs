// Stand-in for the SecuGen reader and its FDx SDK Pro, not SecuGen's code: one reader of fixed geometry whose
// "finger" is a raw 8-bit image read from the file named by SECUGEN_IMAGE_FILE (no file: no finger, error 57).
using System;
using System.IO;

namespace SecuGen.FDxSDKPro.Windows
{
    /// <summary>
    /// Calls must follow the order EnumerateDevice, Init (which succeeds only for DEV_FDU05), then
    /// OpenDevice (which accepts only port 0 or AUTO_DETECT). Until OpenDevice succeeds, every
    /// device call except GetImageQuality returns error 52. CloseDevice, and Dispose through it,
    /// clears both flags, so Init and OpenDevice must be called again before the reader is used.
    /// </summary>
    public enum SGFPMDeviceName { DEV_UNKNOWN = 0, DEV_FDU05 = 6 }

    public enum SGFPMPortAddr { AUTO_DETECT = 0x255 }

    public class SGFPMDeviceList
    {
        public SGFPMDeviceName DevName;
    }

    public class SGFPMDeviceInfoParam
    {
        public int ImageWidth;
        public int ImageHeight;
        public int ImageDPI;
    }

    public class SGFingerPrintManager : IDisposable
    {
        private const int Width = 260, Height = 300, Dpi = 500;
        private const int ErrNone = 0, ErrInvalidParam = 3, ErrInitFailed = 52, ErrDeviceNotFound = 55, ErrWrongImage = 57;

        private bool initialised, opened;

        public int NumberOfDevice { get; private set; }

        public int EnumerateDevice()
        {
            NumberOfDevice = 1;
            return ErrNone;
        }

        public int GetEnumDeviceInfo(int index, SGFPMDeviceList device)
        {
            if (index < 0 || index >= NumberOfDevice) return ErrInvalidParam;
            device.DevName = SGFPMDeviceName.DEV_FDU05;
            return ErrNone;
        }

        public int Init(SGFPMDeviceName name)
        {
            initialised = name == SGFPMDeviceName.DEV_FDU05;
            return initialised ? ErrNone : ErrDeviceNotFound;
        }

        public int OpenDevice(int port)
        {
            if (!initialised) return ErrInitFailed;
            opened = port == (int)SGFPMPortAddr.AUTO_DETECT || port == 0;
            return opened ? ErrNone : ErrDeviceNotFound;
        }

        public int GetDeviceInfo(SGFPMDeviceInfoParam info)
        {
            if (!opened) return ErrInitFailed;
            info.ImageWidth = Width;
            info.ImageHeight = Height;
            info.ImageDPI = Dpi;
            return ErrNone;
        }

        public int SetBrightness(int brightness)
        {
            if (!opened) return ErrInitFailed;
            return brightness < 0 || brightness > 100 ? ErrInvalidParam : ErrNone;
        }

        public int SetLedOn(bool on)
        {
            return opened ? ErrNone : ErrInitFailed;
        }

        public int GetImage(byte[] buffer)
        {
            if (!opened) return ErrInitFailed;
            if (buffer == null || buffer.Length < Width * Height) return ErrInvalidParam;
            string path = Environment.GetEnvironmentVariable("SECUGEN_IMAGE_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return ErrWrongImage;
            byte[] image = File.ReadAllBytes(path);
            if (image.Length != Width * Height) return ErrInvalidParam;
            Array.Copy(image, buffer, image.Length);
            return ErrNone;
        }

        // Quality 0-100 from the contrast of the image: the standard deviation of its grey levels against the
        // largest one possible for 8 bits (127.5).
        public int GetImageQuality(int width, int height, byte[] image, ref int quality)
        {
            int n = width * height;
            if (n <= 0 || image == null || image.Length < n) return ErrInvalidParam;
            double sum = 0, sumSq = 0;
            for (int i = 0; i < n; i++)
            {
                sum += image[i];
                sumSq += image[i] * image[i];
            }
            double mean = sum / n;
            quality = (int)Math.Min(100, Math.Sqrt(Math.Max(0, sumSq / n - mean * mean)) * 100 / 127.5);
            return ErrNone;
        }

        public int CloseDevice()
        {
            opened = initialised = false;
            return ErrNone;
        }

        public void Dispose()
        {
            CloseDevice();
        }
    }
}
