// Stand-in for the MITARIX server: the two services that SystemInformation calls, over HTTP on a loopback port.
// GET /service/getSATTemplateDetails.php?customerId=&UUID=&installationType= answers the customer's template from
// templates.json beside this program; POST /service/postSATResult.php keeps the posted result in memory.
// Start: mono Mitarix.exe PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SystemInformation.Stubs
{
    public class MitarixServer
    {
        public readonly List<JObject> posted = new List<JObject>();
        private readonly JObject templates;
        private readonly HttpListener listener = new HttpListener();

        public MitarixServer(int port)
        {
            templates = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "templates.json")));
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Start();
        }

        public static void Main(string[] args)
        {
            MitarixServer server = new MitarixServer(int.Parse(args[0]));
            Console.WriteLine("MITARIX stand-in listening on http://localhost:{0}", args[0]);
            server.run();
        }

        public void run()
        {
            while (true)
            {
                answer(listener.GetContext());
            }
        }

        private void answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string line = request.HttpMethod + " " + request.Url.PathAndQuery;
            JObject body;
            int status = 200;
            if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/service/postSATResult.php")
            {
                using (StreamReader reader = new StreamReader(request.InputStream))
                {
                    JObject result = JObject.Parse(reader.ReadToEnd());
                    posted.Add(result);
                    line += string.Format(" customerId={0} installationType={1} status={2}", result["customerId"], result["installationType"], result["status"]);
                }
                body = new JObject { ["status"] = "Success" };
            }
            else if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/service/getSATTemplateDetails.php")
            {
                string customerId = request.QueryString["customerId"] ?? string.Empty;
                string installationType = request.QueryString["installationType"] ?? string.Empty;
                body = getTemplate(customerId, installationType);
                if (body == null)
                {
                    body = new JObject { ["status"] = "Failure", ["message"] = string.Format("No SAT template for customer '{0}' ({1})", customerId, installationType) };
                    status = 400;
                }
            }
            else
            {
                body = new JObject { ["status"] = "Failure", ["message"] = "Not found" };
                status = 404;
            }
            Console.WriteLine("{0} -> {1}", line, status);
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private JObject getTemplate(string customerId, string installationType)
        {
            JObject customer = templates[customerId] as JObject;
            if (customer == null || customer[installationType] == null)
            {
                return null;
            }
            JObject template = new JObject { ["status"] = "Success", ["isSATMadantory"] = customer["isSATMadantory"], ["toolMetaInfo"] = customer[installationType] };
            if (installationType == "CLIENT")
            {
                template["serverMetaInfo"] = customer["SERVER"];
                JObject lastServerResult = posted.LastOrDefault(p => (string)p["customerId"] == customerId && (string)p["installationType"] == "SERVER");
                if (lastServerResult != null)
                {
                    template["lastServerResultMetaInfo"] = lastServerResult["toolMetaInfo"];
                }
            }
            return template;
        }
    }
}
