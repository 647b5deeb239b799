/*
 * Groups the check results into hardware, software and settings arrays, with the raw InfoModel
 * beside them.
 */
namespace SystemInformation
{
    public class ToolResult_Res
    {
        public ISysInfo_Res[] hardwareInfo { get; set; }
        public ISysInfo_Res[] softwareInfo { get; set; }
        public ISysInfo_Res[] settingsInfo { get; set; }
        public InfoModel infoModel { get; set; }
    }
}
