/*
 * Drives a fingerprint scanner through the SecuGen manager object. OpenDevice enumerates the
 * attached devices, initialises the first one and records its image size and resolution. GetFPrint
 * then polls for images until one reaches the ImageQuality threshold or CaptureTimeout runs out,
 * and CloseDevice closes and disposes the manager. Problems are written to the shared Errors list,
 * which OpenDevice and GetFPrint clear first, so it only holds the outcome of the latest of those
 * calls. OpenDevice must succeed before GetFPrint, because the manager field stays null until then
 * and the image dimensions are only read while opening.
 */
using SecuGen.FDxSDKPro.Windows;
using LiveRegister;

namespace UserManager.Model
{
    public class BiometricDevice
    {
        /// <summary>
        /// Held between OpenDevice and CloseDevice; null means no device is open, which both
        /// OpenDevice and GetFPrint test before doing anything.
        /// </summary>
        SGFingerPrintManager m_FPM = null;
        private EnrolmentManager Manager { get; init; }

        /// <summary>
        /// Width, height and DPI are read from the device in OpenDevice; GetFPrint sizes its
        /// capture buffer from width and height.
        /// </summary>
        public int ImageWidth { get; private set; }
        public int ImageHeight { get; private set; }
        public int ImageDPI { get; private set; }
        /// <summary>
        /// Minimum quality score GetFPrint accepts; an image scoring below it counts as a failed
        /// attempt and is retried.
        /// </summary>
        public int ImageQuality { get; set; }
        /// <summary>
        /// Applied to the device on open and again before each capture, so a changed value takes
        /// effect on the next GetFPrint.
        /// </summary>
        public int Brightness { get; set; }
        public int Contrast { get; set; }
        /// <summary>
        /// Milliseconds, compared with the difference between two Environment.TickCount readings in
        /// GetFPrint.
        /// </summary>
        public int CaptureTimeout { get; set; }
        public int EnrolSecLevel { get; set; }
        public int VerifySecLevel { get; set; }
        public int EnrolWarningLevel { get; set; }
        public EnrolmentResult ImgQualityResult { get; set; }
        public List<string> Errors { get; private init; } = new List<string>();

        public BiometricDevice(EnrolmentManager manager)
        {
            Manager = manager;
        }

        /// <summary>
        /// Returns the raw image bytes of one acceptable capture, or null on failure with the
        /// reasons left in Errors.
        /// </summary>
        public byte[] GetFPrint()
        {
            Errors.Clear();
            ImgQualityResult = null;
            byte[] iFPBuff = null;
            // Starts at 57, the code CheckSGErrorCode names "Wrong Image", so the loop runs at
            // least once; inside the loop 57 means "try again".
            int iError = 57;
            if(m_FPM != null)
            {
                m_FPM.SetBrightness(Brightness);
                // One byte per pixel, e.g. a 260 by 300 sensor gives a 78000-byte buffer.
                iFPBuff = new byte[ImageWidth * ImageHeight];

                var tickStart = System.Environment.TickCount;
                int iImgQuality = 0;
                int iBestQuality = 0;
                // Retries while the last attempt gave 57 and the time limit has not passed; any
                // other non-zero SDK code ends the loop at once. With CaptureTimeout at zero or
                // below the body never runs, and the capture is reported as a timeout below.
                while(iError == 57 && ((System.Environment.TickCount - tickStart) < CaptureTimeout))
                {
                    iError = m_FPM.GetImage(iFPBuff);
                    if(iError == 0)
                    {
                        iError = m_FPM.GetImageQuality(ImageWidth, ImageHeight, iFPBuff, ref iImgQuality);
                        if(iError == 0)
                        {
                            // The best score is kept across attempts only so it can be reported if
                            // every attempt falls short.
                            if (iImgQuality > iBestQuality)
                            {
                                iBestQuality = iImgQuality;
                            }
                            if(iImgQuality < ImageQuality)
                            {
                                // A readable but weak image is turned into 57 so the loop tries
                                // again. E.g. with ImageQuality 50, a reading of 40 retries while
                                // 60 ends the loop with iError 0.
                                iError = 57;
                            }
                        }

                    }

                    if(iError == 57)
                    {
                        // Blinks the LED for 250 ms and then waits 125 ms, so each retry costs at
                        // least about 375 ms on top of the capture itself.
                        m_FPM.SetLedOn(true);
                        Thread.Sleep(250);
                        m_FPM.SetLedOn(false);
                        Thread.Sleep(125);
                    }

                }

                if (iError == 0)
                {
                    if (iBestQuality < EnrolWarningLevel)
                    {
                    }
                }
                else
                {
                    // Any failed capture returns null rather than the last weak image.
                    iFPBuff = null;
                    if(iError == 57)
                    {
                        // A best quality above zero means at least one image was read and scored,
                        // so the failure is reported as low quality with that score; otherwise the
                        // code is replaced by 54, which CheckSGErrorCode names "Time out".
                        if(iBestQuality > 0)
                        {
                            Errors.Add("Failed To Capture Image");
                            Errors.Add("Insufficient Image Quality (" + iBestQuality.ToString() + ")");
                        }
                        else
                        {
                            iError = 54;
                            CheckSGErrorCode("Failed To Capture Image", iError);
                            
                        }
                    }
                    else
                    {
                        CheckSGErrorCode("Failed To Capture Image", iError);
                    }
                }

                
            }
            else
            {
                Errors.Add("Failed to open device?");
            }

            return iFPBuff;
        }

