/*
 * One run's full result: who ran it, where and when, its status with remarks, and the nested
 * checks in toolMetaInfo. It also holds isSATMadantory and mitarixRespMessage, which
 * ISystemInformation_MITARIXPost leaves out.
 */
namespace SystemInformation
{
    public class ISystemInformation_Res
    {
        public string customerId { get; set; }
        public string installationType { get; set; }
        public string tilName { get; set; }
        public string ranBy { get; set; }
        public string UUID { get; set; }
        public string systemName { get; set; }
        public int timestamp { get; set; }
        public string status { get; set; }
        public string statusRemarks { get; set; }
        public bool isSATMadantory { get; set; }
        public string mitarixRespMessage { get; set; }
        public ToolResult_Res toolMetaInfo { get; set; }
    }
}
