namespace SystemInformation
{
    /// <summary>
    /// What MITARIX sends a CLIENT run: its own requirements, the server's requirements and the server's last posted result.
    /// </summary>
    public class ISystemInformation_Res_Client : ISystemInformation_Res
    {
        public ToolResult_Res serverMetaInfo { get; set; }
        public ToolResult_Res lastServerResultMetaInfo { get; set; }
    }
}
