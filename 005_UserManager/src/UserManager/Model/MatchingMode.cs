/*
 * Binds one biometric mode code to its engine and carries that mode's per-session state: the
 * stored template loaded from or written to the database, the template list used for
 * identification, the last score and an EnrolmentResult. Calls are forwarded to the engine, whose
 * Errors are copied into Result or into the mode's own Errors. Result also acts as a gate: Verify
 * and Enrol do nothing while it is set, Extract sets it only on failure, and ResetTemplates clears
 * it together with the engine's scan slots, so ResetTemplates has to run before a new scan cycle.
 * Templates are decrypted on the way in and encrypted on the way out when IsEncrypted is set.
 * UnsupportedMatchingEngine fills the engine role for unsupported modes by failing every
 * operation.
 */
namespace UserManager.Model
{
    public class MatchingMode
    {
        public string Code { get; private init; }
        public int Id { get; private init; }
        public bool IsEncrypted { get; private init; }
        public IMatchingEngine Engine { get; private init; }
        public EnrolmentManager Manager { get; init; }

        public bool Enabled { get; set; }
        public bool Supported { get; init; }
        /// <summary>
        /// True only when the mode is enabled and supported and the engine holds a licence;
        /// ResetEngine makes it false by clearing Enabled.
        /// </summary>
        public bool Licensed { get { return Enabled && Supported && Engine.Licensed; } }
        public string HWID { get { return Engine.HWID; } }
        private string DBTemplateError { get; set; } = "";

        public FPrintTemplate DBTemplate { get; private set; }
        private List<FPrintTemplate> ExternalDB { get; set; } = new List<FPrintTemplate>();
        public EnrolmentResult Result { get; private set; }

        /// <summary>
        /// Raw engine score from the last Verify or Enrol; SaveVerifyDetails sends it to the
        /// server.
        /// </summary>
        private int Score { get; set; }
        
        public List<string> Errors { get; private init; } = new List<string>();
        
        public MatchingMode(string code, int id, bool isEncrypted, bool supported, IMatchingEngine engine, EnrolmentManager manager)
        {
            Code = code;
            Id = id;
            IsEncrypted = isEncrypted;
            Supported = supported;
            Engine = engine;
            Manager = manager;
            DBTemplate = null;
        }

        public void ResetEngine()
        {
            Enabled = false;
            Engine.ResetEngine();
        }

        /// <summary>
        /// Replaces the identification list with the server's templates for this mode code,
        /// returning true when no error was recorded.
        /// </summary>
        public bool ReloadExternalDB()
        {
            ResetErrors();
            // Cleared first, so a failed load leaves the list empty rather than holding the
            // previous templates.
            ExternalDB.Clear();
            LRResult<List<FPrintTemplate>> res = LiveRegisterDb.Server.LoadBiometricDatabase(Code);
            if (res.Success && (res.ReturnValue != null))
            {
                if(IsEncrypted)
                {
                    byte[] decrypted = null;
                    uint iDecryptLen = 0;
                    foreach (FPrintTemplate template in res.ReturnValue)
                    {
                        decrypted = null;
                        // The stored size goes in as the input length, and the code then uses the
                        // same variable as the length of the decrypted bytes.
                        iDecryptLen = (uint)template.Size;
                        // Templates that fail to decrypt are skipped without a message, so the
                        // list can be shorter than the server's result while the method still
                        // returns true.
                        if (LiveRegister.Crypt.Decrypt(template.Template, ref decrypted, ref iDecryptLen))
                        {
                            ExternalDB.Add(new FPrintTemplate(template.PersonId,
                                                              template.PersonType,
                                                              Code,
                                                              template.Digit,
                                                              template.EnrolledOn,
                                                              (int)iDecryptLen,
                                                              decrypted));
                        }
                    }
                }
                else
                {
                    ExternalDB.AddRange(res.ReturnValue);
                }
            }
            else
            {
                Errors.Add("Failed To Load Biometric Database (" + Code + ")");
                Errors.Add(res.Error);
            }

            return (Errors.Count == 0);
        }

        /// <summary>
        /// Only an enabled, supported mode passes the key to the engine; both other cases report
        /// "not supported". The return value is the combined Licensed state, so a mode whose engine
        /// is already licensed returns true.
        /// </summary>
        public bool SetLicence(string LicenceKey)
        {
            ResetErrors();
            if (Enabled)
            {
                if (Supported)
                {
                    if (!Engine.SetLicence(Code, LicenceKey))
                    {
                        SetErrors(Engine.Errors);
                    }
                }
                else
                {
                    SetError("Matching Mode Not Supported (" + Code + ")");
                }
            }
            else
            {
                SetError("Matching Mode Not Supported (" + Code + ")");
            }
            return Licensed;
        }

