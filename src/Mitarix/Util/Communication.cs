/*
 * Fetches a requirements template from the MITARIX service and posts result data back to it over
 * HTTP. Both MITARIXUtil methods build their URL from the shared static mitarixUrl and pass it to
 * Communication.urlRequest. That call returns a normal response, an error response or null, and
 * the caller maps each case: a 200 passes, a 400 raises the "message" field of its JSON body, and
 * any other status or a null raises a generic error. Every exception is logged in full and then
 * rethrown as a new Exception that carries only its message.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace SystemInformation.Util
{
    class MITARIXUtil
    {
        public static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(MITARIXUtil));

        /// <summary>
        /// Base address put in front of every service path; it starts empty, so it has to be
        /// assigned before either method runs, or the request gets only a bare path.
        /// </summary>
        public static String mitarixUrl = string.Empty;
        public static string getSysInfoFromMITARIX(string custID, string UUID,  string insType)
        {
            // Query values are joined as given: custID "42", UUID "abc" and insType "new" give
            // "...getSATTemplateDetails.php?customerId=42&UUID=abc&installationType=new".
            var url = mitarixUrl + "/service/getSATTemplateDetails.php?customerId=" + custID + "&UUID=" + UUID + "&installationType=" + insType;

            HttpWebResponse response = null;
            try
            {

                Communication commClass = new Communication();
                // urlRequest hands back the server's error response instead of throwing, which is
                // why the status codes are checked below.
                response = (HttpWebResponse)commClass.urlRequest(url, "GET", "");

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return commClass.getResponseMessage(response);
                    }
                    else if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        string message = commClass.getResponseMessage(response);
                        // The 400 body is read as a JSON object with a "message" field; a parse
                        // error or a missing field raises its own exception, which the catch below
                        // handles.
                        var jObject = Newtonsoft.Json.Linq.JObject.Parse(message);
                        throw new Exception(string.Format("MITARIX Response : {0}",jObject["message"].ToString()));
                       
                    }
                    else
                    {
                        throw new Exception(string.Format("MITARIX Response Status Code : {0}",response.StatusCode));
                    }
                }
                else
                {
                   
                    throw new Exception("No response received from MITARIX");
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message, ex);
                // Callers get a plain Exception with the message only; the type and stack trace
                // survive only in the log entry above.
                throw new Exception(ex.Message);
            }
            finally
            { 
                response = null;
            }
        }
   
        public static void postSysInfoToMITARIX(string postData)
        {
            var url = mitarixUrl + "/service/postSATResult.php";

            HttpWebResponse response = null;
            try
            {


                Communication commClass = new Communication();
                response = (HttpWebResponse)commClass.urlRequest(url, "POST", postData);

                // Only a non-OK status raises an error; a 200 returns without reading the body.
                if (response != null && response.StatusCode != HttpStatusCode.OK)
                {
                    if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        string message = commClass.getResponseMessage(response);
                        var jObject = Newtonsoft.Json.Linq.JObject.Parse(message);
                        throw new Exception(string.Format("MITARIX Response : {0}", jObject["message"].ToString()));
                    }
                    else
                    {
                        throw new Exception(string.Format("MITARIX Response Status Code : {0}", response.StatusCode));
                    }
                }
                else if (response == null)
                {
                    throw new Exception("No response received from MITARIX");
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message, ex);
                throw new Exception(ex.Message);
            }
            finally
            {
                response = null;
            }
        }
    }

    class Communication
    {
        public static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Communication));

        /// <summary>
        /// Sends the request (a POST carries postData as its JSON body). Returns the response, the error response
        /// when the server answers with an error status, and null when no answer comes at all.
        /// </summary>
        public WebResponse urlRequest(string url, string method, string postData)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            try
            {
                // The comparison is exact and case-sensitive, so only "POST" writes a body; any
                // other method string sends none.
                if (method.Equals("POST"))
                {
                    byte[] body = Encoding.UTF8.GetBytes(postData);
                    request.ContentType = "application/json";
                    // The length comes from the UTF-8 byte count, not the character count: "é" is
                    // one character but two bytes.
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                return request.GetResponse();
            }
            catch (WebException ex)
            {
                log.Error(ex.Message, ex);
                // ex.Response is null when no HTTP answer arrived at all, and callers report that
                // null as "No response received".
                return ex.Response;
            }
        }

        public string getResponseMessage(HttpWebResponse response)
        {
            // Reads the whole body as text; disposing the reader also closes the response stream.
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
