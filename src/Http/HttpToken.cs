/*
 * Issues HMAC-SHA512 signed JWTs for a user, one a short-lived access token and the other a
 * longer-lived refresh token. Both methods read the issuer, audience and signing key from the Jwt
 * configuration section. Each puts the four caller values plus two fresh GUIDs into the claims and
 * serializes the token with JwtSecurityTokenHandler. The two methods differ only in lifetime.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;

namespace DotnetLib.Http
{
    public class HttpToken
    {
        /// <summary>
        /// The token expires five minutes after issue, measured in UTC.
        /// </summary>
        public static string GenUserToken(IConfiguration configuration, string userId, string msisdn,
            string agentId, string seri)
        {
            var issuer = configuration["Jwt:Issuer"];
            var audience = configuration["Jwt:Audience"];
            // ASCII encoding turns any non-ASCII key character into '?', so keys that differ only
            // in such characters sign alike; a missing Jwt:Key makes GetBytes throw.
            var key = Encoding.ASCII.GetBytes(configuration["Jwt:Key"]);

            var tokenDescription = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[]
                {
                    new Claim("Id", Guid.NewGuid().ToString()),
                    new Claim("UserId", userId),
                    new Claim("Msisdn", msisdn),
                    new Claim("AgentId", agentId),
                    new Claim("Seri", seri),
                    new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString())
                }),
                Expires = DateTime.UtcNow.AddMinutes(5),
                Issuer = issuer,
                Audience = audience,
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key),
                    SecurityAlgorithms.HmacSha512Signature)
            };

            var tokenHandler = new JwtSecurityTokenHandler();
            var token = tokenHandler.CreateToken(tokenDescription);
            var stringToken = tokenHandler.WriteToken(token);
            return stringToken;
        }  
        /// <summary>
        /// Same claims and signing as the access token, but it lasts 2880 minutes, which is 48
        /// hours or two days.
        /// </summary>
        public static string GenUserRefreshToken(IConfiguration configuration, string userId, string msisdn,
            string agentId, string seri)
        {
            var issuer = configuration["Jwt:Issuer"];
            var audience = configuration["Jwt:Audience"];
            var key = Encoding.ASCII.GetBytes(configuration["Jwt:Key"]);

            var tokenDescription = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[]
                {
                    new Claim("Id", Guid.NewGuid().ToString()),
                    new Claim("UserId", userId),
                    new Claim("Msisdn", msisdn),
                    new Claim("AgentId", agentId),
                    new Claim("Seri", seri),
                    new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString())
                }),
                Expires = DateTime.UtcNow.AddMinutes(2880),
                Issuer = issuer,
                Audience = audience,
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key),
                    SecurityAlgorithms.HmacSha512Signature)
            };

            var tokenHandler = new JwtSecurityTokenHandler();
            var token = tokenHandler.CreateToken(tokenDescription);
            var stringToken = tokenHandler.WriteToken(token);
            return stringToken;
        }
    }
}
