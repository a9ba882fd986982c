/*
 * Sends SOAP envelopes by HTTP POST and pulls the text between named XML tags out of responses
 * with regular expressions. ExecuteAsync returns the raw response body, which GetResultFromSoap or
 * GetValueFromSoap then scan. CreateWebRequest separately prepares an HttpWebRequest with SOAP
 * headers for callers using that API.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using log4net;
using Newtonsoft.Json;

namespace DotnetLib.Soap
{
    public class SoapHandler
    {
        /// <summary>
        /// Newlines are stripped from the body before it is logged and sent, and timeout is in
        /// seconds. Any exception, including a timeout, is logged and the literal "Error" is
        /// returned instead of being thrown. A non-success HTTP status is not checked, so its body
        /// is returned as is.
        /// </summary>
        public static async Task<string> ExecuteAsync(ILog log, string url, string soapBody, int timeout = 10)
        {
            try
            {
                log.Debug($"soapBody: {soapBody.Replace("\n", "")}");

                var content = new StringContent(soapBody.Replace("\n", ""), Encoding.UTF8, "text/xml");
                using var client = new HttpClient();

                client.Timeout = TimeSpan.FromSeconds(timeout);
                HttpResponseMessage response = await client.PostAsync(url, content);
                string responseContent = await response.Content.ReadAsStringAsync();

                log.Debug($"res: {responseContent}");
                return responseContent;
            }
            catch (Exception ex)
            {
                log.Error("Exception: ", ex);
            }

            return "Error";
        }
        public static System.Net.HttpWebRequest CreateWebRequest(string url)
        {
            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            request.Headers.Add("SOAPAction", "\"\"");
            request.ContentType = "text/xml;charset=\"utf-8\"";
            request.Accept = "text/xml";
            request.Method = "POST";
            return request;
        }
        public static (string, string) GetResultFromSoap(ILog log, string data, string key = "return")
        {
            // The key goes into the pattern unescaped and matching ignores case. Only text on a
            // single line between bare <key> and </key> is captured, because '.' excludes
            // newlines. When several elements match, the last one is kept, and with no match the
            // result is "-1|Error". The second tuple item is always empty.
            Regex rg = new Regex($@"(?<=<{key}>)(.*?)(?=<\/{key}>)", RegexOptions.IgnoreCase);
            Match Match;
            var result = "-1|Error";
            for (Match = rg.Match(data); Match.Success; Match = Match.NextMatch())
            {
                result = Match.Groups[0].Value;
            }
            log.Debug($"result regex: {result}");
            return (result, string.Empty);
        }

        public static string GetValueFromSoap(ILog log, string data, string tag)
        {
            // Runs the same last-match scan as GetResultFromSoap but returns an empty string when
            // the tag is absent.
            Regex rg = new Regex($@"(?<=<{tag}>)(.*?)(?=<\/{tag}>)", RegexOptions.IgnoreCase);
            Match Match;
            var result = "";
            for (Match = rg.Match(data); Match.Success; Match = Match.NextMatch())
            {
                result = Match.Groups[0].Value;
            }
            log.Debug($"result regex: {result}");
            return result;
        }
    }
}
