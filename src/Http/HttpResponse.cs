/*
 * Builds MVC action results for API replies and logs each request together with the reply it
 * produced. Every method writes one info line joining the URL, the raw request text and a JSON
 * rendering of the reply, then wraps a body in an object result. The overloads that take a
 * requestId return status 400 for any non-success code. The other overloads always answer 200 and
 * leave the outcome to the errorCode field, and the app variants return the data alone. Each
 * builder has an int form and a string form, which differ only in how the success code is matched.
 */
using DotnetLib.Constant;
using log4net;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace DotnetLib.Http
{
    public class HttpResponse
    {
        /// <summary>
        /// The body has requestId, errorCode, userMsg and data; for example, errorCode 0 gives a
        /// 200, and -1 gives a 400 carrying the same four fields.
        /// </summary>
        public static IActionResult BuildResponse(ILog log, string url, string requestId, string request, int errorCode, string message, object? data)
        {
            // The logged JSON comes from a separate anonymous object with the same fields as the
            // body, so data is serialized here once just for the log.
            log.Info("URL: " + url +
                     " => Request: " + request + "\n Response: " + JsonConvert.SerializeObject(new
                     {
                         requestId,
                         errorCode,
                         userMsg = message,
                         data
                     }));
            if (errorCode == HttpErrorCode.Success)
            {
                return new OkObjectResult(new
                {
                    requestId,
                    errorCode,
                    userMsg = message,
                    data
                });
            }
            else
            {
                return new BadRequestObjectResult(new
                {
                    requestId,
                    errorCode,
                    userMsg = message,
                    data
                });
            }
        }     
        /// <summary>
        /// Success matches only the exact text "0", so values such as "00" or " 0" take the 400
        /// branch.
        /// </summary>
        public static IActionResult BuildResponse(ILog log, string url, string requestId, string request, string errorCode, string message, object? data)
        {
            log.Info("URL: " + url +
                     " => Request: " + request + "\n Response: " + JsonConvert.SerializeObject(new
                     {
                         requestId,
                         errorCode,
                         userMsg = message,
                         data
                     }));
            if (errorCode == (HttpErrorCode.Success).ToString())
            {
                return new OkObjectResult(new
                {
                    requestId,
                    errorCode,
                    userMsg = message,
                    data
                });
            }
            else
            {
                return new BadRequestObjectResult(new
                {
                    requestId,
                    errorCode,
                    userMsg = message,
                    data
                });
            }
        }
        
        /// <summary>
        /// Returns 200 for every code, so callers must read errorCode in the body to detect a
        /// failure.
        /// </summary>
        public static IActionResult BuildResponse(ILog log, string url, string request, int errorCode, string message, object? data)
        {
            // The log line adds a success flag that the returned body does not carry.
            log.Info("URL: " + url +
                     " => Request: " + request + "\n Response: " + JsonConvert.SerializeObject(new
                     {
                         errorCode,
                         message,
                         success = errorCode == HttpErrorCode.Success,
                         data
                     }));
            if (errorCode == HttpErrorCode.Success)
            {
                return new OkObjectResult(new
                {
                    errorCode,
                    message,
                    data
                });
            }
            else
            {
                // Same status and shape as the success branch, so only the errorCode and message
                // values tell callers what happened.
                return new OkObjectResult(new
                {
                    errorCode,
                    message,
                    data
                });
            }
        }     
        /// <summary>
        /// String form of the always-200 builder; success in the log is true only for the exact
        /// text "0".
        /// </summary>
        public static IActionResult BuildResponse(ILog log, string url, string request, string errorCode, string message, object? data)
        {
            log.Info("URL: " + url +
                     " => Request: " + request + "\n Response: " + JsonConvert.SerializeObject(new
                     {
                         errorCode,
                         message,
                         success = errorCode == (HttpErrorCode.Success).ToString(),
                         data
                     }));
            if (errorCode == (HttpErrorCode.Success).ToString())
            {
                return new OkObjectResult(new
                {
                    errorCode,
                    message,
                    data
                });
            }
            else
            {
                return new OkObjectResult(new
                {
                    errorCode,
                    message,
                    data
                });
            }
        }
        /// <summary>
        /// errorCode and message are not used. The reply body is data itself with status 200, so a
        /// null data is passed through as a null value.
        /// </summary>
        public static IActionResult BuildAppResponse(ILog log, string url, string request, int errorCode, string message, object? data)
        {
            log.Info("URL: " + url +
                     " => Request: " + request + "\n Response: " + JsonConvert.SerializeObject(data));

            return new OkObjectResult(data);
        }     
        /// <summary>
        /// String twin of the method above; it likewise ignores errorCode and message.
        /// </summary>
        public static IActionResult BuildAppResponse(ILog log, string url, string request, string errorCode, string message, object? data)
        {
            log.Info("URL: " + url +
                     " => Request: " + request + "\n Response: " + JsonConvert.SerializeObject(data));
            
            return new OkObjectResult(data);
        }
    }
}
