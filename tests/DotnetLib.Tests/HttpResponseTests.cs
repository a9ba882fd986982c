/*
 * Tests how HttpResponse shapes replies and logs them, and checks HttpErrorCode constants and date
 * formats. A static MemoryAppender attached to this assembly's log4net repository captures every
 * logged line. LogLine finds the one entry for a URL, and Body re-serializes a result's value to
 * JSON so property names can be checked. Every call uses its own URL so that each lookup matches
 * exactly one entry.
 */
using System.Globalization;
using DotnetLib.Constant;
using DotnetLib.Http;
using log4net;
using log4net.Appender;
using log4net.Config;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DotnetLib.Tests
{
    public class HttpResponseTests
    {
        private static readonly MemoryAppender Appender = new MemoryAppender();
        private static readonly ILog Log = LogManager.GetLogger(typeof(HttpResponseTests));

        /// <summary>
        /// The static constructor runs before any test in the class touches Log. The appender is
        /// attached to the repository shared by the whole test assembly, so other classes' logging
        /// lands in it too.
        /// </summary>
        static HttpResponseTests()
        {
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(HttpResponseTests).Assembly), Appender);
        }

        private static JObject Body(IActionResult result)
        {
            return JObject.Parse(JsonConvert.SerializeObject(((ObjectResult)result).Value));
        }

        private static string LogLine(string url)
        {
            // The trailing space after the URL keeps "/r1" from matching a longer URL such as
            // "/r10". Single throws if the URL was logged zero times or more than once.
            return Appender.GetEvents().Single(e => e.RenderedMessage!.StartsWith("URL: " + url + " ")).RenderedMessage!;
        }

        [Fact]
        public void ReplyWithRequestIdIsOkOnlyForSuccess()
        {
            // The overload taking a request id returns Ok only for code 0 and BadRequest for
            // anything else. Its body has requestId, errorCode, userMsg and data.
            var ok = HttpResponse.BuildResponse(Log, "/r1", "REQ1", "{\"a\":1}", HttpErrorCode.Success, "done", new { x = 1 });
            Assert.IsType<OkObjectResult>(ok);
            var body = Body(ok);
            Assert.Equal("REQ1", (string?)body["requestId"]);
            Assert.Equal(0, (int)body["errorCode"]!);
            Assert.Equal("done", (string?)body["userMsg"]);
            Assert.Equal(1, (int)body["data"]!["x"]!);
            // The log line format is the URL, the raw request text, a newline, and then the body
            // as compact JSON.
            Assert.Equal("URL: /r1 => Request: {\"a\":1}\n Response: " + body.ToString(Formatting.None), LogLine("/r1"));

            Assert.IsType<BadRequestObjectResult>(HttpResponse.BuildResponse(Log, "/r2", "REQ2", "", HttpErrorCode.Error, "fail", null));
            Assert.IsType<BadRequestObjectResult>(HttpResponse.BuildResponse(Log, "/r3", "REQ3", "", 1, "fail", null));
            // The code may also be a string, but it is compared as text: "0" counts as success
            // while "00" does not.
            Assert.IsType<OkObjectResult>(HttpResponse.BuildResponse(Log, "/r4", "REQ4", "", "0", "done", null));
            Assert.IsType<BadRequestObjectResult>(HttpResponse.BuildResponse(Log, "/r5", "REQ5", "", "00", "fail", null));
        }

        [Fact]
        public void ReplyWithoutRequestIdIsAlwaysOk()
        {
            // The overload without a request id always returns 200, even for failures. Its body
            // carries errorCode, message and a success flag, and has no requestId.
            var failed = HttpResponse.BuildResponse(Log, "/n1", "req", HttpErrorCode.DataInvalid, "bad", null);
            Assert.IsType<OkObjectResult>(failed);
            var body = Body(failed);
            Assert.Equal(-1, (int)body["errorCode"]!);
            Assert.Equal("bad", (string?)body["message"]);
            Assert.Null(body["requestId"]);
            Assert.Contains("\"success\":false", LogLine("/n1"));

            Assert.IsType<OkObjectResult>(HttpResponse.BuildResponse(Log, "/n2", "req", "-3", "bad", null));
            HttpResponse.BuildResponse(Log, "/n3", "req", "0", "ok", null);
            Assert.Contains("\"success\":true", LogLine("/n3"));
        }

        [Fact]
        public void AppReplyBodyIsTheDataItself()
        {
            var data = new { name = "n" };
            // BuildAppResponse returns the data object itself as the body, the same reference, and
            // ignores both the message and the code when choosing Ok.
            var result = (OkObjectResult)HttpResponse.BuildAppResponse(Log, "/a1", "req", HttpErrorCode.Error, "ignored", data);
            Assert.Same(data, result.Value);
            Assert.EndsWith("Response: {\"name\":\"n\"}", LogLine("/a1"));
            Assert.Same(data, ((OkObjectResult)HttpResponse.BuildAppResponse(Log, "/a2", "req", "-3", "ignored", data)).Value);
        }

        [Fact]
        public void ErrorCodesAndDayFirstDates()
        {
            Assert.Equal(0, HttpErrorCode.Success);
            Assert.Equal(-13, HttpErrorCode.OtpInvalid);
            // ListDateTimeFormat is a set of day-first formats accepted by ParseExact. "03/04" has
            // no year, so it parses as 3 April of the current year.
            var parse = (string text) => DateTime.ParseExact(text, HttpErrorCode.ListDateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
            Assert.Equal(new DateTime(DateTime.Now.Year, 4, 3), parse("03/04"));
            Assert.Equal(new DateTime(2024, 12, 25, 8, 30, 0), parse("25/12/2024 08:30"));
            Assert.Equal(new DateTime(2024, 12, 25), parse("2024-12-25"));
        }
    }
}
