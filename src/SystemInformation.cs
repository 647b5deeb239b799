/*
 * Collects a local Windows machine's hardware, software and settings through WMI, the registry,
 * culture APIs and an external command, and grades them against a requirement document fetched
 * through MITARIXUtil. The constructor parses the request JSON into the result object and sets the
 * static MITARIXUtil.mitarixUrl, so it must run before getSystemInfo. getSystemInfo fetches the
 * requirement document first. runSystemInfo then fills systemInformation in place through helpers
 * that append ISysInfo_Res rows (key, name, found value, expected value, status) to shared lists,
 * and SystemValidation grades them. For client installs the server's stored results are graded
 * too, and the outcome is written as HTML and JSON and, when required, posted.
 */
using System;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using System.Management;
using SystemInformation.Util;
using log4net.Config;
using Newtonsoft.Json.Linq;
using log4net;
using Microsoft.Win32;
using System.Windows.Forms;

namespace SystemInformation
{
    /// <summary>
    /// One instance handles one run: the result and the parsed responses live in fields, so calling
    /// getSystemInfo again writes into the same result object.
    /// </summary>
    public class SystemInformation
    {
        /// <summary>
        /// Result object that every collector and validator writes into and that getSystemInfo
        /// finally serializes; the constructor creates it with an empty toolMetaInfo so later steps
        /// can set its members.
        /// </summary>
        private ISystemInformation_Res systemInformation;
        /// <summary>
        /// Requirement document used as the reference for SystemValidation and read for
        /// isSATMadantory; it is the same object as mitarixResp_Client when the client-shaped parse
        /// works.
        /// </summary>
        private ISystemInformation_Res mitarixResp;
        /// <summary>
        /// Stays null unless the response deserializes as the client shape; runSystemInfo treats
        /// null as having no server details for a client install.
        /// </summary>
        private ISystemInformation_Res_Client mitarixResp_Client;

        /// <summary>
        /// Connectivity targets loaded by getSettingsInfo from Data.getCheckURL; each one becomes a
        /// settings row.
        /// </summary>
        public List<SOLBENIAUrl> solbeniaURL { get; set; }

        public string custID { get; set; }

        /// <summary>
        /// Decides whether runSystemInfo also grades the server data carried in the response; set
        /// from ISCLIENT in the constructor.
        /// </summary>
        public bool isClient { get; set; }

        public string insPath { get; set; }

        /// <summary>
        /// Shared log4net logger for every instance; its settings are loaded by the constructor
        /// from the config file.
        /// </summary>
        public static readonly ILog log = LogManager.GetLogger(typeof(SystemInformation));

        /// <summary>
        /// Expects a JSON object with CUSTOMER_ID, MITARIX_URL, ISCLIENT (a boolean) and RAN_BY,
        /// plus TIL_NAME when ISCLIENT is true; a missing key makes the indexer return null and the
        /// ToString call throws, so construction fails before any scanning.
        /// </summary>
        public SystemInformation(string reqJson)
        {
            // log4net is configured from SystemInformation.dll.config in the current working
            // directory, not the assembly folder, so launching from another directory looks for
            // the file there.
            XmlConfigurator.Configure(new FileInfo(Path.Combine(Environment.CurrentDirectory,"SystemInformation.dll.config")));
            systemInformation = new ISystemInformation_Res();
            systemInformation.toolMetaInfo = new ToolResult_Res();
            // The raw request is logged before parsing, so a malformed request still appears in
            // the log.
            log.Info(reqJson);
            JObject json = JObject.Parse(reqJson);

            systemInformation.customerId = json["CUSTOMER_ID"].ToString();

            // Static assignment: the URL is shared by every MITARIXUtil call in the process, and
            // the most recently constructed instance sets it.
            MITARIXUtil.mitarixUrl = json["MITARIX_URL"].ToString();
            // The explicit bool cast throws if ISCLIENT is absent or null.
            if ((bool)json["ISCLIENT"])
            {
                isClient = true;
                systemInformation.installationType = "CLIENT";
                systemInformation.tilName = json["TIL_NAME"].ToString();
            }
            else
            {
                isClient = false;
                systemInformation.installationType = "SERVER";
                // Server runs use the fixed tilName SERVER instead of reading TIL_NAME, so that
                // key may be absent for them.
                systemInformation.tilName = "SERVER";
            }

            systemInformation.ranBy = json["RAN_BY"].ToString();
        }

        /// <summary>
        /// Runs the whole check and returns the result as indented JSON. The requirement fetch
        /// needs the device UUID and must succeed before scanning, because grading depends on it.
        /// After scanning, the HTML report and the local JSON copy are written, and the post comes
        /// last.
        /// </summary>
        public string getSystemInfo()
        {
            // The local copy of the result goes under a fixed subfolder of the user's local
            // application data; the folder is created below if it is missing.
            string fPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.Combine(@"EvveVo", "SATResult.json"));
            string respContent = string.Empty;
            try
            {
                respContent = MITARIXUtil.getSysInfoFromMITARIX(systemInformation.customerId, getDeviceUUID(), systemInformation.installationType);
            }
            catch (Exception ex)
            {
                // If the fetch throws, no scan runs and nothing is written: the caller gets only
                // the constructor fields plus the exception text in mitarixRespMessage.
                systemInformation.mitarixRespMessage = ex.Message;
                return JsonConvert.SerializeObject(systemInformation, Formatting.Indented);
            }

            // The client shape is tried first; when it throws, the plain shape is used and
            // mitarixResp_Client stays null, which marks a client run as having no server details.
            try
            {
                mitarixResp_Client = JsonConvert.DeserializeObject<ISystemInformation_Res_Client>(respContent);
                mitarixResp = mitarixResp_Client;
            }
            catch (Exception)
            {
                mitarixResp = JsonConvert.DeserializeObject<ISystemInformation_Res>(respContent);
            }

