namespace SystemInformation
{
    /// <summary>
    /// The result as it is posted to MITARIX, without what only the local caller reads.
    /// </summary>
    public class ISystemInformation_MITARIXPost
    {
        public string customerId { get; set; }
        public string UUID { get; set; }
        public string installationType { get; set; }
        public string tilName { get; set; }
        public string ranBy { get; set; }
        public string systemName { get; set; }
        public int timestamp { get; set; }
        public string status { get; set; }
        public string statusRemarks { get; set; }
        public ToolResult_Res toolMetaInfo { get; set; }
    }
}
