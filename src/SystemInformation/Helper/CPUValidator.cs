/*
 * Decides whether a CPU description meets a required CPU description by pulling out a model token
 * with a regex and comparing its numbers. Each string is first classed as desktop
 * ("i3"/"i5"/"i7"/"i9", a hyphen and digits) or server ("E", one digit, a hyphen and digits). An
 * unknown type fails, and so does a desktop CPU measured against a server requirement. After that
 * the single digit before the hyphen (the series) is compared, and the digits after it only when
 * the series are equal. Any missing piece or exception gives "Failure".
 */
using System;
using System.Text.RegularExpressions;
using log4net;

namespace SystemInformation.Helper
{
    class CPUValidator
    {
        public static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SystemValidation));
        private const string DesktopCPU = "Desktop CPU";
        private const string ServerCPU = "Server CPU";
        /// <summary>
        /// Finds the token inside a longer string: "Intel Core i7-8700K" yields "i7-8700", because
        /// only digits follow the hyphen.
        /// </summary>
        private const string DesktopCPURegex = @"i[3579]-[0-9]+";
        /// <summary>
        /// "Xeon E5-2680 v4" yields "E5-2680".
        /// </summary>
        private const string ServerCPURegex = @"E[0-9]-[0-9]+";

        public string ValidateCPU(string sysCpu, string mitarixCPU)
        {
            try
            {
                string systemCPUType = getCPUType(sysCpu);
                string mitarixCPUType = getCPUType(mitarixCPU);
                if (string.IsNullOrEmpty(systemCPUType) || string.IsNullOrEmpty(mitarixCPUType)) return "Failure";
                // Only this one cross-type case is rejected; a server CPU against a desktop
                // requirement goes on to plain number comparison, e.g. "E5-2680" against "i7-8700"
                // fails on series 5 < 7.
                if (systemCPUType.Equals(DesktopCPU) && mitarixCPUType.Equals(ServerCPU)) return "Failure";
                string systemCPUname = getCPUName(sysCpu, systemCPUType);
                string mitarixCPUname = getCPUName(mitarixCPU, mitarixCPUType);
                if (string.IsNullOrEmpty(systemCPUname) || string.IsNullOrEmpty(mitarixCPUname)) return "Failure";
                string systemCPUSeries = getCPUSeries(systemCPUname, systemCPUType);
                string mitarixCPUSeries = getCPUSeries(mitarixCPUname, mitarixCPUType);
                if (string.IsNullOrEmpty(systemCPUSeries) || string.IsNullOrEmpty(mitarixCPUSeries)) return "Failure";
                // The series decides first: "i7-2600" against "i5-9400" succeeds on 7 > 5,
                // whatever the numbers after the hyphen are.
                if (Convert.ToInt16(systemCPUSeries) < Convert.ToUInt16(mitarixCPUSeries))
                {
                    return "Failure";
                }
                else if (Convert.ToInt16(systemCPUSeries) > Convert.ToUInt16(mitarixCPUSeries))
                {
                    return "Success";
                }
                else
                {
                    // Equal series fall back to the model number: "i7-8700" against "i7-9700"
                    // fails on 8700 < 9700, while an identical model passes because the test is
                    // >=.
                    string systemCPUVersion = getCPUVersion(systemCPUname, systemCPUType);
                    string mitarixCPU_Version = getCPUVersion(mitarixCPUname, mitarixCPUType);
                    if (string.IsNullOrEmpty(systemCPUVersion) || string.IsNullOrEmpty(mitarixCPU_Version)) return "Failure";
                    if (Convert.ToInt32(systemCPUVersion) >= Convert.ToUInt32(mitarixCPU_Version))
                    {
                        return "Success";
                    }
                    else
                        return "Failure";
                }
            }
            catch (System.Exception ex)
            {
                // A digit run too long for Convert.ToInt32 throws OverflowException and ends up
                // here as "Failure".
                log.Error(ex.Message, ex);
                return "Failure";
            }
            finally
            {

            }
        }
        /// <summary>
        /// The desktop pattern is tried first, so a string matching both patterns counts as
        /// desktop; a null string makes Regex.Match throw, and that gives an empty type.
        /// </summary>
        private string getCPUType(string cpuname)
        {
            try
            {
                if (Regex.Match(cpuname, DesktopCPURegex).Success)
                { return DesktopCPU; }
                else if (Regex.Match(cpuname, ServerCPURegex).Success)
                { return ServerCPU; }
                else
                    return string.Empty;
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message, ex);
                return string.Empty;
            }
            finally
            {

            }
        }
        /// <summary>
        /// Re-runs the type's regex and returns the first matched text, or empty when it finds
        /// nothing.
        /// </summary>
        private string getCPUName(string cpuName, string cpuType)
        {
            try
            {
                switch (cpuType)
                {
                    case ServerCPU:
                        return Regex.Match(cpuName, ServerCPURegex).Value;
                    case DesktopCPU:
                        return Regex.Match(cpuName, DesktopCPURegex).Value;
                    default:
                        return string.Empty;
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message, ex);
                return string.Empty;
            }
            finally
            {

            }
        }
        /// <summary>
        /// Takes the text before the first hyphen and strips the letter: "i7-8700" gives "7" and
        /// "E5-2680" gives "5".
        /// </summary>
        private string getCPUSeries(string sysCPUName, string sysCPUType)
        {
            try
            {
                switch (sysCPUType)
                {
                    case ServerCPU:
                        return sysCPUName.Split('-')[0].Replace("E", "").Trim();
                    case DesktopCPU:
                        return sysCPUName.Split('-')[0].Replace("i", "").Trim();
                    default:
                        return string.Empty;
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message, ex);
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the text after the first hyphen, so "E5-2680" gives "2680"; both CPU types use
        /// the same rule.
        /// </summary>
        private string getCPUVersion(string sysCPUName, string sysCPUType)
        {
            try
            {
                switch (sysCPUType)
                {
                    case ServerCPU:
                        return sysCPUName.Split('-')[1].Trim();
                    case DesktopCPU:
                        return sysCPUName.Split('-')[1].Trim();
                    default:
                        return string.Empty;
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message, ex);
                return string.Empty;
            }
        }

    }
    class ServerValidator
    {
    }
}
