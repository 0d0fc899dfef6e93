using System;
using System.Configuration;
using LORVETRO.PGBL;

namespace LORVETRO.GenericBL
{
    /// <summary>
    /// Pledge settings, read from the application's config file (appSettings), and the one place
    /// that holds the AES parameters the settings and the depositories' replies are encrypted with.
    /// </summary>
    public class ConfigManager
    {
        private const string AES_SALT = "LRVPGBLSalt2k";
        private const string AES_HASH_ALGORITHM = "SHA1";
        private const int AES_ITERATIONS = 2;
        private const string AES_INIT_VECTOR = "LRV@PGBL#1nitV3c";
        private const int AES_KEY_SIZE = 256;

        /// <summary>
        /// The CDSL reply key, kept encrypted; AESEncodeDecode with mode 'D' gives the key itself.
        /// </summary>
        public static string PLEDGE_CDSL_ENCDECR_KEY { get { return ConfigurationManager.AppSettings["PLEDGE_CDSL_ENCDECR_KEY"]; } }

        public static string PLEDGE_POST_RESPONSE_URL { get { return ConfigurationManager.AppSettings["PLEDGE_POST_RESPONSE_URL"]; } }

        /// <summary>
        /// Mode 'E' encrypts the value with the key as pass phrase, 'D' decrypts it.
        /// </summary>
        public static string AESEncodeDecode(string strValue, char chMode, string strKey)
        {
            if (chMode == 'E')
            {
                return AESEncryption.Encrypt(strValue, strKey, AES_SALT, AES_HASH_ALGORITHM, AES_ITERATIONS, AES_INIT_VECTOR, AES_KEY_SIZE);
            }
            return AESEncryption.Decrypt(strValue, strKey, AES_SALT, AES_HASH_ALGORITHM, AES_ITERATIONS, AES_INIT_VECTOR, AES_KEY_SIZE);
        }
    }
}
