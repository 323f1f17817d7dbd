namespace UserManager.Model
{
    // One row of UM_EnrolmentSettings: a matching mode in use
    public class EnrolmentSetting
    {
        public string Code { get; set; } = "";
        public int Id { get; set; }
        public bool IsEncrypted { get; set; }
    }

    // One row of UM_EnrolmentSecurityLevels
    public class EnrolmentSecurityLevel
    {
        public bool IsDefault { get; set; }
        public int ImageQuality { get; set; }
        public int EnrolSecLevel { get; set; }
        public int VerifySecLevel { get; set; }
        public int NTThreshold { get; set; }
        public int IVSimilarity { get; set; }
        public int CaptureTimeout { get; set; }
    }
}