        /// <summary>
        /// Clears the result gate, the stored template and the engine's scan slots and cached
        /// score, so the next Extract, Verify and Enrol calls all run afresh.
        /// </summary>
        public void ResetTemplates()
        {
            Result = null;
            DBTemplate = null;
            DBTemplateError = "No " + Code + " Template Enrolled";
            Engine.ResetExtractedTemplates();
        }

        /// <summary>
        /// Sets DBTemplate from a stored record for Verify, decrypting it first when IsEncrypted.
        /// When decryption fails, DBTemplate keeps whatever it held before and the message goes
        /// into Errors.
        /// </summary>
        public void LoadDBTemplate(FPrintTemplate dbTemplate)
        {
            ResetErrors();
            if (IsEncrypted)
            {
                byte[] decrypted = null;
                uint iDecryptLen = (uint)dbTemplate.Size;
                if(LiveRegister.Crypt.Decrypt(dbTemplate.Template, ref decrypted, ref iDecryptLen))
                {
                    DBTemplate = new FPrintTemplate(Code, Id, (int)iDecryptLen, decrypted);
                }
                else
                {
                    DBTemplateError = "Failed To Decrypt " + Code + " Template";
                    Errors.Add(DBTemplateError);
                }
            }
            else
            {
                DBTemplate = new FPrintTemplate(Code, Id, dbTemplate.Size, dbTemplate.Template);
            }
        }

        /// <summary>
        /// Success records nothing; failure sets Result with the engine's messages, which makes
        /// later Verify and Enrol calls for this mode do nothing until ResetTemplates.
        /// </summary>
        public void Extract(byte[] ScannerImage, int ScanIndex)
        {
            if(!Engine.Extract(this, ScannerImage, ScanIndex))
            {
                Result = new EnrolmentResult();
                Result.SetFailures(Engine.Errors);
            }
        }

        /// <summary>
        /// Runs only while Result is null; without a stored template the mode is skipped and Result
        /// stays null.
        /// </summary>
        public void Verify()
        {
            if (Result == null)
            {
                Result = new EnrolmentResult();
                if (DBTemplate != null)
                {
                    Score = Engine.Verify(this);
                    if (Score > 0)
                    {
                        // A positive score with no engine messages leaves Result null, as if
                        // nothing was verified; with messages the result becomes a success
                        // carrying them.
                        if (Engine.Errors.Count > 0)
                        {
                            Result.SetSuccesses(Engine.Errors);
                        }
                        else
                        {
                            Result = null;
                        }
                    }
                    else
                    {
                        Result.SetFailures(Engine.Errors);
                    }
                }
                else
                {
                    //skip non enrolled template
                    Result = null;
                }
            }
        }

        /// <summary>
        /// Runs once while Result is null; a positive score marks success, and the engine's
        /// messages become the result text either way.
        /// </summary>
        public void Enrol()
        {
            if(Result == null)
            {
                Result = new EnrolmentResult();
                Score = Engine.Enrol(this);
                if (Score > 0)
                {
                    Result.SetSuccesses(Engine.Errors);
                }
                else
                {
                    Result.SetFailures(Engine.Errors);
                }
            }
            
        }

        /// <summary>
        /// Searches the list loaded by ReloadExternalDB; the engine's messages, success or failure,
        /// are copied into Errors.
        /// </summary>
        public PersonPreview Identify()
        {
            Errors.Clear();
            PersonPreview ident = Engine.Identify(this, ExternalDB);
            if(Engine.Errors.Count > 0)
            {
                Errors.AddRange(Engine.Errors);
            }
            return ident;
        }

