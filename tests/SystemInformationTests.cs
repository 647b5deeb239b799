using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SystemInformation.Stubs;
using Xunit;

namespace SystemInformation.Tests
{
    /// <summary>
    /// Each test runs the library as the installer does, against the MITARIX stand-in on a free loopback port,
    /// on a machine described by a WMI repository file (the sample wmi.json, changed per test) and Mono registry values.
    /// </summary>
    public class SystemInformationTests : IDisposable
    {
        private const string MandatoryCustomer = "422845";
        private const string OptionalCustomer = "100200";
        /// <summary>
        /// These three roots are the parents of every registry key the tests create, so deleting
        /// them in Dispose removes all of that state.
        /// </summary>
        private const string SQLServerPath = @"SOFTWARE\Microsoft\Microsoft SQL Server";
        private const string DotNetPath = @"SOFTWARE\Microsoft\NET Framework Setup";
        private const string UACPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies";
        private readonly MitarixServer mitarix;
        /// <summary>
        /// Not readonly, because MitarixErrorsAreReturnedInMitarixRespMessage points it at a port
        /// with no listener.
        /// </summary>
        private string mitarixUrl;
        /// <summary>
        /// GetTempFileName creates the file empty, and each call to run overwrites it.
        /// </summary>
        private readonly string wmiFile = Path.GetTempFileName();

        public SystemInformationTests()
        {
            int port = freePort();
            mitarix = new MitarixServer(port);
            // MitarixServer.run loops forever on GetContext. A background thread lets the test
            // process exit anyway.
            new Thread(mitarix.run) { IsBackground = true }.Start();
            mitarixUrl = "http://localhost:" + port;
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", wmiFile);
            Environment.SetEnvironmentVariable("NET_PASSWORD_COMPLEXITY", null);
            // 4.8.03761 is above the 4.7.2 that the DOT_NET row expects.
            // MissingDotNetIsAMandatoryFailureThatDecidesTheStatus deletes this key, and
            // VersionsAreComparedPartByPart overwrites it.
            Registry.LocalMachine.CreateSubKey(DotNetPath + @"\NDP\v4\Full").SetValue("Version", "4.8.03761");
            Registry.LocalMachine.CreateSubKey(UACPath + @"\System").SetValue("EnableLUA", 0);
            // Baseline SOLBENIA instance. Tests that call addSQLInstance with the same name
            // overwrite its Version and Edition.
            addSQLInstance("SOLBENIA", "13.0.5026.0", "Standard Edition (64-bit)");
        }

        public void Dispose()
        {
            File.Delete(wmiFile);
            foreach (string path in new[] { SQLServerPath, DotNetPath, UACPath })
            {
                // With false, a tree that is already gone does not throw.
                // MissingDotNetIsAMandatoryFailureThatDecidesTheStatus has deleted DotNetPath by
                // this point.
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
            }
        }

        [Fact]
        public void ServerRunValidatesRowsAndSavesResultAndReport()
        {
            JObject result = run(MandatoryCustomer);

            Assert.Equal("Success", (string)result["status"]);
            Assert.Equal("Your System is compatible, Please Proceed for Installation", (string)result["statusRemarks"]);
            Assert.Equal("Information", (string)row(result, "OS_ARCH")["Status"]);
            // The library keeps its own copy of the result under LocalApplicationData\EvveVo.
            // DeepEquals checks that the copy matches what was returned.
            string saved = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvveVo", "SATResult.json"));
            Assert.True(JToken.DeepEquals(result, JObject.Parse(saved)));
            // output.html is read from the current directory. The row is RAM from the sample
            // wmi.json against the template value.
            Assert.Contains("<TD>System RAM</TD><TD>16GB</TD><TD>16GB</TD><TD>Success</TD>", File.ReadAllText("output.html"));
        }

        [Fact]
        public void ResultIsPostedOnlyWhenTheTemplateSaysMandatory()
        {
            JObject result = run(MandatoryCustomer);
            // Assert.Single also returns the only posted result. The null check shows that
            // mitarixRespMessage stays out of what is posted.
            JObject posted = Assert.Single(mitarix.posted);
            Assert.Equal(result["UUID"], posted["UUID"]);
            Assert.Equal(result["status"], posted["status"]);
            Assert.Null(posted["mitarixRespMessage"]);

            // The optional customer's run adds nothing, so the count stays at one.
            run(OptionalCustomer);
            Assert.Single(mitarix.posted);
        }

        [Fact]
        public void ClientRunReportsAServerThatMissesItsRequirements()
        {
            run(MandatoryCustomer, false, machine => machine["Win32_OperatingSystem"][0]["TotalVisibleMemorySize"] = 8388608);
            JObject result = run(MandatoryCustomer, true);

            Assert.Equal("Failure", (string)result["status"]);
            Assert.Contains("your Server Machine is not Compatible", (string)result["statusRemarks"]);
        }

