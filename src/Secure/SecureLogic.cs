/*
 * Static helpers for hashing, HMAC, JWT issuing and reading, RSA and AES encryption, Base64
 * conversion and random identifier generation. Callers pass in their own logger, configuration or
 * HTTP request, and the class keeps no fields or shared state. The token methods all read the
 * signing key from configuration under Jwt:Key, so GenToken and GetPath or GetValueFromToken must
 * see the same key for issued tokens to validate. GetDataFromToken strips the Bearer prefix from
 * the Authorization header and hands the remaining token to GetPath.
 */
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using SmSchoolServices.Extensions;
using Microsoft.Extensions.Configuration;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using System.Security.Claims;
using log4net;
using System.Linq.Expressions;
using System.Runtime.InteropServices.ComTypes;

namespace DotnetLib.Secure
{
    public class SecureLogic
    {

        /// <summary>
        /// Draws each of the length characters independently from the 36-symbol alphabet using a
        /// cryptographic RNG. A length of 0 gives an empty string, and a negative length throws
        /// from Enumerable.Repeat.
        /// </summary>
        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return new string(Enumerable.Repeat(chars, length)
              .Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray());
        }
        /// <summary>
        /// The signature is the SHA-256 hex of the Newtonsoft JSON of data with key appended as
        /// plain text. The result therefore depends on property order and formatting, so the other
        /// side must serialize identically. The serialized body is written to the debug log before
        /// hashing.
        /// </summary>
        public static string CreateSignature(ILog log, object data, string key)
        {
            string inputJSON = JsonConvert.SerializeObject(data);
            log.Debug($"body to signature: {inputJSON}");
            return ComputeSHA256Hash(inputJSON + key);
        }

        public static string ComputeSHA256Hash(string text)
        {
            using (SHA256Managed sha256 = new SHA256Managed())

            {
                // Convert.ToHexString yields 64 uppercase hex characters with no separators, and
                // ToLower makes them lowercase.
                return Convert.ToHexString(sha256.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
            }

        }

        private static byte[] HashHMAC(byte[] key, byte[] message)
        {
            using var hash = new HMACSHA256(key);
            return hash.ComputeHash(message);
        }

        public static string HashHMACHex(string key, string message)
        {
            // ASCIIEncoding.Default resolves to the inherited Encoding.Default, which is UTF-8 on
            // .NET 5 and later, not ASCII.
            Byte[] keyByte = ASCIIEncoding.Default.GetBytes(key);

            Byte[] messageByte = ASCIIEncoding.Default.GetBytes(message);
            var hashValue = HashHMAC(keyByte, messageByte);
            return Convert.ToHexString(hashValue).ToLower();
        }

        public static string GenRequestId()
        {
            // Ticks are 100-nanosecond units, so the numeric part is the UTC time since 1970 and
            // grows by 10,000,000 per second. Four random characters are prefixed to it.
            long ticksSinceEpoch = DateTime.UtcNow.Ticks - DateTime.UnixEpoch.Ticks;
            return RandomString(4) + ticksSinceEpoch.ToString();
        }
        public static string GenerateBillOrder()
        {
            // Ten random characters followed by an eight-digit number give an 18-character
            // identifier. GenerateTransactionId builds the same shape.
            return RandomString(10) + GenerateUniqueNumber();
        }
        public static string GenerateTransactionId()
        {
            return RandomString(10) + GenerateUniqueNumber();
        }
        public static string GenerateUniqueNumber()
        {
            byte[] randomBytes = new byte[4];
            RandomNumberGenerator.Create().GetBytes(randomBytes);
            // Modulo 100,000,000 bounds the value to 0–99,999,999, and D8 zero-pads it to exactly
            // eight digits; for example, 42 becomes 00000042.
            uint number = BitConverter.ToUInt32(randomBytes, 0) % 100000000;
            return string.Format("{0:D8}", number);
        }
        public static string GetLanguage(HttpRequest httpRequest)
        {

            StringValues checkLang = httpRequest.Headers["Language"];

            // Falls back to en when the header is absent or empty. If the header is sent several
            // times, StringValues.ToString joins the values with commas.
            if (!CollectionUtilities.IsNullOrEmpty(checkLang))
            {
                return checkLang.ToString();
            }
            return "en";
        }

        /// <summary>
        /// Expects a JSON object mapping language codes to strings, such as
        /// {"en":"Hi","fr":"Salut"}. It returns an empty string for null or empty input, for a JSON
        /// null, or when the requested language is missing, with no fallback to en. Key lookup is
        /// case-sensitive, and malformed JSON throws from the deserializer.
        /// </summary>
        public static string GetLocalizedValue(string? json, string language = "en")
        {
            if (json == null || json.Length == 0)
            {
                return "";
            }
            Dictionary<string, string>? data = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

            if (data == null)
            {
                return "";
            }
            if (data.ContainsKey(language))
            {
                return data[language];
            }
            return "";
        }

        /// <summary>
        /// Validates the signature against Jwt:Key and leaves lifetime checking at its default, but
        /// skips issuer and audience checks. It throws when validation fails or when no claim of
        /// type nameKey exists, because First has no default.
        /// </summary>
        public static string GetValueFromToken(IConfiguration configuration, string token, string nameKey)
        {
            byte[] keyByte = System.Text.Encoding.ASCII.GetBytes(configuration["Jwt:Key"] == null ? "" : configuration["Jwt:Key"]);

            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();

            TokenValidationParameters validationParameters = new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new SymmetricSecurityKey(keyByte),
                ValidateIssuer = false,
                ValidateAudience = false,
            };
            ClaimsPrincipal claimsPrincipals = tokenHandler.ValidateToken(token, validationParameters, out var securityToken);
            string id = claimsPrincipals.Claims.First(x => x.Type == nameKey).Value;
            return id;
        }