            // Fills and grades systemInformation in place; exceptions from grading are logged
            // inside it, but exceptions from the collectors themselves propagate out of
            // getSystemInfo.
            runSystemInfo();
            // The HTML report goes to output.html in the current working directory, replacing any
            // earlier one.
            saveAsHtml(Path.Combine(Environment.CurrentDirectory,"output.html"),systemInformation);
            string resContent = JsonConvert.SerializeObject(systemInformation, Formatting.Indented);
            if (!Directory.Exists(Path.GetDirectoryName(fPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fPath));
            }
            File.WriteAllText(fPath, resContent);

            // Round-trips the full JSON through ISystemInformation_MITARIXPost so the posted body
            // holds only the members that type declares, while the saved and returned JSON keep
            // everything.
            string resContent_MITARIX = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<ISystemInformation_MITARIXPost>(resContent));
            // Posting happens only when the requirement document sets isSATMadantory, and any
            // posting error is swallowed so the caller still gets the local result.
            if (mitarixResp.isSATMadantory)
            {
                try
                {
                    MITARIXUtil.postSysInfoToMITARIX(resContent_MITARIX);
                }
                catch (Exception)
                { }
            }

            return resContent;
        }

        /// <summary>
        /// Hands the target path and the filled result to HtmlUtil, which does the rendering.
        /// </summary>
        private void saveAsHtml(string filepath, ISystemInformation_Res sysinfo)
        {
            HtmlUtil util = new HtmlUtil( filepath,sysinfo);
            util.writeHTML();
        }

        /// <summary>
        /// Collects first, then grades. infoModel is created first because getHardwareInfo and
        /// getSoftwareInfo store network, drive and SQL details in it. The timestamp records when
        /// collection ended, in Unix seconds.
        /// </summary>
        private void runSystemInfo()
        {
            systemInformation.toolMetaInfo.infoModel = new InfoModel();
            systemInformation.UUID = getDeviceUUID();
            systemInformation.systemName = Dns.GetHostName();
            systemInformation.toolMetaInfo.hardwareInfo = getHardwareInfo(ref systemInformation).ToArray();
            systemInformation.toolMetaInfo.softwareInfo = getSoftwareInfo(ref systemInformation).ToArray();
            systemInformation.toolMetaInfo.settingsInfo = getSettingsInfo().ToArray();
            systemInformation.timestamp = getCurrentUnixTimestamp();
            try
            {
                // Grades the local rows against the requirement document; an exception here is
                // only logged, leaving status and remarks as they stood at that point.
                SystemValidation validation = new SystemValidation(mitarixResp);
                validation.validate(ref systemInformation);
                // status is preset between validate and finalResult, so it stays Success unless
                // finalResult changes it, and the remark is then chosen from the final value.
                systemInformation.status = "Success";
                validation.finalResult(ref systemInformation);
                // Any value other than exactly Success, such as Failure or Mandatory Failure, gets
                // the not-compatible remark.
                if (systemInformation.status.Equals("Success"))
                {
                    systemInformation.statusRemarks = "Your System is compatible, Please Proceed for Installation";
                }
                else
                {
                    systemInformation.statusRemarks = "Your System Does not meet EvveVo System Recomendation.";
                }

                systemInformation.isSATMadantory = mitarixResp.isSATMadantory;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }
            finally
            { }

            // Client runs also grade the server. The client response carries the server's
            // requirements and its last scan, and a failing server downgrades an otherwise
            // successful client result.
            if (isClient)
            {
                try
                {
                    // Without the client-shaped response there is nothing to grade the server
                    // with. A local Success becomes Failure with a remark saying the server was
                    // not checked, while an existing failure is left as it is.
                    if (mitarixResp_Client == null)
                    {
                        if (systemInformation.status.Equals("Success"))
                        {
                            systemInformation.status = "Failure";
                            systemInformation.statusRemarks = "Your Client System is compatible, But your server details were not available, so the same is not checked";
                        }
                        return;
                    }

                    // Rebuilds the response's toolMetaInfo from server data so it can be validated
                    // like a local scan; this replaces arrays inside mitarixResp_Client, which
                    // mitarixResp also references.
                    migrateServerInfo(ref mitarixResp_Client);
                    // Copied into a base-typed local because validate and finalResult take the
                    // base type by ref.
                    ISystemInformation_Res _mitarixResp_Client = mitarixResp_Client;
                    SystemValidation validation_client = new SystemValidation(mitarixResp_Client);
                    validation_client.validate(ref _mitarixResp_Client);
                    validation_client.finalResult(ref _mitarixResp_Client);
                    // Only these two server statuses affect the result. Example: a local Success
                    // plus a server Failure gives Failure with the remark to run the tool on the
                    // server, while a local Failure plus a server Mandatory Failure keeps the
                    // local status and only replaces its remark.
                    if (_mitarixResp_Client.status.Equals("Failure") || _mitarixResp_Client.status.Equals("Mandatory Failure"))
                    {
                        if (systemInformation.status.Equals("Success"))
                        {
                            systemInformation.status = "Failure";
                            systemInformation.statusRemarks = "Your Client System is compatible, But your Server Machine is not Compatible, Please run SAT tool on server to get detailed info";
                        }
                        else
                        {
                            systemInformation.statusRemarks = "Your Client and server does not meet EvveVo Recomendation";
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message, ex);
                }
                finally
                { }
            }

        }

        /// <summary>
        /// Fills the client response's toolMetaInfo with one row per requirement key, pairing
        /// serverMetaInfo (requirements) with lastServerResultMetaInfo (the server's last measured
        /// values), for hardware, settings and software in turn.
        /// </summary>
        private void migrateServerInfo(ref ISystemInformation_Res_Client mitarixResp_Client)
        {
            mitarixResp_Client.toolMetaInfo.hardwareInfo = getMergedInfo(mitarixResp_Client.serverMetaInfo.hardwareInfo, mitarixResp_Client.lastServerResultMetaInfo.hardwareInfo);
            mitarixResp_Client.toolMetaInfo.settingsInfo = getMergedInfo(mitarixResp_Client.serverMetaInfo.settingsInfo, mitarixResp_Client.lastServerResultMetaInfo.settingsInfo);
            mitarixResp_Client.toolMetaInfo.softwareInfo = getMergedInfo(mitarixResp_Client.serverMetaInfo.softwareInfo, mitarixResp_Client.lastServerResultMetaInfo.softwareInfo);
        }

        /// <summary>
        /// Joins by Meta_key. Each requirement row keeps its key and Mitarix_Specs and takes
        /// Meta_Name and Sys_Specs from the first measured row with the same key, leaving the
        /// status empty for the validator. Example: requirement RAM with spec 8 and measured RAM 16
        /// give the row RAM, System RAM, 16, 8. Output follows the requirement order, and measured
        /// rows without a requirement are dropped.
        /// </summary>
        private ISysInfo_Res[] getMergedInfo(ISysInfo_Res[] info_mitarix, ISysInfo_Res[] info_sys)
        {
            List<ISysInfo_Res> meta_info = new List<ISysInfo_Res>();
            try
            {
                // If a requirement key has no measured row, FirstOrDefault yields null and reading
                // its members throws; the catch then logs and returns only the rows built before
                // that key. A null input array also ends in the catch.
                for (int i = 0; i < info_mitarix.Length; i++)
                {
                    meta_info.Add(new ISysInfo_Res(info_mitarix[i].Meta_key, info_sys.Where(a => a.Meta_key.Equals(info_mitarix[i].Meta_key)).FirstOrDefault().Meta_Name, info_sys.Where(a => a.Meta_key.Equals(info_mitarix[i].Meta_key)).FirstOrDefault().Sys_Specs, info_mitarix[i].Mitarix_Specs, string.Empty));
                }
                return meta_info.ToArray();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return meta_info.ToArray();
            }
            finally
            {
                meta_info = null;
            }

        }

        /// <summary>
        /// Builds the settings rows in a fixed order, then adds one row per connectivity target.
        /// The local checks have no catch here, so an exception from one of them ends the whole
        /// list and propagates to runSystemInfo, while the URL checks catch errors per URL.
        /// </summary>
        private List<ISysInfo_Res> getSettingsInfo()
        {
            try
            {
                List<ISysInfo_Res> settings = new List<ISysInfo_Res>();
                getScreenResolution(ref settings);
                getTimeZone(ref settings);
                getShortDateFormat(ref settings);
                getTimeFormat(ref settings);
                getSystemLanguage(ref settings);
                getSystemCultre(ref settings);
                getInputLanguage(ref settings);
                getWorkGroup(ref settings);
                getUserGroup(ref settings);
                getUserSystemName(ref settings);
                getUACSettings(ref settings);
                getPasswordComplexity(ref settings);
                // Also stored on the public solbeniaURL property, so the list stays readable after
                // the run.
                solbeniaURL = Data.getCheckURL();
                #region URLCONNETION CHECk
                foreach (var _url in solbeniaURL)
                {
                    try
                    {
                        Communication com = new Communication();
                        // A non-null reply from urlRequest counts as reachable (Success), while
                        // null or an exception gives Warning. Each row uses the URL key as both
                        // key and name and the address as the found value, with no expected value.
                        if (com.urlRequest(_url.urlAddr, "GET", "") != null)
                        {
                            settings.Add(new ISysInfo_Res(_url.urlKey, _url.urlKey, _url.urlAddr, string.Empty, "Success"));
                        }
                        else
                        {
                            settings.Add(new ISysInfo_Res(_url.urlKey, _url.urlKey, _url.urlAddr, string.Empty, "Warning"));
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.Message, ex);
                        settings.Add(new ISysInfo_Res(_url.urlKey, _url.urlKey, _url.urlAddr, string.Empty, "Warning"));
                    }
                    finally
                    { }
                }
                #endregion
                return settings;
            }
            finally
            { }
        }
        /// <summary>
        /// Software rows: the .NET version from the registry, antivirus and firewall names from
        /// Security Center, and SQL details. The ref parameter is used only to store the remaining
        /// SQL instances in infoModel.
        /// </summary>
        private List<ISysInfo_Res> getSoftwareInfo(ref ISystemInformation_Res sysinfo)
        {
            List<ISysInfo_Res> software = null;
            try
            {
                software = new List<ISysInfo_Res>();
                software.Add(new ISysInfo_Res("DOT_NET","Dot Net Version",DataRegistry.getDotNETVersionFromRegistry(),string.Empty));
                software.Add(new ISysInfo_Res("ANTIVIRUS", "AntiVirus", getAntiVirus(), string.Empty));
                software.Add(new ISysInfo_Res("FIREWALL", "Firewall", getFirewall(), string.Empty));
                List<InstalledSQLInstances> installedSQLInfo = null;
                try
                {
                    DetectSQL detectSQL = new DetectSQL();
                    installedSQLInfo = detectSQL.getSQLInstances();
                    // Picks the instance whose name equals the fixed name, ignoring case. Only
                    // that instance yields the three SQL rows, and it is removed so InstalledSQL
                    // lists the others. When no such instance exists, Remove(null) leaves the list
                    // unchanged.
                    var solbeniaDBKeys = installedSQLInfo.Where(a => a.Name.Equals("solbenia", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    installedSQLInfo.Remove(solbeniaDBKeys);
                    if (solbeniaDBKeys != null)
                    {
                        software.Add(new ISysInfo_Res("SQL_VERSION", "SQL Version", solbeniaDBKeys.Version, string.Empty));
                        software.Add(new ISysInfo_Res("SQL_EDITION", "SQL Edition", solbeniaDBKeys.Edition, string.Empty));
                        software.Add(new ISysInfo_Res("SQL_INTERNAL_VERSION", "SQL Internal Version", solbeniaDBKeys.InternalVersion, string.Empty));
                    }
                    
                    // Needs infoModel to exist, which runSystemInfo sets up before calling this.
                    sysinfo.toolMetaInfo.infoModel.InstalledSQL = installedSQLInfo.ToArray();
                }
                finally
                {
                    installedSQLInfo = null;
                }
                return software;
            }
            finally
            {
                // Clearing the local in finally does not affect the caller, because the return
                // value is already taken.
                software = null;
            }
           
        }
        /// <summary>
        /// Hardware rows come from WMI single-value lookups. The connected adapter adds NETWORK
        /// rows marked Information, while the remaining adapters and the fixed drives go into
        /// infoModel instead of rows.
        /// </summary>
        private List<ISysInfo_Res> getHardwareInfo(ref ISystemInformation_Res sysinfo)
        {
            List<ISysInfo_Res> hardware = null;
            List<INetwork> netDetails = null;
            INetwork connectedNW = null;
            try
            {
                hardware = new List<ISysInfo_Res>();
                // Values are stored as strings: RAM figures in GB with two decimals, disk size in
                // whole GB.
                hardware.Add(new ISysInfo_Res("RAM", "System RAM", getRAM().ToString(), string.Empty));
                hardware.Add(new ISysInfo_Res("RAM_FREE", "Free RAM", getFreeRAM().ToString(), string.Empty));
                hardware.Add(new ISysInfo_Res("CPU_CORE", "Physical CPU Core", getCPUCore().ToString(), string.Empty));
                hardware.Add(new ISysInfo_Res("CPU_NAME", "CPU Name", getCPUName().ToString(), string.Empty));
                hardware.Add(new ISysInfo_Res("OS", "Operating System", getOSName().ToString(), string.Empty));
                hardware.Add(new ISysInfo_Res("OS_VER", "Operating System Version", getOSVersion().ToString(), string.Empty));
                hardware.Add(new ISysInfo_Res("OS_ARCH", "Operating System Architecture", getOSArchitecture().ToString(), string.Empty));
                hardware.Add(new ISysInfo_Res("HARDDISK_ID", "Harddisk ID", getHardDiskID().ToString(), string.Empty));
                hardware.Add(new ISysInfo_Res("HARDDISK_SIZE", "Harddisk Size", getHardDiskSize().ToString(), string.Empty));
                hardware.Add(new ISysInfo_Res("HARDDISK_MODEL", "Harddisk ConstData", getHardDiskModel().ToString(), string.Empty));
                netDetails = getNetworkInterface();
                
                // IsConnected here reflects ipenabled, which getNetworkInformation set; only the
                // first such adapter is reported as rows.
                connectedNW = netDetails.Where(a => a.IsConnected).FirstOrDefault();
                if (connectedNW != null)
                {
                    hardware.Add(new ISysInfo_Res("NETWORK_NAME", "Network Name", connectedNW.IName, string.Empty, "Information"));
                    hardware.Add(new ISysInfo_Res("NETWORK_TYPE", "Network Type", connectedNW.IType, string.Empty, "Information"));
                    // Speed was already divided by 1024² in getNetworkInterfaces; for example, a
                    // 1000000000 bit/s link gives 953.674… and is shown as 953.67.
                    hardware.Add(new ISysInfo_Res("NETWORK_SPEED", "Network Speed", Math.Round(Convert.ToDouble(connectedNW.Speed),2).ToString(), string.Empty, "Information"));
                    hardware.Add(new ISysInfo_Res("DHCP_ENABLED", "DHCP Enabled", connectedNW.IsDhcpEnabled.ToString(), string.Empty, "Information"));
                    hardware.Add(new ISysInfo_Res("IP_ADDRESS", "IP Address", connectedNW.IpAddress, string.Empty, "Information"));

                    // The reported adapter is removed so infoModel.networks holds only the other
                    // physical adapters.
                    netDetails.Remove(connectedNW);
                }

                sysinfo.toolMetaInfo.infoModel.networks = netDetails.ToArray();
                sysinfo.toolMetaInfo.infoModel.drives = getDriveInfo().ToArray();
                return hardware;
            }
            finally
            {
                hardware = null;
                netDetails = null;
                connectedNW = null;
            }

        }
        /// <summary>
        /// Lists only fixed drives that are ready; IsReady is checked first because reading the
        /// size or label of a drive that is not ready throws.
        /// </summary>
        private List<IDrive> getDriveInfo()
        {
            List<IDrive> driveinfo = null;
            try
            {
                driveinfo = new List<IDrive>();
                foreach (var drive in DriveInfo.GetDrives())
                {
                    if (drive.DriveType == DriveType.Fixed)
                    {
                        if (drive.IsReady)
                        {
                            // Sizes are passed in bytes, as DriveInfo reports them.
                            driveinfo.Add(new IDrive(drive.Name, drive.VolumeLabel, drive.DriveFormat, drive.TotalSize, drive.AvailableFreeSpace));
                        }
                    }
                }
                return driveinfo;
            }
            finally
            {
                driveinfo = null;
            }
        }

        /// <summary>
        /// TotalVisibleMemorySize is in kilobytes, so dividing by 1024² gives GB; for example,
        /// 16777216 KB yields 16. An empty WMI result makes Double.Parse throw.
        /// </summary>
        private double getRAM()
        {
            return Math.Round(Double.Parse(getInfoFromSystem("Win32_OPeratingSystem", "TotalVisibleMemorySize")) / Math.Pow(1024, 2), 2);
        }

        /// <summary>
        /// Applies the same KB-to-GB conversion to FreePhysicalMemory, rounded to two decimals; for
        /// example, 4194304 KB gives 4.
        /// </summary>
        private double getFreeRAM()
        {
            return Math.Round(Double.Parse(getInfoFromSystem("Win32_OPeratingSystem", "FreePhysicalMemory")) / Math.Pow(1024, 2), 2);
        }

        /// <summary>
        /// Reads the core count of the first processor object only, since getInfoFromSystem stops
        /// at the first match.
        /// </summary>
        private double getCPUCore()
        {
            return Double.Parse(getInfoFromSystem("Win32_Processor", "numberofcores"));
        }

        /// <summary>
        /// Reads the logical processors of the first processor object with the same single-value
        /// lookup.
        /// </summary>
        private double getCPULogicalCore()
        {
            return Double.Parse(getInfoFromSystem("Win32_Processor", "numberoflogicalprocessors"));
        }

        private string getCPUName()
        {
            return getInfoFromSystem("Win32_Processor", "name");
        }

        private string getOSName()
        {
            return getInfoFromSystem("Win32_OperatingSystem", "caption");
        }

        private string getOSVersion()
        {
            return getInfoFromSystem("Win32_OperatingSystem", "version");
        }

        private string getOSArchitecture()
        {
            return getInfoFromSystem("Win32_OperatingSystem", "OSArchitecture");
        }

        /// <summary>
        /// Serial of the first disk returned, trimmed of surrounding spaces.
        /// </summary>
        private string getHardDiskID()
        {
            return getInfoFromSystem("Win32_DiskDrive", "serialnumber").Trim();
        }

        /// <summary>
        /// Size is in bytes; dividing by 1024³ and rounding to a whole number gives GB. For
        /// example, 500107862016 bytes gives 465.76, shown as 466.
        /// </summary>
        private double getHardDiskSize()
        {
            return Math.Round(Double.Parse(getInfoFromSystem("Win32_DiskDrive", "SIZE")) / Math.Pow(1024, 3));
        }

        private string getHardDiskModel()
        {
            return getInfoFromSystem("Win32_DiskDrive", "Model");
        }

        /// <summary>
        /// The SMBIOS UUID, used both for the requirement fetch and as systemInformation.UUID.
        /// </summary>
        private string getDeviceUUID()
        {
            return getInfoFromSystem("Win32_ComputerSystemProduct", "UUID");
        }
        /// <summary>
        /// Queries AntiVirusProduct in both the SecurityCenter2 and SecurityCenter namespaces and
        /// merges the names. Both set and equal gives one name, both set and different gives "A,B",
        /// one set gives that one, and none gives empty. Each query returns only the first product,
        /// and an absent namespace just yields an empty string because getInfoFromSystem catches
        /// the error.
        /// </summary>
        private string getAntiVirus()
        {
            string antivirusName = string.Empty;
            string antivirusName_component = string.Empty;
            try
            {
                antivirusName = getInfoFromSystem("AntiVirusProduct", "displayName", string.Empty, "SecurityCenter2");
                antivirusName_component = getInfoFromSystem("AntiVirusProduct", "displayName", string.Empty, "SecurityCenter");
                if (!string.IsNullOrEmpty(antivirusName) && !string.IsNullOrEmpty(antivirusName_component))
                {
                    if (antivirusName.Equals(antivirusName_component))
                    {
                        return antivirusName;
                    }
                    else
                    {
                        return string.Format("{0},{1}", antivirusName, antivirusName_component);
                    }
                }
                else if (!string.IsNullOrEmpty(antivirusName_component))
                {
                    return antivirusName_component;
                }
                else if (!string.IsNullOrEmpty(antivirusName))
                {
                    return antivirusName;
                }
                else
                {
                    return string.Empty;
                }
            }
            finally
            {
                antivirusName = null;
                antivirusName_component = null;
            }
        }
        /// <summary>
        /// Uses the same merge rule as getAntiVirus, applied to FIREWALLPRODUCT.
        /// </summary>
        private string getFirewall()
        {
            string firewallName = string.Empty;
            string firewallName_component = string.Empty;
            try
            {
                firewallName = getInfoFromSystem("FIREWALLPRODUCT", "displayName", string.Empty, "SecurityCenter2");
                firewallName_component = getInfoFromSystem("FIREWALLPRODUCT", "displayName", string.Empty, "SecurityCenter");
                if (!string.IsNullOrEmpty(firewallName) && !string.IsNullOrEmpty(firewallName_component))
                {
                    if (firewallName.Equals(firewallName_component))
                    {
                        return firewallName;
                    }
                    else
                    {
                        return string.Format("{0},{1}", firewallName, firewallName_component);
                    }
                }
                else if (!string.IsNullOrEmpty(firewallName_component))
                {
                    return firewallName_component;
                }
                else if (!string.IsNullOrEmpty(firewallName))
                {
                    return firewallName;
                }
                else
                {
                    return string.Empty;
                }
            }
            finally
            {
                firewallName = null;
                firewallName_component = null;
            }
        }
        /// <summary>
        /// Passes at 1024 x 768 or more in both directions, read from the first video controller;
        /// for example, 1366 x 768 passes and 1280 x 720 fails on height. An empty WMI value makes
        /// Convert.ToInt32 throw, and nothing here catches it.
        /// </summary>
        private void getScreenResolution(ref List<ISysInfo_Res> settingsinfo)
        {
            int x = 0;
            int y = 0;
            try
            {
                x = Convert.ToInt32(getInfoFromSystem("Win32_VideoController", "currenthorizontalresolution"));
                y = Convert.ToInt32(getInfoFromSystem("Win32_VideoController", "currentverticalresolution"));
                if (x >= 1024 && y >= 768)
                {
                    settingsinfo.Add(new ISysInfo_Res("SYSTEM_RESOLUTION", "System Resolution", string.Format("{0} x {1}", x, y), "1024 x 768", "Success"));
                }
                else
                {
                    settingsinfo.Add(new ISysInfo_Res("SYSTEM_RESOLUTION", "System Resolution", string.Format("{0} x {1}", x, y), "1024 x 768", "Failure"));
                }
            }
            finally
            {
                x = 0;
                y = 0;
            }
        }

        /// <summary>
        /// Success when the culture's short date pattern is a substring of MM/dd/yyyy, otherwise
        /// Information; for example, MM/dd/yyyy matches and dd.MM.yyyy does not.
        /// </summary>
        private void getShortDateFormat(ref List<ISysInfo_Res> settingsinfo)
        {
            string dateFormat = string.Empty;
            try
            {
                dateFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if ("MM/dd/yyyy".Contains(dateFormat))
                {
                    settingsinfo.Add(new ISysInfo_Res("SHORT_DATE_FORMAT", "Short Date Format", dateFormat, "MM/dd/yyyy", "Success"));
                }
                else
                {
                    settingsinfo.Add(new ISysInfo_Res("SHORT_DATE_FORMAT", "Short Date Format", dateFormat, "MM/dd/yyyy", "Information"));
                }
            }
            finally
            {
                dateFormat = null;
            }
        }
        
        /// <summary>
        /// Applies the same substring test to ShortTimePattern against hh:mm:ss tt. For example,
        /// hh:mm passes, while h:mm tt does not because it is not a contiguous part of hh:mm:ss tt.
        /// </summary>
        private void getTimeFormat(ref List<ISysInfo_Res> settingsinfo)
        {
            string timeFormat = string.Empty;
            try
            {
                timeFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
                if ("hh:mm:ss tt".Contains(timeFormat))
                {
                    settingsinfo.Add(new ISysInfo_Res("TIME_FORMAT", "Time Format", timeFormat, "hh:mm:ss tt", "Success"));
                }
                else
                {
                    settingsinfo.Add(new ISysInfo_Res("TIME_FORMAT", "Time Format", timeFormat, "hh:mm:ss tt", "Information"));
                }
            }
            finally
            {
                timeFormat = null;
            }
        }

        /// <summary>
        /// Uses the Windows Forms input language of the current thread; only en-US, ignoring case,
        /// counts as Success.
        /// </summary>
        private void getInputLanguage(ref List<ISysInfo_Res> settingsinfo)
        {
            string inputLanguage = string.Empty;
            try
            {
                inputLanguage = InputLanguage.CurrentInputLanguage.Culture.ToString();
                if (inputLanguage.Equals("en-US", StringComparison.InvariantCultureIgnoreCase))
                {
                    settingsinfo.Add(new ISysInfo_Res("INPUT_LANGUAGE", "Input Language", inputLanguage, "en-US", "Success"));
                }
                else
                {
                    settingsinfo.Add(new ISysInfo_Res("INPUT_LANGUAGE", "Input Language", inputLanguage, "en-US", "Information"));
                }
            }
            finally
            {
                inputLanguage = null;
            }
        }

        /// <summary>
        /// Compares the current culture name with en-US, so other English cultures such as en-GB
        /// only get Information.
        /// </summary>
        private void getSystemCultre(ref List<ISysInfo_Res> settingsinfo)
        {
            string systemCulture = string.Empty;
            try
            {
                systemCulture = System.Globalization.CultureInfo.CurrentCulture.Name;
                if (systemCulture.Equals("en-US", StringComparison.InvariantCultureIgnoreCase))
                {
                    settingsinfo.Add(new ISysInfo_Res("SYSTEM_CULTURE", "System Cluture", systemCulture, "en-US", "Success"));
                }
                else
                {
                    settingsinfo.Add(new ISysInfo_Res("SYSTEM_CULTURE", "System Cluture", systemCulture, "en-US", "Information"));
                }
            }
            finally
            {
                systemCulture = null;
            }
        }
        /// <summary>
        /// Looser than the culture check: any culture whose English name contains English passes,
        /// for example English (United Kingdom).
        /// </summary>
        private void getSystemLanguage(ref List<ISysInfo_Res> settingsinfo)
        {
            string Language = string.Empty;
            try
            {
                Language = System.Globalization.CultureInfo.CurrentCulture.EnglishName;
                if (Language.ToLower().Contains("English".ToLower()))
                {
                    settingsinfo.Add(new ISysInfo_Res("SYSTEM_LANGUAGE", "System Language", Language, "English", "Success"));
                }
                else
                {
                    settingsinfo.Add(new ISysInfo_Res("SYSTEM_LANGUAGE", "System Language", Language, "English", "Information"));
                }
            }
            finally
            {
                Language = null;
            }
        }

        /// <summary>
        /// Informational row with no expected value, taken from the caption of the first
        /// Win32_TimeZone object.
        /// </summary>
        private void getTimeZone(ref List<ISysInfo_Res> settingsinfo)
        {
            settingsinfo.Add(new ISysInfo_Res("TIME_ZONE", "Time Zone", getInfoFromSystem("Win32_TimeZone","caption"), string.Empty, "Information"));
        }

        /// <summary>
        /// Success only for the name WORKGROUP, ignoring case; any other name, or an empty result,
        /// gives Information.
        /// </summary>
        private void getWorkGroup(ref List<ISysInfo_Res> settingsinfo)
        {
            string workgrpName = string.Empty;
            try
            {
                workgrpName = getInfoFromSystem("Win32_ComputerSystem","Workgroup");
                if (workgrpName.Equals("WORKGROUP", StringComparison.InvariantCultureIgnoreCase))
                {
                    settingsinfo.Add(new ISysInfo_Res("WORKGROUP", "WorkGroup",workgrpName, "WORKGROUP", "Success"));
                }
                else 
                {
                    settingsinfo.Add(new ISysInfo_Res("WORKGROUP", "WorkGroup", workgrpName, "WORKGROUP", "Information"));
                }
            }
            finally
            {
                workgrpName = null;
            }
        }

        /// <summary>
        /// Checks the current process token for the built-in Administrators role; Standard User is
        /// recorded as a Failure.
        /// </summary>
        private void getUserGroup(ref List<ISysInfo_Res> settingsinfo)
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                var principal = new WindowsPrincipal(identity);
                if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    settingsinfo.Add(new ISysInfo_Res("USER_GROUP", "User Group", "Administrator Group", "Administrator Group", "Success"));
                }
                else
                {
                    settingsinfo.Add(new ISysInfo_Res("USER_GROUP", "User Group", "Standard User", "Administrator Group", "Failure"));
                }
            }
            finally
            { }
        }
        /// <summary>
        /// Success when the user name and host name differ, compared case-sensitively; Failure when
        /// they are identical.
        /// </summary>
        private void getUserSystemName(ref List<ISysInfo_Res> settingsinfo)
        {
            string username = string.Empty;
            string sysname = string.Empty;
            try
            {
                username = Environment.UserName;
                sysname = Dns.GetHostName();
                if (!username.Equals(sysname))
                {
                    settingsinfo.Add(new ISysInfo_Res("UNAME_SYSNAME", "User Name / System Name", username + " / " + sysname, string.Empty, "Success"));
                }
                else
                {
                    settingsinfo.Add(new ISysInfo_Res("UNAME_SYSNAME", "User Name / System Name", username + " / " + sysname, string.Empty, "Failure"));
                }
            }
            finally
            {
                username = null;
                sysname = null;
            }
        }

        /// <summary>
        /// Reads EnableLUA under the system policies key through DataRegistry. The value 1 means
        /// UAC is on and is recorded as Warning against the expected Disabled; any other value
        /// records Disabled as Success. If reading or converting throws, the row still says
        /// Disabled but with Warning.
        /// </summary>
        private void getUACSettings(ref List<ISysInfo_Res> settingsinfo)
        {
            try
            {
                if (Convert.ToInt16(DataRegistry.getValueFromRegistry(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA")) == 1)
                {
                    settingsinfo.Add(new ISysInfo_Res("UAC", "UAC", "Enabled", "Disabled", "Warning"));
                }
                else
                {
                    settingsinfo.Add(new ISysInfo_Res("UAC", "UAC", "Disabled", "Disabled", "Success"));
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                settingsinfo.Add(new ISysInfo_Res("UAC", "UAC", "Disabled", "Disabled", "Warning"));
            }
        }

        /// <summary>
        /// Tests the password policy by trying to create a local account with a generated password
        /// through net.exe; the row passes when the output contains the word success.
        /// </summary>
        private void getPasswordComplexity(ref List<ISysInfo_Res> settingsinfo)
        {
            try
            {
                // The N format gives 32 hex digits, so the password is 9 lowercase hex characters;
                // whether net.exe accepts it depends on the machine's password rules.
                string password = Guid.NewGuid().ToString("N").Substring(0, 9);
                // ToLower makes the match case-insensitive; if executeCmd caught an error, its
                // message is searched the same way as normal output.
                if (executeCmd(Path.Combine(Environment.SystemDirectory, @"net.exe"), @"user innogft " + password + " /add").ToLower().Contains("success"))
                {
                    settingsinfo.Add(new ISysInfo_Res("PASSWORD_COMPLEXITY", "Password Complexity", "Success", "Success", "Success"));
                    // The test account is deleted only after a successful add; when the add fails
                    // there is nothing to remove.
                    executeCmd(Path.Combine(Environment.SystemDirectory, @"net.exe"), @"user innogft /delete");
                }
                else
                {
                    settingsinfo.Add(new ISysInfo_Res("PASSWORD_COMPLEXITY", "Password Complexity", "Failure", "Success", "Failure"));
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                settingsinfo.Add(new ISysInfo_Res("PASSWORD_COMPLEXITY", "Password Complexity", "Failure", "Success", "Failure"));
            }
        }

        /// <summary>
        /// Runs an executable hidden and without the shell, and returns its standard output. It
        /// throws before starting if the file is missing, and returns the exception text instead of
        /// output when starting or reading fails.
        /// </summary>
        private string executeCmd(string filePath, string args)
        {
            if (!File.Exists(filePath))
            {
                throw new Exception(string.Format("File not found : {0}", filePath));
            }
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = filePath;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.WorkingDirectory = Path.GetDirectoryName(filePath);
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.Arguments = args;
                    process.Start();
                    process.WaitForExit();
                    return process.StandardOutput.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return ex.Message;
            }
        }

        #region common_util_functions
        /// <summary>
        /// Takes the physical adapters from Win32_NetworkAdapter, then fills in their IP settings
        /// from the configuration objects matched by interface index.
        /// </summary>
        private List<INetwork> getNetworkInterface()
        {
            return getNetworkInformation(getNetworkInterfaces("select netconnectionid,description,netenabled,macaddress,speed,deviceid,netconnectionstatus,interfaceindex,physicaladapter from Win32_NetworkAdapter"));
        }
        /// <summary>
        /// Runs the WQL query "select key from class condition" in root\wmiService on the local
        /// machine and returns the first property named key (ignoring case) of the first object, so
        /// multi-instance classes yield one value. Array values return their first element cast to
        /// string[]. No match, or any exception such as a null value or an absent namespace,
        /// returns an empty string.
        /// </summary>
        private string getInfoFromSystem(string mgmt_search, string key, string condition = "", string wmiService = "cimv2")
        {
            ManagementObjectSearcher query = new ManagementObjectSearcher(@"\\.\root\" + wmiService, "select " + key + " from " + mgmt_search + " " + condition);
            string res = "";
            try
            {
                foreach (ManagementObject item in query.Get())
                {
                    foreach (PropertyData pData in item.Properties)
                    {
                        if (pData.Name.Equals(key, StringComparison.InvariantCultureIgnoreCase))
                        {
                            log.Info(string.Format("Key : {0} Value : {1}", pData.Name, pData.Value));
                            if (pData.IsArray)
                            {
                                return ((String[])pData.Value)[0];
                            }
                            else
                            {
                                return pData.Value.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }

            return res;
        }

        /// <summary>
        /// Builds one INetwork per adapter whose physicaladapter property is true. The inner catch
        /// silently skips an adapter whose properties fail to read or convert, for example a null
        /// connection id. A query failure is logged, and the adapters found so far are returned.
        /// </summary>
        private List<INetwork> getNetworkInterfaces(string qry)
        {
            ManagementObjectSearcher query = new ManagementObjectSearcher(qry);
            List<INetwork> networks = new List<INetwork>();
            PropertyData[] pData = null;
            INetwork network;
            try
            {
                foreach (ManagementObject mo in query.Get())
                {
                    pData = new PropertyData[mo.Properties.Count];
                    mo.Properties.CopyTo(pData, 0);
                    try
                    {
                        if (Convert.ToBoolean(pData.Where(a => a.Name.Equals("physicaladapter", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().Value.ToString()))
                        {
                            network = new INetwork();
                            foreach (PropertyData mProperty in pData)
                            {
                                switch (mProperty.Name.ToLower())
                                {
                                    case "netconnectionid":
                                        network.IType = mProperty.Value.ToString();
                                        break;
                                    case "description":
                                        network.IName = mProperty.Value.ToString();
                                        break;
                                    case "netenabled":
                                        // This value is later replaced by ipenabled in
                                        // getNetworkInformation.
                                        network.IsConnected = Convert.ToBoolean(mProperty.Value.ToString());
                                        break;
                                    case "macaddress":
                                        network.MAC = mProperty.Value.ToString();
                                        break;
                                    case "speed":
                                        // Speed is in bits per second; dividing by 1024² gives the
                                        // figure shown in the hardware rows.
                                        network.Speed = (Convert.ToDouble(mProperty.Value.ToString()) / Math.Pow(1024, 2));
                                        break;
                                    case "deviceid":
                                        // Convert.ToInt16 throws for values above 32767, and the
                                        // inner catch then drops the adapter.
                                        network.ID = Convert.ToInt16(mProperty.Value.ToString());
                                        break;
                                    case "netconnectionstatus":
                                        network.NetConnectStatus = Convert.ToInt16(mProperty.Value.ToString());
                                        break;
                                    case "interfaceindex":
                                        network.Index = Convert.ToInt16(mProperty.Value.ToString());
                                        break;
                                }
                                log.Info(string.Format("Key : {0} Value : {1}", mProperty.Name, mProperty.Value));
                            }
                            networks.Add(network);
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
            finally
            {
                network = null;
                query = null;
                pData = null;
            }
            return networks;
        }

        /// <summary>
        /// Looks up each adapter's configuration by interface index and overwrites IsConnected with
        /// ipenabled, so an enabled adapter without IP binding counts as not connected. Only the
        /// first IP address is kept: getInfoFromSystem already returns the first array element, and
        /// Split keeps the text before any space.
        /// </summary>
        private List<INetwork> getNetworkInformation(List<INetwork> networks)
        {
            foreach (INetwork network in networks)
            {
                network.IsConnected = Convert.ToBoolean(getInfoFromSystem("win32_networkadapterconfiguration", "ipenabled", "where interfaceindex=" + network.Index));
                network.IsDhcpEnabled = Convert.ToBoolean(getInfoFromSystem("win32_networkadapterconfiguration", "dhcpenabled", "where interfaceindex=" + network.Index));
                network.IpAddress = getInfoFromSystem("win32_networkadapterconfiguration", "ipaddress", "where interfaceindex=" + network.Index).Split(' ')[0];
            }
            return networks;
        }

        /// <summary>
        /// Converts Unix seconds to local time; for example, 86400 is one day after the epoch in
        /// UTC, then shifted to the local zone.
        /// </summary>
        private DateTime getDateFromTimestamp(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp);
            return dtDateTime.ToLocalTime();
        }

        /// <summary>
        /// Whole seconds since the Unix epoch in UTC; the int cast drops the fraction.
        /// </summary>
        private int getCurrentUnixTimestamp()
        {
            return (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))).TotalSeconds;
        }
        #endregion
    }
}