        [Fact]
        public void MitarixErrorsAreReturnedInMitarixRespMessage()
        {
            Assert.Equal("MITARIX Response : No SAT template for customer '999999' (SERVER)", (string)run("999999")["mitarixRespMessage"]);

            // The port is free but has no listener, so the connection is refused.
            mitarixUrl = "http://localhost:" + freePort();
            Assert.Equal("No response received from MITARIX", (string)run(MandatoryCustomer)["mitarixRespMessage"]);
        }

        [Fact]
        public void UrlCheckGivesSuccessForAReachableUrlAndWarningForAnother()
        {
            File.WriteAllText("CheckURL.json", string.Format("[{{\"urlKey\":\"REACHABLE\",\"urlAddr\":\"{0}/\"}},{{\"urlKey\":\"UNREACHABLE\",\"urlAddr\":\"http://localhost:{1}/\"}}]", mitarixUrl, freePort()));
            try
            {
                JObject result = run(OptionalCustomer);
                Assert.Equal("Success", (string)row(result, "REACHABLE")["Status"]);
                Assert.Equal("Warning", (string)row(result, "UNREACHABLE")["Status"]);
            }
            finally
            {
                // Resets the file to an empty list so that other tests get no URL rows.
                File.WriteAllText("CheckURL.json", "[]");
            }
        }

        [Theory]
        [InlineData("Intel(R) Core(TM) i7-8700 CPU @ 3.20GHz")]
        [InlineData("Intel(R) Xeon(R) CPU E3-1240 v6 @ 3.70GHz")]
        [InlineData("Intel(R) Xeon(R) CPU E5-2603 v4 @ 1.70GHz")]
        [InlineData("AMD EPYC 7302 16-Core Processor")]
        public void CpuBelowTheServerCpuOrUnreadableFails(string cpuName)
        {
            // Each name replaces the first Win32_Processor instance's Name. All four are expected
            // to fail CPU_NAME against the mandatory customer's server template.
            JObject result = run(MandatoryCustomer, false, machine => machine["Win32_Processor"][0]["Name"] = cpuName);

            Assert.Equal("Failure", (string)row(result, "CPU_NAME")["Status"]);
        }

        [Fact]
        public void CpuOfAHigherSeriesPassesWhateverItsModelNumber()
        {
            // A client run. The expected Success shows that the i5 series alone is enough here,
            // even with the low 760 model number.
            JObject result = run(MandatoryCustomer, true, machine => machine["Win32_Processor"][0]["Name"] = "Intel(R) Core(TM) i5-760 CPU @ 2.80GHz");

            Assert.Equal("Success", (string)row(result, "CPU_NAME")["Status"]);
        }

        [Fact]
        public void SqlVersionAndEditionAreThoseOfTheSolbeniaInstance()
        {
            // SetValue overwrites the baseline SOLBENIA values. The MSSQLSERVER instance only
            // shows up in InstalledSQL.
            addSQLInstance("MSSQLSERVER", "14.0.1000.169", "Enterprise Edition (64-bit)");
            addSQLInstance("SOLBENIA", "10.50.1600.1", "Express Edition");
            JObject result = run(MandatoryCustomer);

            // Version 10.50 is expected to show as "2008 R2", and 14.0 as "2017".
            Assert.Equal("2008 R2", (string)row(result, "SQL_VERSION")["Sys_Specs"]);
            Assert.Equal("Mandatory Failure", (string)row(result, "SQL_VERSION")["Status"]);
            Assert.Equal("Mandatory Failure", (string)row(result, "SQL_EDITION")["Status"]);
            JToken other = Assert.Single(result["toolMetaInfo"]["infoModel"]["InstalledSQL"]);
            Assert.Equal("MSSQLSERVER", (string)other["Name"]);
            Assert.Equal("2017", (string)other["Version"]);

            // 10.0 is expected to show as "2008", which is below the optional customer's "2008
            // R2".
            addSQLInstance("SOLBENIA", "10.0.6000.29", "Standard Edition");
            assertRow(run(OptionalCustomer), "SQL_VERSION", "2008", "2008 R2", "Mandatory Failure");
        }

