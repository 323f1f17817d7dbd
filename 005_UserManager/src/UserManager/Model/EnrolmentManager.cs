/*
 * Runs fingerprint enrolment, verification and identification with one reader device and a list of
 * MatchingMode objects, each pairing a configured setting code with a matching engine.
 * ValidateMatchingModes loads the default security level into the device, builds the modes once
 * and sets each engine's matching level. Until it has run, Modes is empty and every operation
 * reports no licensed modes. SetLicenceDetails enables and licenses modes by code. Enrol, Verify
 * and Identify use only licensed modes: Capture feeds each image to every mode's Extract, and the
 * per-mode outcomes are collected into an EnrolmentResults.
 */
namespace UserManager.Model
{
    public enum EnrolmentResultStatus
    {
        Succeeded,
        SucceededWithWarnings,
        Failed
    }

    /// <summary>
    /// The params array is copied into a new list, so handlers get their own list.
    /// </summary>
    public class InstructionEventArgs : EventArgs
    {
        public List<string> Messages { get; private init; }

        public InstructionEventArgs(params string[] messages)
        {
            Messages = new List<string>(messages);
        }
    }

    // Drives the reader and the matching modes of one enrolment, verification or identification (run off the UI thread).
    public class EnrolmentManager
    {
        public static readonly string EnrolSuccess = "Enrolment Succeeded";
        public static readonly string EnrolFailed = "Enrolment Failed";
        public static readonly string VerifySuccess = "Verification Succeeded";
        public static readonly string VerifyFailed = "Verification Failed";
        public static readonly string IdentifySuccess = "Identification Succeeded";
        public static readonly string IdentifyFailed = "Identification Failed";

        /// <summary>
        /// Raised synchronously on the thread that calls Enrol, Verify or Identify, so handlers
        /// that touch WPF controls must dispatch to the UI thread.
        /// </summary>
        public event EventHandler<InstructionEventArgs>? InstructionEventHandler;

        private BiometricDevice Device { get; init; }
        /// <summary>
        /// Built once and kept for the manager's lifetime, in the order of the settings rows;
        /// LicensedModes preserves that order.
        /// </summary>
        private List<MatchingMode> Modes { get; init; } = new List<MatchingMode>();
        /// <summary>
        /// Holds only the messages of the last ValidateMatchingModes, DeviceConnected or
        /// SetLicenceDetails call, because each one clears it first; the operations report through
        /// EnrolmentResults instead.
        /// </summary>
        public List<string> Errors { get; private init; } = new List<string>();
        /// <summary>
        /// Identify reloads the external databases while this is true.
        /// </summary>
        public bool ReloadExternalDB { get; set; } = true;

        public int ImageWidth { get { return Device.ImageWidth; } }
        public int ImageHeight { get { return Device.ImageHeight; } }
        public int ImageDPI { get { return Device.ImageDPI; } }
        public int ImageQuality { get; private set; }
        public int EnrolSecLevel { get; private set; }
        public int VerifySecLevel { get; private set; }

        /// <summary>
        /// Gives the first non-empty HWID in mode order, or "" when there is none or there are no
        /// modes.
        /// </summary>
        public string HWID { get { return Modes.Select(mode => mode.HWID).FirstOrDefault(hwid => hwid.Length > 0) ?? ""; } }

        public EnrolmentManager()
        {
            // Nothing in the settings sets the reader's brightness: use the middle of its 0-100 range.
            Device = new BiometricDevice(this) { Brightness = 50 };
        }

