/*
 * Implements the matching-engine operations on an IDKit instance. A licence key unlocks the
 * instance, and two scans are turned into users and ISO 19794-2:2011 templates held in slots 0 and
 * 1. Those users are then matched against each other for enrolment, against one stored template
 * for verification, or against a list of templates for identification. The slots, their Extracted
 * flags and the cached enrolment score are shared state that ResetExtractedTemplates clears
 * between sessions. Extract must fill slot 0 before Verify or Identify, and both slots before
 * Enrol or GetTemplate can give a result. SetLicence, Extract, Verify, Enrol and Identify clear
 * Errors, catch exceptions from the library and report outcomes there.
 */
using Fenlaza.IEngine;
using System.Text;

namespace UserManager.Model
{
    public class IVMatchingEngine : IMatchingEngine
    {
        /// <summary>
        /// Null until SetLicence succeeds; Licensed is only a null test on it, and ResetEngine
        /// drops it so a new licence can be applied.
        /// </summary>
        private IDKit IDKitInstance = null;
        /// <summary>
        /// Two slots indexed by ScanIndex, so ScanIndex must be 0 or 1; slot 0 is the probe used by
        /// Verify and Identify.
        /// </summary>
        private User[] Users { get; init; } = new User[2];
        private FPrintTemplate[] IVTemplates { get; init; } = new FPrintTemplate[2];
        /// <summary>
        /// Marks a slot as already attempted, so Extract does no further work for it until
        /// ResetExtractedTemplates, even when the first attempt failed.
        /// </summary>
        private bool[] Extracted { get; init; } = new bool[2];
        public List<string> Errors { get; init; } = new List<string>();


        public string HWID
        {
            get
            {
                string HWID = "";
                try
                {
                    // The id bytes are read as UTF-8 text; any exception is swallowed and an empty
                    // string is returned.
                    HWID = Encoding.UTF8.GetString(Fenlaza.IEngine.IDKit.GetHardwareId());
                }
                catch (Exception)
                {

                }

                return HWID;
            }
        }
        public int MatchingLevel { get; set; }

        public IVMatchingEngine()
        {
            
        }

        public bool Licensed
        {
            get
            {
                return IDKitInstance != null;
            }
        }

        /// <summary>
        /// Null means Enrol has not run since the last reset, 0 means it ran and failed, and a
        /// positive value is the raw IDKit match score.
        /// </summary>
        int? EnrolledScore { get; set; }

        public void ResetEngine()
        {
            IDKitInstance = null;
        }

        public void ResetExtractedTemplates()
        {
            Users[0] = Users[1] = null;
            IVTemplates[0] = IVTemplates[1] = null;
            Extracted[0] = Extracted[1] = false;
            EnrolledScore = null;
        }

        public bool SetLicence(string Mode, string LicenceKey)
        {
            Errors.Clear();
            // Once licensed, further calls change nothing and return true, so a different key only
            // takes effect after ResetEngine.
            if (!this.Licensed)
            {
                try
                {
                    // The key is Base64 text; malformed text or a null key throws inside the try
                    // and is reported as a licence failure for the given mode.
                    if (LicenceKey.Length > 0)
                    {
                        IDKitInstance = IDKit.GetInstance(Convert.FromBase64String(LicenceKey));
                        IDKitInstance.StoreImages = false;
                    }
                    else
                    {
                        Errors.Add("Failed To Obtain Licence (" + Mode + ")");
                        Errors.Add("No Licence Returned From Server");
                    }
                }
                catch (Exception ex)
                {
                    IDKitInstance = null;
                    Errors.Add("Failed To Obtain Licence (" + Mode + ")");
                    Errors.Add(ex.Message);
                }
            }
            return this.Licensed;
        }

