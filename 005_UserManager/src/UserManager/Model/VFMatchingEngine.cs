/*
 * Turns two raw fingerprint scans into templates with the Neurotec extractor, then uses the
 * matcher to compare the scans with each other for enrolment, check scan 0 against a stored
 * template, or search a list for the best match, and finally picks which scan's template to keep.
 * The state is per scan slot (index 0 or 1): a standard template, a finger-cell template and an
 * attempted flag, plus a cached enrolment score. SetLicence must succeed before Extract, and
 * Extract must fill the slots before Verify, Enrol, Identify or GetTemplate can succeed.
 * ResetExtractedTemplates clears the slots between captures. The "FC" and "CF" mode codes use the
 * finger-cell templates, but only through GetTemplate.
 */
using Neurotec.Biometrics;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UserManager.Model
{
    public class VFMatchingEngine : IMatchingEngine
    {
        public List<string> Errors { get; init; } = new List<string>();

        /// <summary>
        /// Starting size of the template buffer in Extract. SetLicence replaces it with the
        /// extractor's reported maximum once both components are registered.
        /// </summary>
        private int MaxTemplateSize = 9462;

        /// <summary>
        /// One template per scan index. Extract reads Extracted[ScanIndex] outside its try block,
        /// so an index other than 0 or 1 throws instead of adding to Errors.
        /// </summary>
        private FPrintTemplate[] VFTemplates { get; init; } = new FPrintTemplate[2];
        /// <summary>
        /// Finger-cell form of the same scan. It stays null when the conversion in Extract fails,
        /// even if the standard template succeeded.
        /// </summary>
        private FPrintTemplate[] FCTemplates { get; init; } = new FPrintTemplate[2];
        /// <summary>
        /// Marks a slot as already attempted, whether the attempt succeeded or not. Only
        /// ResetExtractedTemplates clears it.
        /// </summary>
        private bool[] Extracted { get; init; } = new bool[2];

        private VFExtractor VFExtInstance;
        private VFMatcher VFMatInstance;

        /// <summary>
        /// Copied into the matcher's threshold before every match. The code counts any score above
        /// zero as a match.
        /// </summary>
        public int MatchingLevel { get; set; } = 0;

        public bool Licensed
        {
            get
            {
                // SetLicence and ResetEngine set or clear both instances together, so this flag
                // tells whether the engine can extract and match.
                return VFExtInstance != null && VFMatInstance != null;
            }
        }

        public string HWID
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Null means Enrol has not run since the last reset. Once it has a value, Enrol reports
        /// that value again instead of matching again.
        /// </summary>
        private int? EnrolledScore { get; set; }

        public void ResetEngine()
        {
            // Drops both SDK instances so the next SetLicence builds them again. Extracted
            // templates and flags are kept.
            VFExtInstance = null;
            VFMatInstance = null;
        }

        public void ResetExtractedTemplates()
        {
            VFTemplates[0] = VFTemplates[1] = null;
            FCTemplates[0] = FCTemplates[1] = null;
            Extracted[0] = Extracted[1] = false;
            // Clearing the cached score makes the next Enrol match the new pair of scans.
            EnrolledScore = null;
        }

        /// <summary>
        /// Does nothing when already licensed and returns true, apart from clearing Errors. Mode
        /// appears only in the error text.
        /// </summary>
        public bool SetLicence(string Mode, string LicenceKey)
        {
            Errors.Clear();

            if (!Licensed)
            {
                try
                {
                    VFExtInstance = new VFExtractor();
                    VFMatInstance = new VFMatcher();

                    // The instances are built first, and then the static registration flags are
                    // checked. Unless both are registered, both instances are dropped so Licensed
                    // reads false.
                    if (VFExtractor.IsRegistered && VFMatcher.IsRegistered)
                    {
                        MaxTemplateSize = VFExtInstance.GetMaxTemplateSize();
                    }
                    else
                    {
                        VFExtInstance = null;
                        VFMatInstance = null;

                        Errors.Add("Failed To Obtain Licence (" + Mode + ")");
                    }
                }
                catch (Exception ex)
                {
                    VFExtInstance = null;
                    VFMatInstance = null;

                    Errors.Add("Failed To Obtain Licence (" + Mode + ")");
                    Errors.Add(ex.Message);
                }
            }

            return Licensed;
        }

        public bool Extract(MatchingMode Mode, byte[] ScannerImage, int ScanIndex)
        {
            Errors.Clear();

            if (!Extracted[ScanIndex])
            {
                // The flag is set before the attempt, so a second call for the same slot skips
                // extraction and returns the earlier outcome, even a failure.
                Extracted[ScanIndex] = true;
                VFTemplates[ScanIndex] = null;
                FCTemplates[ScanIndex] = null;

                try
                {
                    if (VFExtInstance != null)
                    {
                        byte[] TemplateBytes = new byte[MaxTemplateSize];
                        int EncodeResult = 0;

                        // Both arrays are pinned so the garbage collector cannot move them while
                        // native code reads the image and writes the template through these
                        // addresses. The finally block unpins them even if Extract throws.
                        GCHandle hImageData = GCHandle.Alloc(ScannerImage, GCHandleType.Pinned);
                        GCHandle hTemplateData = GCHandle.Alloc(TemplateBytes, GCHandleType.Pinned);

                        try
                        {
                            EncodeResult = VFExtInstance.Extract(
                                (ushort)Mode.Manager.ImageWidth,
                                (ushort)Mode.Manager.ImageHeight,
                                (uint)Mode.Manager.ImageWidth,
                                (ushort)Mode.Manager.ImageDPI,
                                (ushort)Mode.Manager.ImageDPI,
                                hImageData.AddrOfPinnedObject(),
                                NFPosition.Unknown,
                                NFImpressionType.LiveScanPlain,
                                hTemplateData.AddrOfPinnedObject(),
                                MaxTemplateSize);
                        }
                        finally
                        {
                            hImageData.Free();
                            hTemplateData.Free();
                        }

                        // A positive result is taken as the template length. It becomes the
                        // template's size, while the buffer itself stays MaxTemplateSize bytes
                        // long. Zero or a negative result counts as failure.
                        if (EncodeResult > 0)
                        {
                            // The record is parsed to read the minutia count and quality, which
                            // GetTemplate later compares.
                            NFRecord RecordUnpacked = new NFRecord(TemplateBytes);
                            FPrintTemplate Template = new FPrintTemplate("", 0, EncodeResult, TemplateBytes);

                            Template.MinutiaCount = RecordUnpacked.Minutiae.Count;
                            Template.Quality = RecordUnpacked.Quality;

                            VFTemplates[ScanIndex] = Template;

                            // A failed finger-cell conversion is ignored on purpose. The standard
                            // template stays and Extract still returns true, but GetTemplate for
                            // FC or CF will then return null.
                            try
                            {
                                NFRecord RecordCell = VFExtractor.MakeFingerCellTemplateUnpacked(RecordUnpacked, false);
                                byte[] RecordCellBytes = RecordCell.Save();
                                FPrintTemplate TemplateCell = new FPrintTemplate("", 0, RecordCellBytes.Length, RecordCellBytes);

                                TemplateCell.MinutiaCount = RecordCell.Minutiae.Count;
                                TemplateCell.Quality = RecordCell.Quality;

                                FCTemplates[ScanIndex] = TemplateCell;
                            }
                            catch (Exception)
                            { }
                        }
                        else
                        {
                            VFTemplates[ScanIndex] = null;
                            FCTemplates[ScanIndex] = null;

                            Errors.Add("Failed To Extract Template (" + Mode.Code + ")");
                        }
                    }
                    else
                    {
                        Errors.Add("Failed To Extract Template (" + Mode.Code + ")");
                        Errors.Add("Failed To Obtain Licence");
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the block, including one from pinning, leaves the slot with
                    // no templates while it stays marked as attempted.
                    VFTemplates[ScanIndex] = null;
                    FCTemplates[ScanIndex] = null;

                    Errors.Add("Failed To Extract Template (" + Mode.Code + ")");
                    Errors.Add(ex.Message);
                }

            }

            // Success means only that the standard template exists. A repeated call reports the
            // result of the first attempt.
            return VFTemplates[ScanIndex] != null;
        }

        /// <summary>
        /// Compares the stored template in Mode.DBTemplate with scan slot 0 only. Scan slot 1 is
        /// never used here.
        /// </summary>
        public int Verify(MatchingMode Mode)
        {
            int Score = 0;
            Errors.Clear();

            // For finger-cell modes, returns 100 without matching and without adding any message.
            if (Mode.Code.Equals("FC") || Mode.Code.Equals("CF"))
                Score = 100;
            else
            {
                try
                {
                    if (VFMatInstance != null)
                    {
                        if (Mode.DBTemplate != null)
                        {
                            // If slot 0 is empty, Score stays 0 and no message is added, so Errors
                            // ends up empty even though the result is a failure.
                            if (VFTemplates[0] != null)
                            {
                                VFMatInstance.MatchingThreshold = MatchingLevel;
                                Score = VFMatInstance.Verify(Mode.DBTemplate.Template, VFTemplates[0].Template);

                                if (Score > 0)
                                    Errors.Add(EnrolmentManager.VerifySuccess + " (" + Mode.Code + ") : Score = " + Score.ToString());
                                else
                                    Errors.Add(EnrolmentManager.VerifyFailed + " (" + Mode.Code + ")");
                            }
                        }
                        else
                            Errors.Add(EnrolmentManager.VerifyFailed + " (" + Mode.Code + ")");
                    }
                    else
                    {
                        Errors.Add(EnrolmentManager.VerifyFailed + " (" + Mode.Code + ")");
                        Errors.Add("Failed To Obtain Licence");
                    }
                }
                catch (Exception ex)
                {
                    Score = 0;

                    Errors.Add(EnrolmentManager.VerifyFailed + " (" + Mode.Code + ")");
                    Errors.Add(ex.Message);
                }
            }

            return Score;
        }

        /// <summary>
        /// Matches scan 0 against scan 1 to check that both captures come from the same finger. The
        /// result is cached in EnrolledScore.
        /// </summary>
        public int Enrol(MatchingMode Mode)
        {
            Errors.Clear();

            if (EnrolledScore == null)
            {
                // Set to 0 before trying, so a failure is cached as well: a missing template, no
                // licence or an exception. Repeated calls return 0 until ResetExtractedTemplates
                // runs.
                EnrolledScore = 0;

                try
                {
                    if (VFMatInstance != null)
                    {
                        if (VFTemplates[0] != null && VFTemplates[1] != null)
                        {
                            VFMatInstance.MatchingThreshold = MatchingLevel;
                            EnrolledScore = VFMatInstance.Verify(VFTemplates[0].Template, VFTemplates[1].Template);

                            if (EnrolledScore > 0)
                                Errors.Add(EnrolmentManager.EnrolSuccess + " (" + Mode.Code + ") : Score = " + EnrolledScore.ToString());
                            else
                                Errors.Add(EnrolmentManager.EnrolFailed + " (" + Mode.Code + ")");
                        }
                        else
                            Errors.Add(EnrolmentManager.EnrolFailed + " (" + Mode.Code + ")");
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
                // The cached path adds the same kind of message again, but uses the current call's
                // Mode.Code with the stored score.
                if (EnrolledScore > 0)
                    Errors.Add(EnrolmentManager.EnrolSuccess + " (" + Mode.Code + ") : Score = " + EnrolledScore.ToString());
                else
                    Errors.Add(EnrolmentManager.EnrolFailed + " (" + Mode.Code + ")");
            }

            // EnrolledScore has a value on every path that reaches this line, so Value does not
            // throw.
            return EnrolledScore.Value;
        }

        public PersonPreview Identify(MatchingMode Mode, List<FPrintTemplate> FPrintDB)
        {
            Errors.Clear();

            PersonPreview Person = null;

            // For finger-cell modes, an empty slot 0 or an empty list, returns null with Errors
            // left empty.
            if (!Mode.Code.Equals("FC") && !Mode.Code.Equals("CF") && VFTemplates[0] != null && FPrintDB.Count > 0)
            {
                try
                {
                    if (VFMatInstance != null)
                    {
                        if (VFTemplates[0] != null)
                        {
                            VFMatInstance.MatchingThreshold = MatchingLevel;
                            // The probe is loaded once with IdentifyStart, each candidate is
                            // scored with IdentifyNext, and IdentifyEnd closes the session. Each
                            // score is written back into the caller's list items, zeros included.
                            VFMatInstance.IdentifyStart(VFTemplates[0].Template);

                            List<FPrintTemplate> Matched = new List<FPrintTemplate>();

                            foreach (var item in FPrintDB)
                            {
                                item.Score = VFMatInstance.IdentifyNext(item.Template);

                                if (item.Score > 0)
                                    Matched.Add(item);
                            }

                            VFMatInstance.IdentifyEnd();

                            FPrintTemplate TheMatch = null;

                            // The highest score wins. Because the comparison is strict, ties keep
                            // the earlier entry: scores 40, 55, 55 select the second item.
                            foreach (var item in Matched)
                            {
                                if (TheMatch == null)
                                    TheMatch = item;
                                else if (item.Score > TheMatch.Score)
                                    TheMatch = item;
                            }

                            if (TheMatch != null)
                            {
                                Errors.Add(EnrolmentManager.IdentifySuccess + " (" + Mode.Code + ") : Score = " + TheMatch.Score.ToString());

                                Person = new PersonPreview(TheMatch.PersonId, TheMatch.PersonType);
                            }
                            else
                                Errors.Add(EnrolmentManager.IdentifyFailed + " (" + Mode.Code + ")");
                        }
                        else
                            Errors.Add(EnrolmentManager.IdentifyFailed + " (" + Mode.Code + ")");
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

            return Person;
        }

        /// <summary>
        /// Picks which scan to store. The template with more minutiae wins, and equal counts fall
        /// back to quality, with equal quality choosing slot 1. For example, counts 31 and 30
        /// choose slot 0 whatever the quality, while counts 30 and 30 with quality 60 and 60 choose
        /// slot 1. Returns null unless both slots are filled, and does not touch Errors.
        /// </summary>
        public FPrintTemplate GetTemplate(MatchingMode Mode)
        {
            if (Mode.Code.Equals("FC") || Mode.Code.Equals("CF"))
            {
                if (FCTemplates[0] != null && FCTemplates[1] != null)
                {
                    if (FCTemplates[0].MinutiaCount == FCTemplates[1].MinutiaCount)
                    {
                        if (FCTemplates[0].Quality > FCTemplates[1].Quality)
                            return FCTemplates[0];
                        else
                            return FCTemplates[1];
                    }
                    else if (FCTemplates[0].MinutiaCount > FCTemplates[1].MinutiaCount)
                        return FCTemplates[0];
                    else
                        return FCTemplates[1];
                }
                else
                    return null;
            }
            else
            {
                if (VFTemplates[0] != null && VFTemplates[1] != null)
                {
                    if (VFTemplates[0].MinutiaCount == VFTemplates[1].MinutiaCount)
                    {
                        if (VFTemplates[0].Quality > VFTemplates[1].Quality)
                            return VFTemplates[0];
                        else
                            return VFTemplates[1];
                    }
                    else if (VFTemplates[0].MinutiaCount > VFTemplates[1].MinutiaCount)
                        return VFTemplates[0];
                    else
                        return VFTemplates[1];
                }
                else
                    return null;
            }
        }
    }
}
