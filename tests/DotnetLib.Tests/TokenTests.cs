/*
 * Tests JWT creation and reading in HttpToken and SecureLogic against an in-memory issuer,
 * audience and key. Tokens are decoded without validation to check the header, claims and
 * lifetime. The SecureLogic readers validate the signature, so a token made with one key cannot be
 * read with another.
 */
using System.IdentityModel.Tokens.Jwt;
using DotnetLib.Http;
using DotnetLib.Secure;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Xunit;

namespace DotnetLib.Tests
{
    public class TokenTests
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TokenTests));

        private static IConfiguration Configuration(string key)
        {
            return new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Jwt:Issuer"] = "issuer",
                ["Jwt:Audience"] = "audience",
                ["Jwt:Key"] = key
            }).Build();
        }

        /// <summary>
        /// The shared configuration uses a 64-character key, and the tokens it signs use HS512.
        /// </summary>
        private static readonly IConfiguration Config = Configuration(new string('k', 64));

        /// <summary>
        /// Expiry is checked after creation, so it must fall between minutes-1 and minutes from
        /// now. For 5, that is between four and five minutes ahead.
        /// </summary>
        private static void AssertLifetime(JwtSecurityToken token, int minutes)
        {
            Assert.Equal("HS512", token.Header.Alg);
            Assert.Equal("issuer", token.Issuer);
            Assert.Equal("audience", token.Audiences.Single());
            Assert.InRange(token.ValidTo, DateTime.UtcNow.AddMinutes(minutes - 1), DateTime.UtcNow.AddMinutes(minutes));
        }

        [Fact]
        public void UserTokensCarryTheUserClaims()
        {
            var handler = new JwtSecurityTokenHandler();
            var access = handler.ReadJwtToken(HttpToken.GenUserToken(Config, "u1", "0900", "a1", "s1"));
            AssertLifetime(access, 5);
            // User tokens carry these four named claims, plus an Id claim and a jti whose values
            // are only checked for presence.
            foreach (var (type, value) in new[] { ("UserId", "u1"), ("Msisdn", "0900"), ("AgentId", "a1"), ("Seri", "s1") })
            {
                Assert.Equal(value, access.Claims.Single(c => c.Type == type).Value);
            }
            Assert.Single(access.Claims, c => c.Type == "Id");
            Assert.Single(access.Claims, c => c.Type == JwtRegisteredClaimNames.Jti);

            var refresh = handler.ReadJwtToken(HttpToken.GenUserRefreshToken(Config, "u1", "0900", "a1", "s1"));
            // Refresh tokens live 2880 minutes, which is 48 hours, and keep the same user claims.
            AssertLifetime(refresh, 2880);
            Assert.Equal("s1", refresh.Claims.Single(c => c.Type == "Seri").Value);
        }

        [Fact]
        public void PathTokenClaimsAreReadBackOnlyWithTheSameKey()
        {
            var paths = new List<string> { "/a", "/b" };
            var token = SecureLogic.GenToken(Config, "u2", paths);
            // Path tokens live 900 minutes, which is 15 hours.
            AssertLifetime(new JwtSecurityTokenHandler().ReadJwtToken(token), 900);

            Assert.Equal("u2", SecureLogic.GetValueFromToken(Config, token, "UserId"));
            // GetPath returns the claim as text, here the path list serialized as a JSON array.
            Assert.Equal(paths, JsonConvert.DeserializeObject<List<string>>(SecureLogic.GetPath(Config, token, "Paths")));

            var otherKey = Configuration(new string('x', 64));
            // A token signed with a different key makes both readers throw a
            // SecurityTokenException subtype rather than return a value.
            Assert.ThrowsAny<SecurityTokenException>(() => SecureLogic.GetValueFromToken(otherKey, token, "UserId"));
            Assert.ThrowsAny<SecurityTokenException>(() => SecureLogic.GetPath(otherKey, token, "UserId"));
        }

        [Fact]
        public void ClaimFromRequestReadsTheBearerHeader()
        {
            var request = new DefaultHttpContext().Request;
            // With no Authorization header GetDataFromToken returns null. With a "Bearer " header
            // it validates the token and reads the claim.
            Assert.Null(SecureLogic.GetDataFromToken(Log, Config, request, "UserId"));

            request.Headers["Authorization"] = "Bearer " + HttpToken.GenUserToken(Config, "u3", "0900", "a1", "s1");
            Assert.Equal("u3", SecureLogic.GetDataFromToken(Log, Config, request, "UserId"));
        }

        [Fact]
        public void LanguageHeaderDefaultsToEnglish()
        {
            var request = new DefaultHttpContext().Request;
            // A missing Language header falls back to "en".
            Assert.Equal("en", SecureLogic.GetLanguage(request));
            request.Headers["Language"] = "vi";
            Assert.Equal("vi", SecureLogic.GetLanguage(request));
        }

        [Fact]
        public void LocalizedValueIsEmptyWhenMissing()
        {
            // The value is a JSON object keyed by language code, and the default language is "en".
            // A missing language, null input or empty input all give an empty string.
            const string json = "{\"en\":\"Hello\",\"vi\":\"Xin chao\"}";
            Assert.Equal("Xin chao", SecureLogic.GetLocalizedValue(json, "vi"));
            Assert.Equal("Hello", SecureLogic.GetLocalizedValue(json));
            Assert.Equal("", SecureLogic.GetLocalizedValue(json, "fr"));
            Assert.Equal("", SecureLogic.GetLocalizedValue(null));
            Assert.Equal("", SecureLogic.GetLocalizedValue(""));
        }
    }
}