        public bool Extract(MatchingMode Mode, byte[] ScannerImage, int ScanIndex)
        {
            Errors.Clear();

            // A repeat call for an attempted slot only reports whether the slot holds a user, with
            // Errors left empty because it was cleared above.
            if (!Extracted[ScanIndex])
            {
                Extracted[ScanIndex] = true;
                Users[ScanIndex] = null;
                IVTemplates[ScanIndex] = null;
                
                try
                {
                    // The image dimensions come from the manager reached through the mode, so they
                    // have to match the scanner that produced the buffer.
                    Fingerprint fprint = new Fingerprint(ScannerImage, Mode.Manager.ImageWidth, Mode.Manager.ImageHeight, FingerPosition.Unknown);
                    User user = new User(fprint);
                    byte[] template = user.ExportTemplate(TemplateFormat.ISO19794_2_2011);
                    // A null or empty exported template leaves the slot empty without any message,
                    // so the caller gets false with no error text.
                    if (template != null && template.Length > 0)
                    {
                        FPrintTemplate ivTemplate = new FPrintTemplate("", 0, template.Length, template);
                        // Minutia count and quality come from the first fingerprint and are the
                        // two values GetTemplate compares.
                        ivTemplate.MinutiaCount = user.Fingerprints[0].GetMinutiae().Length;
                        ivTemplate.Quality = user.Fingerprints[0].Quality;
                        Users[ScanIndex] = user;
                        IVTemplates[ScanIndex] = ivTemplate;
                    }
                    else
                    {
                        Users[ScanIndex] = null;
                        IVTemplates[ScanIndex] = null;

                    }
                }
                catch (Exception ex)
                {
                    Users[ScanIndex] = null;
                    IVTemplates[ScanIndex] = null;

                    Errors.Add("Failed To Extract Template (" + Mode.Code + ")");
                    Errors.Add(ex.Message);

                }

            }

            return (Users[ScanIndex] != null);
        }

        /// <summary>
        /// Converts a raw IDKit score to the figure shown in messages: divide by 1000, subtract 10
        /// and round down. E.g. 45000 gives 35, 12500 gives 2 and 5000 gives -5. Return values stay
        /// raw.
        /// </summary>
        private int IVVerifyScore(int IDKitScore)
        {
            return (int)Math.Floor((decimal)IDKitScore / 1000 - 10);
        }

        /// <summary>
        /// Matches scan slot 0 against the mode's single stored template and returns the raw best
        /// score, or 0 on any failure.
        /// </summary>
        public int Verify(MatchingMode Mode)
        {
            int iScore = 0;
            Errors.Clear();
            try
            {
                if(IDKitInstance != null)
                {
                    if (Mode.DBTemplate != null)
                    {
                        // The threshold is taken from MatchingLevel on every call, so a changed
                        // level applies to the next search.
                        IDKitInstance.Threshold = this.MatchingLevel;

                        List<byte[]> DBTemplates = new List<byte[]>();
                        DBTemplates.Add(Mode.DBTemplate.Template);
                        SearchResult SRes = IDKitInstance.Find(Users[0], DBTemplates.ToArray());

                        // A hit needs at least one result whose best entry is valid and scores
                        // above zero; anything else counts as a failed verification.
                        if(SRes.Count > 0 && SRes.Best.Valid && SRes.Best.Score > 0)
                        {
                            iScore = SRes.Best.Score;
                            Errors.Add(EnrolmentManager.VerifySuccess + " (" + Mode.Code + ") : Score = " + IVVerifyScore(iScore));
                        }
                        else
                        {
                            Errors.Add(EnrolmentManager.VerifyFailed + " (" + Mode.Code + ")");
                        }
                    }
                    else
                    {
                        Errors.Add(EnrolmentManager.VerifyFailed + " (" + Mode.Code + ")");
                    }
                       
                }
                else
                {
                    Errors.Add(EnrolmentManager.VerifyFailed + " (" + Mode.Code + ")");
                    Errors.Add("Failed To Obtain Licence");
                }
            }
            catch (Exception ex)
            {
                iScore = 0;
                Errors.Add(EnrolmentManager.VerifyFailed + " (" + Mode.Code + ")");
                Errors.Add(ex.Message);
            }

            return iScore;
        }

