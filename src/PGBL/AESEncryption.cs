/*
 * Turns text into Base64 ciphertext and back with Rijndael in CBC mode, using a key derived from a
 * pass phrase by PasswordDeriveBytes. Encrypt and Decrypt each rebuild the key and IV from their
 * own arguments, so text only decrypts when the pass phrase, salt, hash name, iteration count, IV
 * string and key size all match the ones used to encrypt it. Nothing is kept between calls.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace LORVETRO.PGBL
{
    public class AESEncryption
    {
        public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            byte[] _initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            byte[] _saltValueBytes = Encoding.ASCII.GetBytes(saltValue);
            byte[] _plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            PasswordDeriveBytes _password = new PasswordDeriveBytes(passPhrase, _saltValueBytes, hashAlgorithm, passwordIterations);
            // keySize is in bits: 256 asks for 32 key bytes and 128 for 16. Rijndael takes only
            // 128, 192 or 256-bit keys, and other sizes make CreateEncryptor throw.
            byte[] _keyBytes = _password.GetBytes(keySize / 8);
            RijndaelManaged _symmetricKey = new RijndaelManaged();
            _symmetricKey.Mode = CipherMode.CBC;
            // The IV is the ASCII bytes of initVector and must match the default 16-byte block
            // size, for example a 16-character string.
            ICryptoTransform _encryptor = _symmetricKey.CreateEncryptor(_keyBytes, _initVectorBytes);
            MemoryStream _memoryStream = new MemoryStream();
            CryptoStream _cryptoStream = new CryptoStream(_memoryStream, _encryptor, CryptoStreamMode.Write);
            _cryptoStream.Write(_plainTextBytes, 0, _plainTextBytes.Length);
            // FlushFinalBlock pads and writes the last block; reading the memory stream before it
            // would lose the tail of the ciphertext.
            _cryptoStream.FlushFinalBlock();

            byte[] _cipherTextBytes = _memoryStream.ToArray();
            _memoryStream.Close();
            _cryptoStream.Close();
            return Convert.ToBase64String(_cipherTextBytes);
        }
        public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            byte[] _initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            byte[] _saltValueBytes = Encoding.ASCII.GetBytes(saltValue);
            byte[] _cipherTextBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes _password = new PasswordDeriveBytes(passPhrase, _saltValueBytes, hashAlgorithm, passwordIterations);
            byte[] _keyBytes = _password.GetBytes(keySize / 8);
            using RijndaelManaged _symmetricKey = new RijndaelManaged();
            _symmetricKey.Mode = CipherMode.CBC;
            using ICryptoTransform _decryptor = _symmetricKey.CreateDecryptor(_keyBytes, _initVectorBytes);
            // The using declarations release the streams and the cipher also when a wrong key makes
            // Read throw.
            using MemoryStream _memoryStream = new MemoryStream(_cipherTextBytes);
            using CryptoStream _cryptoStream = new CryptoStream(_memoryStream, _decryptor, CryptoStreamMode.Read);
            // Padding makes the ciphertext at least as long as the plaintext, so a buffer of the
            // ciphertext's length always holds the result.
            byte[] _plainTextBytes = new byte[_cipherTextBytes.Length];
            // One Read may return only part of the text, so reading goes on until the stream ends;
            // only the bytes actually decrypted are turned back into text.
            int _decryptedByteCount = 0, _readCount;
            while ((_readCount = _cryptoStream.Read(_plainTextBytes, _decryptedByteCount, _plainTextBytes.Length - _decryptedByteCount)) > 0)
                _decryptedByteCount += _readCount;
            _memoryStream.Close();
            _cryptoStream.Close();
            return Encoding.UTF8.GetString(_plainTextBytes, 0, _decryptedByteCount);
        }
    }
}