        public bool ValidateMatchingModes()
        {
            Errors.Clear();
            LRResult<List<EnrolmentSecurityLevel>> levels = LiveRegisterDb.Server.LoadEnrolmentSecurityLevels();
            if (!levels.Success || levels.ReturnValue == null)
            {
                SetErrors("Failed To Load Enrolment Security Levels", levels.Error);
                return false;
            }
            // Only the first row marked IsDefault is used; every other row is ignored.
            EnrolmentSecurityLevel? level = levels.ReturnValue.Find(l => l.IsDefault);
            if (level == null)
            {
                SetErrors("No Default Enrolment Security Level");
                return false;
            }
            // Copied to the manager and to the device on every call, so a changed default level
            // takes effect at the next validation even though the modes are not rebuilt.
            ImageQuality = level.ImageQuality;
            EnrolSecLevel = level.EnrolSecLevel;
            VerifySecLevel = level.VerifySecLevel;
            Device.ImageQuality = ImageQuality;
            Device.EnrolSecLevel = EnrolSecLevel;
            Device.VerifySecLevel = VerifySecLevel;
            Device.CaptureTimeout = level.CaptureTimeout;

            // Modes are built only while the list is empty. Empty settings leave it empty, so a
            // later call loads the settings again; once modes exist, later changes to the settings
            // are not picked up.
            if (Modes.Count == 0)
            {
                LRResult<List<EnrolmentSetting>> settings = LiveRegisterDb.Server.LoadEnrolmentSettings();
                if (!settings.Success || settings.ReturnValue == null)
                {
                    SetErrors("Failed To Load Enrolment Settings", settings.Error);
                    return false;
                }
                VFMatchingEngine? vfEngine = null;  // VF and FC templates come from one extraction
                foreach (EnrolmentSetting setting in settings.ReturnValue)
                {
                    // VF, FC and CF share the engine created for the first of them. For example,
                    // settings VF, IV, FC give three modes, where the first and third use one
                    // engine.
                    if (setting.Code == "VF" || setting.Code == "FC" || setting.Code == "CF")
                    {
                        if (vfEngine == null) vfEngine = new VFMatchingEngine();
                        Modes.Add(new MatchingMode(setting.Code, setting.Id, setting.IsEncrypted, true, vfEngine, this));
                    }
                    else if (setting.Code == "IV")
                    {
                        Modes.Add(new MatchingMode(setting.Code, setting.Id, setting.IsEncrypted, true, new IVMatchingEngine(), this));
                    }
                    else
                    {
                        // Unknown codes still get a mode, marked unsupported, so SetLicenceDetails
                        // and Verify can still find them by code.
                        Modes.Add(new MatchingMode(setting.Code, setting.Id, setting.IsEncrypted, false, new UnsupportedMatchingEngine(), this));
                    }
                }
            }

            // IV engines take IVSimilarity and all other engines, unsupported ones included, take
            // NTThreshold; a shared VF engine is set once for each mode using it, always with the
            // same value.
            Modes.ForEach(mode => mode.Engine.MatchingLevel = mode.Engine is IVMatchingEngine ? level.IVSimilarity : level.NTThreshold);
            // Fails when every mode is unsupported, and also when the settings produced no modes
            // at all.
            if (!Modes.Exists(mode => mode.Supported))
            {
                SetErrors("No Supported Matching Modes");
                return false;
            }
            return true;
        }

        public bool DeviceConnected()
        {
            Errors.Clear();
            if (Device.OpenDevice()) return true;
            Errors.AddRange(Device.Errors);
            return false;
        }

        public bool SetLicenceDetails(string code, string licence)
        {
            Errors.Clear();
            MatchingMode? mode = Modes.Find(m => m.Code.Equals(code, StringComparison.OrdinalIgnoreCase));
            if (mode == null) return true;  // licence for a mode not in use
            // The mode stays enabled even when SetLicence then fails.
            mode.Enabled = true;
            if (mode.SetLicence(licence)) return true;
            Errors.AddRange(mode.Errors);
            return false;
        }

        public EnrolmentResults Enrol(int personId, string personType)
        {
            EnrolmentResults results = new EnrolmentResults(EnrolSuccess);
            List<MatchingMode> modes = LicensedModes(results);
            // With no licensed modes both loops are skipped, and the result carries only the error
            // from LicensedModes. A failed capture returns early, so nothing is saved.
            for (int scan = 0; scan < 2 && modes.Count > 0; scan++)
            {
                if (scan > 0)
                {
                    Instruct("Remove Finger From The Reader");
                    // Gives the finger 1.5 s to leave the reader before the second prompt.
                    Thread.Sleep(1500);
                }
                if (!Capture(results, modes, scan, scan == 0 ? "Place Finger On The Reader" : "Place The Same Finger On The Reader Again")) return results;
            }
            // One timestamp is shared by all modes, so their saved records carry the same
            // enrolment time.
            DateTime enrolledOn = DateTime.Now;
            for (int i = 0; i < modes.Count; i++)
            {
                modes[i].Enrol();
                // The last argument is true only for the final mode; with three modes, only
                // modes[2] gets true.
                modes[i].SaveEnrolDetails(personId, personType, -1, enrolledOn, i == modes.Count - 1);
                results.AddResult(modes[i].Result);
            }
            return results;
        }