        /// <summary>
        /// Saves only a succeeded result, together with the manager's verify security level, image
        /// quality threshold and the raw Score; a failed save adds its error to Result.
        /// </summary>
        public void SaveVerifyDetails(int PersonId, string PersonType)
        {
            if(Result != null)
            {
                if(Result.Status == EnrolmentResultStatus.Succeeded)
                {
                    LRResult saveRes = LiveRegisterDb.Server.SaveVerifyDetails(PersonId, PersonType, Code, Manager.VerifySecLevel, Manager.ImageQuality, Score);
                    if (!saveRes.Success)
                    {
                        Result.SetFailure(saveRes.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the engine's preferred template for the person, encrypting it when IsEncrypted,
        /// and saves it with the enrol security level and image quality threshold. LastTemplate is
        /// passed to the server unchanged.
        /// </summary>
        public void SaveEnrolDetails(int PersonId, string PersonType, int Digit, DateTime EnrolledOn, bool LastTemplate)
        {
            if (Result != null)
            {
                if (Result.Status == EnrolmentResultStatus.Succeeded)
                {
                    FPrintTemplate template = Engine.GetTemplate(this);
                    if (template != null)
                    {
                        // Cleared first, so a failed encryption leaves no template and the save
                        // below is skipped.
                        DBTemplate = null;
                        if (IsEncrypted)
                        {
                            byte[] encrypted = null;
                            uint EncryptLen = (uint)template.Size;
                            if (LiveRegister.Crypt.Encrypt(template.Template, ref encrypted, ref EncryptLen))
                            {
                                DBTemplate = new FPrintTemplate(Code, Id, Digit, EnrolledOn, (int)EncryptLen, encrypted);
                            }
                            else
                            {
                                Result.SetFailure("Failed To Encrypt " + Code + " Template");
                            }
                        }
                        else
                        {
                            DBTemplate = new FPrintTemplate(Code, Id, Digit, EnrolledOn, template.Size, template.Template);
                        }

                        if (DBTemplate != null)
                        {
                            DBTemplate.PersonId = PersonId;
                            DBTemplate.PersonType = PersonType;
                            LRResult saveRes = LiveRegisterDb.Server.SaveEnrolDetails(DBTemplate, Manager.EnrolSecLevel, Manager.ImageQuality, LastTemplate);
                            if (!saveRes.Success)
                            {
                                Result.SetFailure(saveRes.Error);
                            }
                        }
                    }
                    else
                    {
                        // A null template from the engine turns the engine's current messages into
                        // failures on the result.
                        Result.SetFailures(Engine.Errors);
                    }
                }
            }
        }

        private void ResetErrors()
        {
            Errors.Clear();
        }

        /// <summary>
        /// SetError and SetErrors replace the whole list rather than appending to it.
        /// </summary>
        private void SetError(string err)
        {
            ResetErrors();
            Errors.Add(err);
        }
        private void SetErrors(List<string> errs)
        {
            ResetErrors();
            Errors.AddRange(errs);
        }
    }

    /// <summary>
    /// Every operation reports "Matching Mode Not Supported" with the mode code and returns false,
    /// 0 or null, the reset methods do nothing and Licensed is always false, so a MatchingMode
    /// using it never counts as licensed.
    /// </summary>
    public class UnsupportedMatchingEngine : IMatchingEngine
    {
        public List<string> Errors { get; init; } = new List<string>();
        public bool Licensed { get { return false; } }
        public string HWID { get { return ""; } }
        public int MatchingLevel { get; set; }

        public UnsupportedMatchingEngine()
        {
        }

        public void ResetEngine()
        {

        }

        public void ResetExtractedTemplates()
        {

        }

        public bool SetLicence(string Mode, string LicenceKey)
        {
            Errors.Clear();
            Errors.Add("Matching Mode Not Supported (" + Mode + ")");
            return false;
        }


        public bool Extract(MatchingMode Mode, byte[] ScannerImage, int ScanIndex)
        {
            Errors.Clear();
            Errors.Add("Matching Mode Not Supported (" + Mode.Code + ")");
            return false;
        }

        public int Verify(MatchingMode Mode)
        {
            Errors.Clear();
            Errors.Add("Matching Mode Not Supported (" + Mode.Code + ")");
            return 0;
        }

        public int Enrol(MatchingMode Mode)
        {
            Errors.Clear();
            Errors.Add("Matching Mode Not Supported (" + Mode.Code + ")");
            return 0;
        }

        public PersonPreview Identify(MatchingMode Mode, List<FPrintTemplate> FPrintDB)
        {
            Errors.Clear();
            Errors.Add("Matching Mode Not Supported (" + Mode.Code + ")");
            return null;
        }

        public FPrintTemplate GetTemplate(MatchingMode Mode)
        {
            Errors.Clear();
            Errors.Add("Matching Mode Not Supported (" + Mode.Code + ")");
            return null;
        }

    }

}
