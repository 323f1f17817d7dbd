/*
 * Declares what a matching engine offers: licensing by mode and key, template extraction from
 * scanner images by scan index, then verify, enrol or identify, with errors gathered in Errors.
 */
namespace UserManager.Model
{
    public interface IMatchingEngine
    {
        List<string> Errors { get; }
        bool Licensed { get; }
        string HWID { get; }
        int MatchingLevel { get; set; }

        void ResetEngine();
        void ResetExtractedTemplates();
        bool SetLicence(string Mode, string LicenceKey);
        bool Extract(MatchingMode Mode, byte[] ScannerImage, int ScanIndex);
        int Verify(MatchingMode Mode);
        int Enrol(MatchingMode Mode);
        PersonPreview Identify(MatchingMode Mode, List<FPrintTemplate> FPrintDB);
        FPrintTemplate GetTemplate(MatchingMode Mode);
    }
}