        public EnrolmentResults Verify(int personId, string personType, FPrintTemplates fprints)
        {
            EnrolmentResults results = new EnrolmentResults(VerifySuccess);
            List<MatchingMode> modes = LicensedModes(results);
            foreach (MatchingMode mode in modes)
            {
                // Exact, case-sensitive match with the first template of the mode's code, unlike
                // the case-insensitive lookup in SetLicenceDetails.
                FPrintTemplate? template = fprints.Find(t => t.TypeCode.Equals(mode.Code));
                if (template != null)
                {
                    mode.LoadDBTemplate(template);
                    results.AddErrors(mode.Errors);  // a template that fails to decrypt
                }
            }
            // Raised only when licensed modes exist but none loaded a template; with no licensed
            // modes the LicensedModes error is already recorded.
            if (modes.Count > 0 && !modes.Exists(mode => mode.DBTemplate != null)) results.AddError("No Fingerprint Enrolled");
            // Capture is skipped once the results report Failed.
            if (results.Status == EnrolmentResultStatus.Failed || !Capture(results, modes, 0, "Place Finger On The Reader")) return results;
            foreach (MatchingMode mode in modes)
            {
                mode.Verify();
                mode.SaveVerifyDetails(personId, personType);
                results.AddResult(mode.Result);
            }
            return results;
        }

        public EnrolmentResults Identify()
        {
            EnrolmentResults results = new EnrolmentResults(IdentifySuccess);
            List<MatchingMode> modes = LicensedModes(results);
            if (modes.Count > 0 && ReloadExternalDB)
            {
                Instruct("Loading Biometric Database...");
                foreach (MatchingMode mode in modes)
                {
                    if (!mode.ReloadExternalDB()) results.AddErrors(mode.Errors);
                }
                // Stays true only when a reload failed, so the next Identify retries the reload; a
                // successful load is reused.
                ReloadExternalDB = results.Status == EnrolmentResultStatus.Failed;
            }
            if (results.Status == EnrolmentResultStatus.Failed || !Capture(results, modes, 0, "Place Finger On The Reader")) return results;
            foreach (MatchingMode mode in modes)
            {
                if (mode.Result != null)  // extraction failed
                {
                    results.AddResult(mode.Result);
                    continue;
                }
                PersonPreview? person = mode.Identify();
                EnrolmentResult result = new EnrolmentResult();
                if (person != null)
                {
                    result.SetSuccesses(mode.Errors);
                    // The first mode in list order that identifies someone decides
                    // IdentifiedPerson; later modes still add success results but do not replace
                    // it.
                    if (results.IdentifiedPerson == null) results.IdentifiedPerson = person;
                }
                else if (mode.Errors.Count > 0)
                {
                    result.SetFailures(mode.Errors);
                }
                else
                {
                    continue;  // mode does not identify (FC) or has no templates
                }
                results.AddResult(result);
            }
            if (results.IdentifiedPerson == null)
            {
                // Added only when no mode contributed a result, for example when every mode was
                // skipped.
                if (results.Count == 0) results.AddError(IdentifyFailed);
            }
            else
            {
                // A failed reload adds errors but keeps the identified person in the results.
                LRResult reload = LiveRegisterDb.Server.ReloadPreview(results.IdentifiedPerson);
                if (!reload.Success) results.AddErrors(new List<string> { "Failed To Load Identified Person", reload.Error });
            }
            return results;
        }

        public void EnrolmentComplete()
        {
            Device.CloseDevice();
            // Resets templates but keeps the engines; Shutdown resets the engines instead.
            Modes.ForEach(mode => mode.ResetTemplates());
            InstructionEventHandler = null;  // each run subscribes afresh
        }

        public void Shutdown()
        {
            Device.CloseDevice();
            Modes.ForEach(mode => mode.ResetEngine());
        }

        private List<MatchingMode> LicensedModes(EnrolmentResults results)
        {
            List<MatchingMode> modes = Modes.FindAll(mode => mode.Licensed);
            // Clears templates from the previous run before every operation, so nothing carries
            // over between runs.
            modes.ForEach(mode => mode.ResetTemplates());
            if (modes.Count == 0) results.AddError("No Licensed Matching Modes");
            return modes;
        }

        private bool Capture(EnrolmentResults results, List<MatchingMode> modes, int scan, string instruction)
        {
            Instruct(instruction);
            byte[] image = Device.GetFPrint();
            if (image == null)
            {
                // Device errors are copied into a new list, so later changes to Device.Errors do
                // not alter the results.
                results.AddErrors(new List<string>(Device.Errors));
                return false;
            }
            Instruct("Processing...");
            // The same image goes to every mode, tagged with scan 0 or 1.
            modes.ForEach(mode => mode.Extract(image, scan));
            return true;
        }

        private void Instruct(params string[] messages)
        {
            InstructionEventHandler?.Invoke(this, new InstructionEventArgs(messages));
        }

        private void SetErrors(params string[] errors)
        {
            Errors.AddRange(errors);
        }
    }
}