        /// <summary>
        /// Matches slot 0 against slot 1 once per session and caches the score; later calls repeat
        /// the cached success or failure message without matching again. Returns the raw score, or
        /// 0 on failure.
        /// </summary>
        public int Enrol(MatchingMode Mode)
        {
            Errors.Clear();
            if (EnrolledScore == null)
            {
                // Set to 0 before matching so that a failure or exception is still remembered as a
                // failed enrolment by later calls.
                EnrolledScore = 0;
                try
                {
                    if (IDKitInstance != null)
                    {
                        IDKitInstance.Threshold = this.MatchingLevel;

                        MatchResult MRes = IDKitInstance.Match(Users[0], Users[1]);
                        if(MRes.Valid && MRes.Score > 0)
                        {
                            EnrolledScore = MRes.Score;
                            Errors.Add(EnrolmentManager.EnrolSuccess + " (" + Mode.Code + ") : Score = " + IVVerifyScore((int)EnrolledScore));
                        }
                        else
                        {
                            Errors.Add(EnrolmentManager.EnrolFailed + " (" + Mode.Code + ")");
                        }
                    }
                    else
                    {
                        Errors.Add(EnrolmentManager.EnrolFailed + " (" + Mode.Code + ")");
                        Errors.Add("Failed To Obtain Licence");
                    }
                }
                catch (Exception ex)
                {
                    EnrolledScore = 0;
                    Errors.Add(EnrolmentManager.EnrolFailed + " (" + Mode.Code + ")");
                    Errors.Add(ex.Message);
                }
            }
            else
            {
                if (EnrolledScore > 0)
                {
                    Errors.Add(EnrolmentManager.EnrolSuccess + " (" + Mode.Code + ") : Score = " + IVVerifyScore((int)EnrolledScore));
                }
                else
                {
                    Errors.Add(EnrolmentManager.EnrolFailed + " (" + Mode.Code + ")");
                }
            }
            return (int)EnrolledScore;

        }

        /// <summary>
        /// Searches slot 0 against every template in FPrintDB and returns the person behind the
        /// best hit, or null. An empty slot 0 or an empty list gives null with Errors left empty.
        /// </summary>
        public PersonPreview Identify(MatchingMode Mode, List<FPrintTemplate> FPrintDB)
        {
            Errors.Clear();
            PersonPreview ident = null;
            if(Users[0] != null && FPrintDB.Count > 0)
            {
                try
                {
                    if (IDKitInstance != null)
                    {
                        IDKitInstance.Threshold = this.MatchingLevel;
                        // Templates are copied in list order, and the best result's Id is then
                        // used as a position in FPrintDB to find the person.
                        List<byte[]> DBTemplates = new List<byte[]>();
                        foreach (FPrintTemplate DBPrint in FPrintDB)
                        {
                            DBTemplates.Add(DBPrint.Template);
                        }

                        SearchResult SRes = IDKitInstance.Find(Users[0], DBTemplates.ToArray());
                        if (SRes.Count > 0 && SRes.Best.Valid && SRes.Best.Score > 0)
                        {
                            Errors.Add(EnrolmentManager.IdentifySuccess + " (" + Mode.Code + ") : Score = " + IVVerifyScore(SRes.Best.Score));
                            ident = new PersonPreview(FPrintDB[SRes.Best.Id].PersonId, FPrintDB[SRes.Best.Id].PersonType);
                        }
                        else
                        {
                            Errors.Add(EnrolmentManager.IdentifyFailed + " (" + Mode.Code + ")");
                        }
                    }
                    else
                    {
                        Errors.Add(EnrolmentManager.IdentifyFailed + " (" + Mode.Code + ")");
                        Errors.Add("Failed To Obtain Licence");
                    }
                }
                catch (Exception ex)
                {
                    Errors.Add(EnrolmentManager.IdentifyFailed + " (" + Mode.Code + ")");
                    Errors.Add(ex.Message);
                }
            }
            return ident;
        }

        /// <summary>
        /// Chooses which extracted template to store: the one with more minutiae, or on equal
        /// counts the higher quality, with slot 1 winning full ties. E.g. counts 30 and 35 pick
        /// slot 1; counts 40 and 40 with qualities 80 and 70 pick slot 0. Returns null unless both
        /// slots hold a template, and leaves Errors untouched.
        /// </summary>
        public FPrintTemplate GetTemplate(MatchingMode Mode)
        {
            if(IVTemplates[0] != null && IVTemplates[1] != null)
            {
                if(IVTemplates[0].MinutiaCount == IVTemplates[1].MinutiaCount)
                {
                    if(IVTemplates[0].Quality <= IVTemplates[1].Quality)
                    {
                        return IVTemplates[1];
                    }
                    else
                    {
                        return IVTemplates[0];
                    }
                }
                else
                {
                    if(IVTemplates[0].MinutiaCount <= IVTemplates[1].MinutiaCount)
                    {
                        return IVTemplates[1];
                    }
                    else
                    {
                        return IVTemplates[0];
                    }
                }
            }
            return null;
        }
    }
}
