/*
 * Tests SoapHandler's HTTP call, its request setup and its reply parsing. ExecuteAsync is run
 * against a local HttpListener that echoes the method, content type and body of the one request it
 * serves. The parsing tests show that tag lookups ignore case and take the last match.
 */
using System.Net;
using System.Net.Sockets;
using DotnetLib.Soap;
using log4net;
using Xunit;

namespace DotnetLib.Tests
{
    public class SoapTests
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SoapTests));

        /// <summary>
        /// Binding port 0 lets the OS choose a free port. The listener is then stopped to release
        /// the port for HttpListener.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task ExecutePostsTheBodyAndReturnsTheReply()
        {
            var url = $"http://127.0.0.1:{FreePort()}/soap/";
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var served = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                var reply = System.Text.Encoding.UTF8.GetBytes($"{context.Request.HttpMethod} {context.Request.ContentType} {body}");
                await context.Response.OutputStream.WriteAsync(reply);
                context.Response.Close();
            });

            // The echo shows ExecuteAsync sends a POST with "text/xml; charset=utf-8" and removes
            // the newlines from the body before sending it.
            var result = await SoapHandler.ExecuteAsync(Log, url, "<a>\n<b>1</b>\n</a>");
            // Awaiting the server task surfaces any exception raised while it served the request.
            await served;
            Assert.Equal("POST text/xml; charset=utf-8 <a><b>1</b></a>", result);

            listener.Stop();
            // Once the listener is stopped the call cannot connect, and ExecuteAsync returns the
            // string "Error" instead of throwing.
            Assert.Equal("Error", await SoapHandler.ExecuteAsync(Log, url, "<a/>", 2));
        }

        [Fact]
        public void WebRequestIsASoapPost()
        {
            // CreateWebRequest writes the content type as text/xml;charset="utf-8", unlike the
            // form ExecuteAsync sends, and sets SOAPAction to an empty quoted string.
            var request = SoapHandler.CreateWebRequest("http://127.0.0.1/soap");
            Assert.Equal("POST", request.Method);
            Assert.Equal("text/xml;charset=\"utf-8\"", request.ContentType);
            Assert.Equal("text/xml", request.Accept);
            Assert.Equal("\"\"", request.Headers["SOAPAction"]);
        }

        [Fact]
        public void ReplyReadingTakesTheLastMatch()
        {
            // The envelope has two return elements in different case and two Code elements, so the
            // test can check both case-insensitive matching and last-match selection.
            const string reply = "<Envelope><return>0|first</return><Code>1</Code><RETURN>0|last</RETURN><Code>2</Code></Envelope>";
            Assert.Equal(("0|last", ""), SoapHandler.GetResultFromSoap(Log, reply));
            Assert.Equal("2", SoapHandler.GetResultFromSoap(Log, reply, "Code").Item1);
            // With no return element the result is the fixed "-1|Error".
            Assert.Equal("-1|Error", SoapHandler.GetResultFromSoap(Log, "<Envelope/>").Item1);
            Assert.Equal("2", SoapHandler.GetValueFromSoap(Log, reply, "code"));
            // A missing tag gives an empty string rather than an error.
            Assert.Equal("", SoapHandler.GetValueFromSoap(Log, reply, "Missing"));
        }
    }
}