        /// <summary>
        /// Opens the first enumerated scanner and reads its image geometry, returning true when
        /// Errors is empty. Calling it while already open clears Errors and returns true without
        /// touching the device.
        /// </summary>
        public bool OpenDevice()
        {
            Errors.Clear();

            bool Opened = (m_FPM != null);  // already open
            
            if(m_FPM == null)
            {
                m_FPM = new SGFingerPrintManager();
                // Each step runs only when the one before returned 0; the first failure adds its
                // context and SDK message to Errors and the remaining steps are skipped.
                if (CheckSGErrorCode("Failed To Enumerate Biometric Devices", m_FPM.EnumerateDevice()))
                {
                    if (m_FPM.NumberOfDevice > 0)
                    {
                        SGFPMDeviceList device = new SGFPMDeviceList();
                        // Only device index 0 is used, even when several scanners are attached.
                        if (CheckSGErrorCode("Failed To Enumerate Biometric Device Info", m_FPM.GetEnumDeviceInfo(0, device)))
                        {
                            if (CheckSGErrorCode("Failed To Initialise Biometric Device", m_FPM.Init(device.DevName)))
                            {
                                if (CheckSGErrorCode("Failed To Open Biometric Device", m_FPM.OpenDevice((int)SGFPMPortAddr.AUTO_DETECT)))
                                {
                                    SGFPMDeviceInfoParam deviceInfo = new SGFPMDeviceInfoParam();
                                    if (CheckSGErrorCode("Failed To Query Biometric Device Info", m_FPM.GetDeviceInfo(deviceInfo)))
                                    {
                                        // Opened is set before the brightness call, so a
                                        // brightness failure keeps the device open while the
                                        // method still returns false because Errors is no longer
                                        // empty.
                                        Opened = true;
                                        ImageWidth = deviceInfo.ImageWidth;
                                        ImageHeight = deviceInfo.ImageHeight;
                                        ImageDPI = deviceInfo.ImageDPI;

                                        if (CheckSGErrorCode("Failed To Set Biometric Device Brightness", m_FPM.SetBrightness(Brightness)))
                                        {

                                        }

                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Errors.Add("No Biometric Devices Found");
                    }
                }
            }

            // Any failure before the device info was read disposes the half-initialised manager,
            // so the next OpenDevice starts again from enumeration.
            if (!Opened)
            {
                this.CloseDevice();
            }

            return (Errors.Count == 0);
        }

        /// <summary>
        /// Does nothing when no device is open; afterwards OpenDevice creates a new manager from
        /// scratch.
        /// </summary>
        public void CloseDevice()
        {
            if(m_FPM != null)
            {
                m_FPM.CloseDevice();
                m_FPM.Dispose();
                m_FPM = null;
            }
        }

        /// <summary>
        /// Returns true only for 0. For any other code it adds errorDesc and then the code's
        /// description to Errors, so each failure produces two lines; a code not listed adds
        /// errorDesc followed by an empty string.
        /// </summary>
        private bool CheckSGErrorCode(string errorDesc, int iError)
        {
            bool No_Error = false;
            string Error = "";
            switch (iError)
            {
                case 0:
                    Error = "Error none";
                    No_Error = true;
                    break;
                case 1:
                    Error = "Can not create object";
                    break;
                case 2:
                    Error = "Biometric Device Disconnected";
                    break;
                case 3:
                    Error = "Invalid Parameter";
                    break;
                case 4:
                    Error = "Not used function";
                    break;
                case 5:
                    Error = "Can not create object";
                    break;
                case 6:
                    Error = "Can not load device driver";
                    break;
                case 7:
                    Error = "Can not load sgfpamx.dll";
                    break;
                case 51:
                    Error = "Can not load driver kernel file";
                    break;
                case 52:
                    Error = "Failed to initialize the device";
                    break;
                case 53:
                    Error = "Data transmission is not good";
                    break;
                case 54:
                    Error = "Time out";
                    break;
                case 55:
                    Error = "No Biometric Devices Found";
                    break;
                case 56:
                    Error = "Can not load driver file";
                    break;
                case 57:
                    Error = "Wrong Image";
                    break;
                case 58:
                    Error = "Lack of USB Bandwith";
                    break;
                case 59:
                    Error = "Device is already opened";
                    break;
                case 60:
                    Error = "Device serial number error";
                    break;
                case 61:
                    Error = "Unsupported device";
                    break;
                case 101:
                    Error = "The number of minutiae is too small";
                    break;
                case 102:
                    Error = "Template is invalid";
                    break;
                case 103:
                    Error = "1st template is invalid";
                    break;
                case 104:
                    Error = "2nd template is invalid";
                    break;
                case 105:
                    Error = "Minutiae extraction failed";
                    break;
                case 106:
                    Error = "Matching failed";
                    break;
            }

            if (!No_Error)
            {
                Errors.Add(errorDesc);
                Errors.Add(Error);
            }

            return No_Error;
        }

    }
}