        [Fact]
        public void HardwareBelowTheTemplateFails()
        {
            // Each expected string follows from a 1024-based conversion. 8388608 KB / 1024 / 1024
            // = 8GB. 128035676160 bytes / 1024^3 = 119.24, shown as 119GB. 10000000 bps / 1048576
            // = 9.54Mbps. DHCP is expected to be off.
            JObject result = run(MandatoryCustomer, false, machine =>
            {
                machine["Win32_OperatingSystem"][0]["TotalVisibleMemorySize"] = 8388608;
                machine["Win32_DiskDrive"][0]["Size"] = 128035676160;
                machine["Win32_NetworkAdapter"][0]["Speed"] = 10000000;
                machine["Win32_NetworkAdapterConfiguration"][0]["DHCPEnabled"] = true;
            });

            assertRow(result, "RAM", "8GB", "16GB", "Failure");
            assertRow(result, "HARDDISK_SIZE", "119GB", "250GB", "Failure");
            assertRow(result, "NETWORK_SPEED", "9.54Mbps", "100Mbps", "Failure");
            assertRow(result, "DHCP_ENABLED", "True", "False", "Failure");
            Assert.Equal("Failure", (string)result["status"]);
            Assert.Equal("Your System Does not meet EvveVo System Recomendation.", (string)result["statusRemarks"]);
        }

        [Fact]
        public void MissingDotNetIsAMandatoryFailureThatDecidesTheStatus()
        {
            Registry.LocalMachine.DeleteSubKeyTree(DotNetPath);
            JObject result = run(MandatoryCustomer);

            // With the key gone, DataRegistry gives an empty string, and the row becomes Mandatory
            // Failure. The overall status takes that value rather than Failure.
            assertRow(result, "DOT_NET", string.Empty, "4.7.2", "Mandatory Failure");
            Assert.Equal("Mandatory Failure", (string)result["status"]);
        }

        [Fact]
        public void VersionsAreComparedPartByPart()
        {
            // A part-by-part comparison puts 10 > 6, so 10.0 beats 6.3.9600; a plain string
            // comparison would rank "10.0" lower. For .NET, 4 = 4 and then 8 > 7, so 4.8 beats
            // 4.7.2.
            Registry.LocalMachine.CreateSubKey(DotNetPath + @"\NDP\v4\Full").SetValue("Version", "4.8");
            JObject result = run(MandatoryCustomer, false, machine => machine["Win32_OperatingSystem"][0]["Version"] = "10.0");

            assertRow(result, "OS_VER", "10.0", "6.3.9600", "Success");
            assertRow(result, "DOT_NET", "4.8", "4.7.2", "Success");
        }

        [Fact]
        public void PasswordRefusedByTheComplexityPolicyFailsTheRunAfterTheUACWarning()
        {
            Environment.SetEnvironmentVariable("NET_PASSWORD_COMPLEXITY", "1");
            Registry.LocalMachine.CreateSubKey(UACPath + @"\System").SetValue("EnableLUA", 1);
            JObject result = run(OptionalCustomer);

            Assert.Equal("Warning", (string)row(result, "UAC")["Status"]);
            Assert.Equal("Failure", (string)row(result, "PASSWORD_COMPLEXITY")["Status"]);
            Assert.Equal("Failure", (string)result["status"]);
        }

        private JObject run(string customerId, bool isClient = false, Action<JObject> machine = null)
        {
            // Reads the sample machine from the current directory each time, so the edits from one
            // run never carry over to the next.
            JObject wmi = JObject.Parse(File.ReadAllText("wmi.json"));
            machine?.Invoke(wmi);
            File.WriteAllText(wmiFile, wmi.ToString());
            // ISCLIENT chooses between a client run and a server run. TIL_NAME and RAN_BY are
            // fixed test values.
            JObject request = new JObject { ["CUSTOMER_ID"] = customerId, ["MITARIX_URL"] = mitarixUrl, ["ISCLIENT"] = isClient, ["TIL_NAME"] = "TIL-1", ["RAN_BY"] = "tester" };
            return JObject.Parse(new SystemInformation(request.ToString()).getSystemInfo());
        }

        private static JToken row(JObject result, string key)
        {
            // Single throws when the key is missing or appears twice, so a misplaced row fails the
            // test here.
            return new[] { "hardwareInfo", "softwareInfo", "settingsInfo" }.SelectMany(info => result["toolMetaInfo"][info]).Single(r => (string)r["Meta_key"] == key);
        }

        private static void assertRow(JObject result, string key, string sysSpecs, string mitarixSpecs, string status)
        {
            JToken found = row(result, key);
            // Comparing the three values as one array makes a single failure message show all
            // three.
            Assert.Equal(new[] { sysSpecs, mitarixSpecs, status }, new[] { (string)found["Sys_Specs"], (string)found["Mitarix_Specs"], (string)found["Status"] });
        }

        private static void addSQLInstance(string name, string version, string edition)
        {
            // Matches the SQL Server registry layout. Instance Names\SQL maps each instance name
            // to an id, and that id's Setup key holds Version and Edition.
            string id = "MSSQL." + name;
            Registry.LocalMachine.CreateSubKey(SQLServerPath + @"\Instance Names\SQL").SetValue(name, id);
            RegistryKey setup = Registry.LocalMachine.CreateSubKey(SQLServerPath + @"\" + id + @"\Setup");
            setup.SetValue("Version", version);
            setup.SetValue("Edition", edition);
        }

        private static int freePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
