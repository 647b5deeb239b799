/*
 * Grades the hardware and software readings of one machine against the requirement entries from a
 * MITARIX response, then folds the grades into one overall status. validate pairs each system item
 * with the first requirement that has the same Meta_key, copies the required spec and help URL
 * onto the item, and sets its Status with a comparison chosen by key. finalResult reads those
 * Status values, so it has to run after validate; it raises systemInformation.status to the most
 * severe grade among the hardware, software and settings items. An exception in one item is logged
 * and that item is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SystemInformation
{
    class SystemValidation
    {
        /// <summary>
        /// Requirement source; only its toolMetaInfo hardwareInfo and softwareInfo arrays are read.
        /// </summary>
        private ISystemInformation_Res mitarixResp;
        public static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SystemValidation));
        private const string DesktopCPU = "Desktop CPU";
        private const string ServerCPU = "Server CPU";
        private const string DesktopCPURegex = @"i[357]-[0-9]+";
        private const string ServerCPURegex = @"E[0-9]-[0-9]+";
        public SystemValidation(ISystemInformation_Res mitarixResp)
        {
            this.mitarixResp = mitarixResp;
        }

        /// <summary>
        /// Items are changed in place through their references; null entries are skipped, and
        /// settingsInfo is not graded here, so its items keep whatever Status they already have.
        /// </summary>
        internal void validate(ref ISystemInformation_Res systemInformation)
        {
            for (int i = 0; i < systemInformation.toolMetaInfo.hardwareInfo.Length; i++)
            {
                try
                {
                    ISysInfo_Res sysinfo = systemInformation.toolMetaInfo.hardwareInfo[i];
                    if (sysinfo != null)
                    {
                        validateHardwareInfo(ref sysinfo);
                    }

                }
                catch (System.Exception ex)
                {
                    log.Error(ex.Message, ex);
                    continue;
                }

            }
            for (int i = 0; i < systemInformation.toolMetaInfo.softwareInfo.Length; i++)
            {
                try
                {
                    ISysInfo_Res sysinfo = systemInformation.toolMetaInfo.softwareInfo[i];
                    if (sysinfo != null)
                    {
                        validateSoftwareInfo(ref sysinfo);
                    }

                }
                catch (System.Exception ex)
                {
                    log.Error(ex.Message, ex);
                    continue;
                }

            }
        }

        private void validateSoftwareInfo(ref ISysInfo_Res sysinfo)
        {
            string key = sysinfo.Meta_key;
            // Meta_key is matched exactly and case-sensitively; if the same key appears twice, the
            // first requirement wins.
            var reqSysinfo = mitarixResp.toolMetaInfo.softwareInfo.Where(a => a.Meta_key.Equals(key)).FirstOrDefault();
            if (reqSysinfo != null)
            {
                sysinfo.Mitarix_Specs = reqSysinfo.Mitarix_Specs;
                sysinfo.HelpUrl = reqSysinfo.HelpUrl;
                switch (sysinfo.Meta_key)
                {
                    case "DOT_NET":
                        // A .NET version below the requirement is graded "Mandatory Failure"
                        // rather than the default "Failure".
                        sysinfo.Status = compareVersion(sysinfo.Sys_Specs, sysinfo.Mitarix_Specs, "Mandatory Failure");
                        break;
                    case "SQL_VERSION":
                        sysinfo.Status = getRecommendedSqlVersion(sysinfo.Sys_Specs, sysinfo.Mitarix_Specs);
                        break;
                    case "SQL_EDITION":
                        sysinfo.Status = getRecommendedSqlEdition(sysinfo.Sys_Specs, sysinfo.Mitarix_Specs);
                        break;

                    case "SQL_INTERNAL_VERSION":
                        sysinfo.Status = "Information";
                        break;
                    default:
                        // An unknown software key that has a requirement keeps its old Status,
                        // even though the specs and help URL were already copied.
                        return;
                        
                }
                
            }
            else
            {
                // Items with no requirement are marked "Information", which the final tally
                // ignores.
                sysinfo.Status = "Information";
            }
        }

        private void validateHardwareInfo(ref ISysInfo_Res sysinfo)
        {
            string key = sysinfo.Meta_key;
            var reqSysinfo = mitarixResp.toolMetaInfo.hardwareInfo.Where(a => a.Meta_key.Equals(key)).FirstOrDefault();
            if (reqSysinfo != null)
            {
                sysinfo.Mitarix_Specs = reqSysinfo.Mitarix_Specs;
                sysinfo.HelpUrl = reqSysinfo.HelpUrl;
                switch (sysinfo.Meta_key)
                {
                    case "RAM":
                        // The unit is removed before the numbers are compared and added again for
                        // display: system "15.9" against required "16" fails, and the item then
                        // shows "15.9GB" and "16GB".
                        sysinfo.Status = compareDouble(sysinfo.Sys_Specs.Replace("GB", string.Empty), sysinfo.Mitarix_Specs.Replace("GB", string.Empty));
                        sysinfo.Mitarix_Specs = sysinfo.Mitarix_Specs + "GB"; sysinfo.Sys_Specs = sysinfo.Sys_Specs + "GB";
                        break;
                    case "RAM_FREE":
                        sysinfo.Status = compareDouble(sysinfo.Sys_Specs.Replace("GB", string.Empty), sysinfo.Mitarix_Specs.Replace("GB", string.Empty));
                        sysinfo.Mitarix_Specs = sysinfo.Mitarix_Specs + "GB"; sysinfo.Sys_Specs = sysinfo.Sys_Specs + "GB";
                        break;
                    case "CPU_CORE":
                        sysinfo.Status = compareDouble(sysinfo.Sys_Specs, sysinfo.Mitarix_Specs);
                        break;
                    case "CPU_NAME":
                        sysinfo.Status = findRecomendedCPU(sysinfo.Sys_Specs, sysinfo.Mitarix_Specs);
                        break;
                    case "OS":
                        sysinfo.Status = "Success";
                        break;
                    case "OS_VER":
                        sysinfo.Status = compareVersion(sysinfo.Sys_Specs, sysinfo.Mitarix_Specs);
                        break;
                    case "OS_ARCH":
                        sysinfo.Status = "Information";
                        break;
                    case "HARDDISK_SIZE":
                        sysinfo.Status = compareDouble(sysinfo.Sys_Specs.Replace("GB", string.Empty), sysinfo.Mitarix_Specs.Replace("GB", string.Empty));
                        sysinfo.Mitarix_Specs = sysinfo.Mitarix_Specs + "GB"; sysinfo.Sys_Specs = sysinfo.Sys_Specs + "GB";
                        break;
                    case "NETWORK_SPEED":
                        sysinfo.Status = compareDouble(sysinfo.Sys_Specs.Replace("Mbps", string.Empty), sysinfo.Mitarix_Specs);
                        sysinfo.Mitarix_Specs = sysinfo.Mitarix_Specs + "Mbps"; sysinfo.Sys_Specs = sysinfo.Sys_Specs + "Mbps";
                        break;
                    case "DHCP_ENABLED":
                        sysinfo.Status = compareBoolean(sysinfo.Sys_Specs.Replace("Mbps", string.Empty), sysinfo.Mitarix_Specs);
                        break;
                    default:
                        // An unknown hardware key that has a requirement gets an empty Status,
                        // which getfinalStatus counts as "Failure".
                        sysinfo.Status = string.Empty;
                        break;
                }
            }
            else
            {
                sysinfo.Status = "Information";
            }
        }

        internal void validateServer(ref ISystemInformation_Res systemInformation)
        {

        }

        /// <summary>
        /// Passes when the system value is at least the required one; text that cannot be parsed
        /// becomes 0.0, so an unreadable requirement lets any non-negative system value pass.
        /// </summary>
        private string compareDouble(string sys_Specs, string mitarix_Specs, string failorwarn = "Failure")
        {
            try
            {
                double systemValue, mitarixValue;
                try { systemValue = double.Parse(sys_Specs); } catch { systemValue = 0.0; }
                try { mitarixValue = double.Parse(mitarix_Specs); } catch { mitarixValue = 0.0; }
                if (systemValue >= mitarixValue) return "Success"; else return failorwarn;
            }
            finally
            {

            }
        }
        private string compareVersion(string sys_Specs, string mitarix_Specs, string failorwarn = "Failure")
        {
            Version systemValue, mitarixValue;
            try { systemValue = new Version(string.Join(".", (sys_Specs + ".0.0.0").Split('.').Take(4))); } catch { systemValue = new Version(); }
            try { mitarixValue = new Version(string.Join(".", (mitarix_Specs + ".0.0.0").Split('.').Take(4))); } catch { mitarixValue = new Version(); }
            if (systemValue >= mitarixValue) return "Success"; else return failorwarn;
        }
        /// <summary>
        /// Requires the two flags to be equal, not ordered; text that cannot be parsed counts as
        /// false, so "yes" against "false" succeeds.
        /// </summary>
        private string compareBoolean(string sys_Specs, string mitarix_Specs, string failorwarn = "Failure")
        {
            try
            {
                bool systemValue, mitarixValue;
                try { systemValue = bool.Parse(sys_Specs); } catch { systemValue = false; }
                try { mitarixValue = bool.Parse(mitarix_Specs); } catch { mitarixValue = false; }
                if (systemValue == mitarixValue) return "Success"; else return failorwarn;
            }
            finally
            {

            }
        }
        /// <summary>
        /// ValidateCPU already catches its own errors; this catch only covers creating the
        /// validator.
        /// </summary>
        private String findRecomendedCPU(string sysCPU, string mitarixCPU)
        {
            try
            {
                Helper.CPUValidator cpuValidator = new Helper.CPUValidator();
                return cpuValidator.ValidateCPU(sysCPU, mitarixCPU);
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message, ex);
                return "Failure";
            }
            finally
            {

            }
        }
        /// <summary>
        /// Editions are ranked Express 1 through Developer 5. Each side takes the first name in
        /// list order that it contains, ignoring case: "Standard Edition (64-bit)" is 3, so it
        /// fails against "Enterprise" (4). An unrecognised side, or a null that makes ToLower
        /// throw, is also "Mandatory Failure".
        /// </summary>
        private string getRecommendedSqlEdition(string sys_Specs, string mitarix_Specs)
        {
            try
            {
                var sysEditionList = new List<SQLEditionCheck>() {
                    new SQLEditionCheck(1,"Express"),
                    new SQLEditionCheck(2,"Workgroup"),
                    new SQLEditionCheck(3,"Standard"),
                    new SQLEditionCheck(4,"Enterprise"),
                    new SQLEditionCheck(5,"Developer")
                };
                SQLEditionCheck sysEdition = sysEditionList.Where(a => sys_Specs.ToLower().Contains(a.edition.ToLower())).FirstOrDefault();
                SQLEditionCheck mitarixEdition = sysEditionList.Where(a => mitarix_Specs.ToLower().Contains(a.edition.ToLower())).FirstOrDefault();
                if (mitarixEdition != null && sysEdition != null)
                    if (sysEdition.edition_rating >= mitarixEdition.edition_rating)
                        return "Success";
                    else
                        return "Mandatory Failure";
                else
                    return "Mandatory Failure";
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message, ex);
                return "Mandatory Failure";
            }
            finally
            {

            }
        }

        private string getRecommendedSqlVersion(string sys_Specs, string mitarix_Specs)
        {
            try
            {
                var sysVersionList = new List<SQLVersionCheck>() {
                    new SQLVersionCheck(1,"2005"),
                    new SQLVersionCheck(2,"2008"),
                    new SQLVersionCheck(3,"2008 R2"),
                    new SQLVersionCheck(4,"2012"),
                    new SQLVersionCheck(5,"2014"),
                    new SQLVersionCheck(6,"2016"),
                    new SQLVersionCheck(7,"2017")
                };
                // Spaces are removed on both sides, and the longest contained name wins, so "SQL
                // Server 2008 R2" matches "2008" and "2008R2" but rates 3; among names of equal
                // length, list order decides.
                SQLVersionCheck sysversion = sysVersionList.Where(a => sys_Specs.Replace(" ", "").Contains(a.version.Replace(" ", ""))).OrderByDescending(a => a.version.Length).FirstOrDefault();
                SQLVersionCheck mitarixVersion = sysVersionList.Where(a => mitarix_Specs.Replace(" ", "").Contains(a.version.Replace(" ", ""))).OrderByDescending(a => a.version.Length).FirstOrDefault();
                if (sysversion != null && mitarixVersion != null)
                    if (sysversion.version_rating >= mitarixVersion.version_rating)
                        return "Success";
                    else
                        return "Mandatory Failure";
                else
                    return "Mandatory Failure";
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message, ex);
                return "Mandatory Failure";
            }
            finally
            {

            }
        }
        /// <summary>
        /// Starts from the status already on systemInformation and folds in hardware, then
        /// software, then settings items.
        /// </summary>
        internal void finalResult(ref ISystemInformation_Res systemInformation)
        {
            for (int i = 0; i < systemInformation.toolMetaInfo.hardwareInfo.Length; i++)
            {
                try
                {
                    ISysInfo_Res sysinfo = systemInformation.toolMetaInfo.hardwareInfo[i];
                    if (sysinfo != null)
                        systemInformation.status = getfinalStatus(ref sysinfo, systemInformation.status);

                }
                catch (System.Exception ex)
                {
                    log.Error(ex.Message, ex);
                    continue;
                }

            }

            for (int i = 0; i < systemInformation.toolMetaInfo.softwareInfo.Length; i++)
            {
                try
                {
                    ISysInfo_Res sysinfo = systemInformation.toolMetaInfo.softwareInfo[i];
                    if (sysinfo != null)
                        systemInformation.status = getfinalStatus(ref sysinfo, systemInformation.status);

                }
                catch (System.Exception ex)
                {
                    log.Error(ex.Message, ex);
                    continue;
                }

            }

            for (int i = 0; i < systemInformation.toolMetaInfo.settingsInfo.Length; i++)
            {
                try
                {
                    ISysInfo_Res sysinfo = systemInformation.toolMetaInfo.settingsInfo[i];
                    if (sysinfo != null)
                        systemInformation.status = getfinalStatus(ref sysinfo, systemInformation.status);

                }
                catch (System.Exception ex)
                {
                    log.Error(ex.Message, ex);
                    continue;
                }

            }
        }

        /// <summary>
        /// "Information" leaves the running status as it is; any other unrecognised value,
        /// including an empty one, counts as "Failure", and a null Status throws and causes
        /// finalResult to skip the item.
        /// </summary>
        private string getfinalStatus(ref ISysInfo_Res sysinfo, string status)
        {
            if (sysinfo.Status.Equals("Success"))
            {
                return getfinalResp("Success", status);
            }

            else if (sysinfo.Status.Equals("Failure"))
            {
                return getfinalResp("Failure", status);
            }

            else if (sysinfo.Status.Equals("Warning"))
            {
                return getfinalResp("Warning", status);
            }
            else if (sysinfo.Status.Equals("Mandatory Failure"))
            {
                return getfinalResp("Mandatory Failure", status);
            }
            else if (sysinfo.Status.Equals("Information"))
            {
                return status;
            }
            else
                return getfinalResp("Failure", status);
        }
        /// <summary>
        /// Returns the more severe of the two by list position: a running "Warning" with a current
        /// "Failure" gives "Failure" (2 &gt; 1), while a running "Mandatory Failure" stays. A
        /// running status not in the list has index -1, so any listed current status replaces it.
        /// </summary>
        private String getfinalResp(string currentStatus, string finalStatus)
        {
            var severity = new List<string>() { "Success", "Warning", "Failure", "Mandatory Failure" };
            if (finalStatus == "Success")
            {
                if (currentStatus.Equals("Success"))
                    return "Success";
                else return currentStatus;
            }
            else if (severity.IndexOf(currentStatus) > severity.IndexOf(finalStatus))
                return currentStatus;
            else
                return finalStatus;
        }
    }
}
