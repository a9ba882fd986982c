using System.Security.Cryptography;

namespace SmSchoolServices.Extensions
{
    public class Encryption
    {
        /// <summary>
        /// Loads a key kept as RSA XML (&lt;RSAKeyValue&gt;…) from the file into the given RSA.
        /// </summary>
        public static void FromXmlFile(RSA rsa, string filePath)
        {
            rsa.FromXmlString(File.ReadAllText(filePath));
        }
    }
}
