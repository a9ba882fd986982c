/*
 * Runs the library end to end with log4net logging to the console through BasicConfigurator. It
 * issues a user JWT from in-memory issuer, audience and key settings, reads its UserId claim back
 * and wraps that claim in a success reply. It then prints the reply's status code and JSON body.
 */
using DotnetLib.Constant;
using DotnetLib.Http;
using DotnetLib.Secure;
using log4net;
using log4net.Config;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

BasicConfigurator.Configure(LogManager.GetRepository(typeof(Program).Assembly));
ILog log = LogManager.GetLogger(typeof(Program));

IConfiguration configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
{
    ["Jwt:Issuer"] = "example-issuer",
    ["Jwt:Audience"] = "example-audience",
    ["Jwt:Key"] = "example-key-of-at-least-sixty-four-ascii-characters-for-hs512-signing"
}).Build();

var token = HttpToken.GenUserToken(configuration, "user-1", "0900000000", "agent-1", "seri-1");
var userId = SecureLogic.GetValueFromToken(configuration, token, "UserId");

// The cast is needed because BuildResponse returns IActionResult. With HttpErrorCode.Success it
// yields an OkObjectResult, so the printed status is 200.
var reply = (ObjectResult)HttpResponse.BuildResponse(log, "/example", SecureLogic.GenRequestId(), "{}",
    HttpErrorCode.Success, "OK", new { userId });
Console.WriteLine($"{reply.StatusCode} {JsonConvert.SerializeObject(reply.Value)}");
