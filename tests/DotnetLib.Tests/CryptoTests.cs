/*
 * Unit tests for SecureLogic that pin the formats its helpers produce: random identifier shapes,
 * lowercase hex digests and HMACs, RSA with binary PKCS#1 and XML key files, passphrase-keyed AES,
 * and Base64. Each RSA test generates a fresh 2048-bit key, writes it to a temp file for the
 * helper to read, and deletes the file afterwards.
 */
using System.Security.Cryptography;
using System.Text;
using DotnetLib.Secure;
using log4net;
using Newtonsoft.Json;
using Xunit;

namespace DotnetLib.Tests
{
    public class CryptoTests
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoTests));

        [Fact]
        public void RandomIdsHaveTheirShapes()
        {
            Assert.Matches("^[A-Z0-9]{12}$", SecureLogic.RandomString(12));
            // Ticks since the Unix epoch are captured before the id is generated. The id's numeric
            // suffix can therefore be no smaller than this, and the one-minute upper bound allows
            // for a slow run.
            var ticks = DateTime.UtcNow.Ticks - DateTime.UnixEpoch.Ticks;
            var requestId = SecureLogic.GenRequestId();
            Assert.Matches("^[A-Z0-9]{4}[0-9]+$", requestId);
            // A request id is four uppercase alphanumerics followed by a decimal tick count since
            // the Unix epoch, so the substring from index 4 parses as a long.
            Assert.InRange(long.Parse(requestId.Substring(4)), ticks, ticks + TimeSpan.TicksPerMinute);
            Assert.Matches("^[0-9]{8}$", SecureLogic.GenerateUniqueNumber());
            // Bill orders and transaction ids share one shape: ten uppercase alphanumerics
            // followed by eight digits.
            Assert.Matches("^[A-Z0-9]{10}[0-9]{8}$", SecureLogic.GenerateBillOrder());
            Assert.Matches("^[A-Z0-9]{10}[0-9]{8}$", SecureLogic.GenerateTransactionId());
        }

        [Fact]
        public void HashesAreLowerCaseHex()
        {
            // Both SHA-256 helpers must give the same 64-character lowercase hex digest, and both
            // MD5 helpers the same 32-character lowercase one.
            const string abcSha256 = "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad";
            Assert.Equal(abcSha256, SecureLogic.ComputeSHA256Hash("abc"));
            Assert.Equal(abcSha256, SecureLogic.Sha256Hash("abc"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", SecureLogic.CreateMD5(Log, "abc"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", SecureLogic.GenerateMD5("abc"));

            const string fox = "The quick brown fox jumps over the lazy dog";
            const string foxHmac = "f7bc83f430538424b13298e6aa6fb143ef4d59a14946175997479dbc2d1a3cd8";
            // The two HMAC helpers take their arguments in opposite order: HashHMACHex takes the
            // key first, while HMACSHA256Encode takes the message first.
            Assert.Equal(foxHmac, SecureLogic.HashHMACHex("key", fox));
            Assert.Equal(foxHmac, SecureLogic.HMACSHA256Encode(fox, "key"));

            var data = new { id = 1, name = "n" };
            // CreateSignature hashes Newtonsoft's serialization with the secret appended, here
            // {"id":1,"name":"n"}secret, so property order and JSON settings change the signature.
            Assert.Equal(SecureLogic.Sha256Hash(JsonConvert.SerializeObject(data) + "secret"), SecureLogic.CreateSignature(Log, data, "secret"));
        }

        [Fact]
        public void RsaDecryptsWithAPkcs1KeyFile()
        {
            using var rsa = RSA.Create(2048);
            var path = Path.GetTempFileName();
            // ExportRSAPrivateKey writes binary PKCS#1 DER rather than PEM, and DecryptRSA must
            // read that form from the path.
            File.WriteAllBytes(path, rsa.ExportRSAPrivateKey());
            var cipher = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes("bí mật"), RSAEncryptionPadding.Pkcs1));
            // The non-ASCII plaintext checks that decrypted bytes are decoded as UTF-8.
            Assert.Equal("bí mật", SecureLogic.DecryptRSA(Log, path, cipher));
            File.Delete(path);
        }

        [Fact]
        public void RsaXmlKeyFileRoundTrips()
        {
            using var rsa = RSA.Create(2048);
            var path = Path.GetTempFileName();
            // ToXmlString(true) includes the private parameters, so the same file serves both
            // EncryptRSAXml and DecryptRSAXml.
            File.WriteAllText(path, rsa.ToXmlString(true));
            var cipher = SecureLogic.EncryptRSAXml(path, "bí mật");
            // Decrypting with the original key object shows EncryptRSAXml uses PKCS#1 v1.5 padding
            // and UTF-8 bytes, and returns Base64.
            Assert.Equal("bí mật", Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(cipher), RSAEncryptionPadding.Pkcs1)));
            Assert.Equal("bí mật", SecureLogic.DecryptRSAXml(path, cipher));
            File.Delete(path);
        }

        [Fact]
        public void AesRoundTripsAndDependsOnTheKey()
        {
            // The key is an arbitrary-length passphrase rather than a raw AES key. Only decryption
            // with the same passphrase must recover the text.
            var cipher = SecureLogic.Encrypt("plain text", "short key");
            Assert.NotEqual(cipher, SecureLogic.Encrypt("plain text", "other key"));
            Assert.Equal("plain text", SecureLogic.Decrypt(cipher, "short key"));
        }

        [Fact]
        public void Base64BothWays()
        {
            Assert.Equal("aGVsbG8=", SecureLogic.EncodeTo64("hello"));
            Assert.Equal("hello", SecureLogic.DecodeFrom64("aGVsbG8="));
            Assert.Equal("eGluIGNow6Bv", SecureLogic.Base64Encode("xin chào"));
        }
    }
}