        /// <summary>
        /// Logs the input and its digest, the 32-character lowercase hex MD5 of the UTF-8 bytes.
        /// GenerateMD5 returns the same digest without logging.
        /// </summary>
        public static string CreateMD5(ILog log, string inforRequest)
        {
            log.Debug($"inforRequest: {inforRequest}");


            byte[] hashValue;
            using (MD5 md5 = MD5.Create())
            {
                hashValue = md5.ComputeHash(Encoding.UTF8.GetBytes(inforRequest));
            }
            var myHash = BitConverter.ToString(hashValue).Replace("-", "").ToLower();
            log.Debug($"myHash: {myHash}");
            return myHash;
        }

        /// <summary>
        /// Issues a token signed with HMAC-SHA512 over Jwt:Key that is valid for 900 minutes (15
        /// hours). Its claims are a fresh random Id, the caller's UserId, a jti, and Paths, which
        /// holds the list serialized as a JSON array string, e.g. ["/a","/b"]. A missing Jwt:Key
        /// throws from GetBytes.
        /// </summary>
        public static string GenToken(IConfiguration configuration, string userId, List<string> paths)
        {
            var Issuer = configuration["Jwt:Issuer"];
            var Audience = configuration["Jwt:Audience"];

            var keyByte = System.Text.Encoding.ASCII.GetBytes(configuration["Jwt:Key"]);

            var pathStr = JsonConvert.SerializeObject(paths);

            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[]
                {
                    new Claim("Id", Guid.NewGuid().ToString()),
                    new Claim("UserId", userId),
                    new Claim("Paths", pathStr),
                    new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString())
             }),
                Expires = DateTime.UtcNow.AddMinutes(900),
                Issuer = Issuer,
                Audience = Audience,
                SigningCredentials = new SigningCredentials(
                new SymmetricSecurityKey(keyByte), SecurityAlgorithms.HmacSha512)
            };

            var tokenHandler = new JwtSecurityTokenHandler();
            var token = tokenHandler.CreateToken(tokenDescriptor);

            var stringToken = tokenHandler.WriteToken(token);
            return stringToken;

        }

        /// <summary>
        /// Returns null when the Authorization header is missing or its first value does not start
        /// with Bearer, compared case-insensitively. Otherwise the text after the seven-character
        /// prefix goes to GetPath, and its exceptions for an invalid or expired token propagate to
        /// the caller. On success it logs the request path with the claim name and value.
        /// </summary>
        public static string GetDataFromToken(ILog log, IConfiguration configuration, HttpRequest httpRequest, string nameKey)
        {

            var userToken = "";
            StringValues token = httpRequest.Headers["Authorization"];


            if (token.Count == 0 || !token[0].StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {

                return null;
            }

            userToken = token[0];
            var verifyToken = userToken.Substring("Bearer ".Length);


            string id = GetPath(configuration, verifyToken, nameKey);


            if (id == null)
            {
                return null;
            }

            string url = httpRequest.Path;

            log.Info($"url: {url} || nameKey: {nameKey} value: {id}");
            return id;
        }

        /// <summary>
        /// Performs the same validation and claim lookup as GetValueFromToken and is the one
        /// GetDataFromToken calls. Custom claim names from GenToken, such as UserId, can be passed
        /// directly as nameKey.
        /// </summary>
        public static string GetPath(IConfiguration configuration, string token, string nameKey)
        {
            byte[] keyByte = System.Text.Encoding.ASCII.GetBytes(configuration["Jwt:Key"] == null ? "" : configuration["Jwt:Key"]);

            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();

            TokenValidationParameters validationParameters = new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new SymmetricSecurityKey(keyByte),
                ValidateIssuer = false,
                ValidateAudience = false,
            };
            ClaimsPrincipal claimsPrincipals = tokenHandler.ValidateToken(token, validationParameters, out var securityToken);
            string id = claimsPrincipals.Claims.First(x => x.Type == nameKey).Value;
            return id;
        }

        /// <summary>
        /// Expects Base64 of a ciphertext made with the matching public key and PKCS#1 v1.5
        /// padding. The recovered plaintext is written to the debug log.
        /// </summary>
        public static string DecryptRSA(ILog log, string privateKeyPath, string data)
        {
            // Convert the data from base64 to byte array
            byte[] encryptedData = Convert.FromBase64String(data);

            // Load the private key from file
            using RSA rsa = LoadPrivateKeyFromFile(privateKeyPath);

            // Decrypt the data using the private key
            byte[] decryptedData = rsa.Decrypt(encryptedData, RSAEncryptionPadding.Pkcs1);

            // Convert the decrypted data back to a string
            string decryptedString = Encoding.UTF8.GetString(decryptedData);
            log.Debug($"Decrypted Data: {decryptedString}");

            return decryptedString;
        }

        /// <summary>
        /// The file must hold a binary DER-encoded PKCS#1 RSAPrivateKey rather than PEM text, or
        /// ImportRSAPrivateKey throws. The caller owns the returned instance and must dispose it,
        /// which DecryptRSA does with a using declaration.
        /// </summary>
        static RSA LoadPrivateKeyFromFile(string filePath)
        {
            // Read the private key from file
            byte[] privateKeyBytes = File.ReadAllBytes(filePath);

            // Create an RSA instance
            RSA rsa = RSA.Create();

            // Import the private key
            rsa.ImportRSAPrivateKey(privateKeyBytes, out _);

            return rsa;
        }
        /// <summary>
        /// Encryption.FromXmlFile is given the provider and the key file path before use. The false
        /// argument selects PKCS#1 v1.5 padding, and the result is decoded as UTF-8.
        /// </summary>
        public static string DecryptRSAXml(string filePath, string data)
        {
            using var rsa = new RSACryptoServiceProvider();
            Encryption.FromXmlFile(rsa, filePath);

            var dataDecode = Convert.FromBase64String(data);

            var dataAfterEncrypt = rsa.Decrypt(dataDecode, false);

            return Encoding.UTF8.GetString(dataAfterEncrypt);
        }
        /// <summary>
        /// The UTF-8 input must fit in one RSA block, which is the key size in bytes minus 11; for
        /// a 2048-bit key that is at most 245 bytes. The ciphertext is returned as Base64 so
        /// DecryptRSAXml can take it back.
        /// </summary>
        public static string EncryptRSAXml(string filePath, string data)
        {
            using var rsa = new RSACryptoServiceProvider();
            Encryption.FromXmlFile(rsa, filePath);


            var dataByte = Encoding.UTF8.GetBytes(data);

            var dataAfterEncrypt = rsa.Encrypt(dataByte, false);


            return Convert.ToBase64String(dataAfterEncrypt);
        }

        /// <summary>
        /// ASCII encoding turns every character above 127 into '?', so such text does not
        /// round-trip. Base64Encode uses UTF-8 instead.
        /// </summary>
        public static string EncodeTo64(string toEncode)
        {
            byte[] toEncodeAsBytes
                = System.Text.ASCIIEncoding.ASCII.GetBytes(toEncode);
            string returnValue
                  = System.Convert.ToBase64String(toEncodeAsBytes);
            return returnValue;
        }

        public static string DecodeFrom64(string encodedData)
        {
            byte[] encodedDataAsBytes
                = System.Convert.FromBase64String(encodedData);
            string returnValue =
               System.Text.ASCIIEncoding.ASCII.GetString(encodedDataAsBytes);
            return returnValue;
        }

        public static string GenerateMD5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hashBytes)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// The key string is right-padded with spaces to 32 characters, UTF-8 encoded and cut to 32
        /// bytes, which gives AES-256; for example, "abc" becomes "abc" plus 29 spaces. With the
        /// fixed all-zero IV and the default CBC/PKCS7 settings, the same plaintext and key always
        /// give the same ciphertext. Decrypt must use the same key string.
        /// </summary>
        public static string Encrypt(string plainText, string key)
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(key.PadRight(32)).Take(32).ToArray();
                aesAlg.IV = new byte[16];

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);
                    }
                    // This runs after the inner using blocks close, which flushes the final padded
                    // block into msEncrypt. MemoryStream.ToArray still works on a disposed stream.
                    return Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
        }
        /// <summary>
        /// Reverses Encrypt with the same key derivation and zero IV. Invalid Base64 throws
        /// FormatException, and a wrong key usually fails padding removal with a
        /// CryptographicException.
        /// </summary>
        public static string Decrypt(string cipherText, string key)
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(key.PadRight(32)).Take(32).ToArray();
                aesAlg.IV = new byte[16];

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (var msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                using (var srDecrypt = new StreamReader(csDecrypt))
                {
                    return srDecrypt.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Produces the same lowercase 64-character hex SHA-256 of the UTF-8 input as
        /// ComputeSHA256Hash.
        /// </summary>
        public static string Sha256Hash(string rawData)
        {
            // Create a SHA256   
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // ComputeHash - returns byte array  
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

                // Convert byte array to a string   
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }
        /// <summary>
        /// Both key and input are ASCII-encoded, so non-ASCII characters become '?' before hashing,
        /// unlike HashHMACHex. The output is 64 lowercase hex characters.
        /// </summary>
        public static string HMACSHA256Encode(string input, string key)
        {
            var encoding = new System.Text.ASCIIEncoding();

            byte[] keyByte = encoding.GetBytes(key);
            using var hmacsha256 = new HMACSHA256(keyByte);

            byte[] messageBytes = System.Text.Encoding.ASCII.GetBytes(input);
            using (var stream = new MemoryStream(messageBytes))
            {
                return byteToHex(hmacsha256.ComputeHash(stream));
            }
        }

        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        /// <summary>
        /// BitConverter produces pairs such as "AB-01"; removing the dashes and lowering gives
        /// "ab01".
        /// </summary>
        private static string byteToHex(byte[] hash)
        {
            string result = BitConverter.ToString(hash)
                  .Replace("-", "")
                  .ToLower();
            return result;
        }
    }
}
