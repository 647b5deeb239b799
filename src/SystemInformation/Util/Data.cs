using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SystemInformation
{
    static class Data
    {
        /// <summary>
        /// The URLs whose reach the SAT checks, from CheckURL.json in the current directory.
        /// </summary>
        public static List<SOLBENIAUrl> getCheckURL()
        {
            return JsonConvert.DeserializeObject<List<SOLBENIAUrl>>(File.ReadAllText(Path.Combine(Environment.CurrentDirectory, "CheckURL.json")));
        }
    }
}
