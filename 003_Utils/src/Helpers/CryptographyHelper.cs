using log4net;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace Utils.Helpers
{
    public static class CryptographyHelper
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Sixteen bytes matches the 128-bit block size, which is the length an AES IV must have.
        /// </summary>
        public static readonly byte[] DefaultIV = new byte[16]; // No idea what to do with it except to assume when not specified

        #endregion Fields

        #region Methods

        private static void LogInfo(string info)
        {
            _log.LogInfo(info);
        }

        /// <summary>
        /// Every AES method here builds its provider through this one, so encryption and decryption
        /// share block size, mode and padding. Changing the mode or padding here makes data written
        /// with the old settings undecryptable. The caller owns the provider and must dispose it.
        /// </summary>
        private static AesCryptoServiceProvider CreateAesCryptoServiceProvider()
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            AesCryptoServiceProvider aesCryptoServiceProvider = new AesCryptoServiceProvider()
            {
                BlockSize = 128, // Must be 128 for AES, don't care otherwise
                FeedbackSize = 8, // Don't care, but 8 is the .net default (and for compatibility with old code)
                Mode = CipherMode.CBC, // Add also CipherMode.CFB & CipherMode.CBC, Default is CBC
                Padding = PaddingMode.PKCS7 // Add also PaddingMode.Zeros, Default is PKCS7
            };

            LogInfo("CreateAesCryptoServiceProvider");
            LogInfo($"int BlockSize = {aesCryptoServiceProvider.BlockSize}");
            LogInfo($"int FeedbackSize = {aesCryptoServiceProvider.FeedbackSize}");
            // This logs the provider's default key size, because callers set KeySize only after
            // this returns.
            LogInfo($"int KeySize = {aesCryptoServiceProvider.KeySize}");
            LogInfo($"CipherMode Mode = {aesCryptoServiceProvider.Mode}");
            LogInfo($"PaddingMode Padding = {aesCryptoServiceProvider.Padding}");

            return aesCryptoServiceProvider;
        }

        /// <summary>
        /// The size is in bits; only 128, 192 and 256 are accepted. The key has size / 8 bytes, so
        /// 256 gives 32 bytes.
        /// </summary>
        private static byte[] Generate_AES_Key(int size)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            byte[] key = null;

            // Use using since DetailedRSA_Dispose didn't bring any improvement
            // (no managed memory in the classes)
            using (AesCryptoServiceProvider aesCryptoServiceProvider = CreateAesCryptoServiceProvider())
            {
                aesCryptoServiceProvider.KeySize = size; // If a key of KeySize is not recognized then it throw an exception with allowed KeySize values
                aesCryptoServiceProvider.GenerateKey();
                // The key is read inside the using, before the provider is disposed.
                key = aesCryptoServiceProvider.Key;
            }

            return key;
        }

        public static byte[] Generate_AES_Key_128()
        {
            return Generate_AES_Key(128);
        }

        public static byte[] Generate_AES_Key_192()
        {
            return Generate_AES_Key(192);
        }

        public static byte[] Generate_AES_Key_256()
        {
            return Generate_AES_Key(256);
        }

        /// <summary>
        /// Reads the whole input file into memory, and FileMode.Create overwrites any existing
        /// output. The key must be 16, 24 or 32 bytes and the IV 16 bytes. With PKCS7 padding the
        /// output grows to the next multiple of 16: 100 bytes become 112, 32 become 48, and an
        /// empty file becomes 16.
        /// </summary>
        public static void EncryptFile_AES(string inPath, string outPath, byte[] key, byte[] iv = null)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            // Use using since DetailedRSA_Dispose didn't bring any improvement
            // (no managed memory in the classes)
            using (AesCryptoServiceProvider aesCryptoServiceProvider = CreateAesCryptoServiceProvider())
            {
                // KeySize is set before Key, in bits, so 32 bytes gives 256.
                aesCryptoServiceProvider.KeySize = key.Length * 8; // Convert key len in byte into bits
                aesCryptoServiceProvider.Key = key;
                aesCryptoServiceProvider.IV = iv != null ? iv : DefaultIV; // Initialisation vector matching de Key (for our case IV = new byte[16])

                // Get bytes from file
                byte[] inBuffer = null;
                using (FileStream inFileStream = new FileStream(inPath, FileMode.Open, FileAccess.Read))
                {
                    inBuffer = new byte[inFileStream.Length];
                    // A single Read is expected to fill the buffer. Getting fewer bytes than the
                    // file length throws.
                    if (inFileStream.Read(inBuffer, 0, inBuffer.Length) != inBuffer.Length)
                        throw new Exception($"Error while reading \"{inPath}\"");
                    inFileStream.Close();
                }

                // Encrypt file using crypto streams
                using (ICryptoTransform transform = aesCryptoServiceProvider.CreateEncryptor(aesCryptoServiceProvider.Key, aesCryptoServiceProvider.IV))
                {
                    using (FileStream outFileStream = new FileStream(outPath, FileMode.Create, FileAccess.Write))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(outFileStream, transform, CryptoStreamMode.Write))
                        {
                            csDecrypt.Write(inBuffer, 0, inBuffer.Length);
                            // The padded last block is written here, so the output length is a
                            // multiple of 16.
                            csDecrypt.FlushFinalBlock(); // Process the last block
                            csDecrypt.Close(); // Flush the data from the stream csDecrypt and closes it.
                        }

                        outFileStream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Needs the same key and IV that EncryptFile_AES used. A wrong key or truncated input
        /// fails the padding check and throws a CryptographicException at FlushFinalBlock. By then
        /// the output file has already been created.
        /// </summary>
        public static void DecryptFile_AES(string inPath, string outPath, byte[] key, byte[] iv = null)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            // Use using since DetailedRSA_Dispose didn't bring any improvement
            // (no managed memory in the classes)
            using (AesCryptoServiceProvider aesCryptoServiceProvider = CreateAesCryptoServiceProvider())
            {
                aesCryptoServiceProvider.KeySize = key.Length * 8; // Convert key len in byte into bits
                aesCryptoServiceProvider.Key = key;
                aesCryptoServiceProvider.IV = iv != null ? iv : DefaultIV; // Initialisation vector matching de Key (for our case IV = new byte[16])

                // Get bytes from file
                byte[] inBuffer = null;
                using (FileStream inFileStream = new FileStream(inPath, FileMode.Open, FileAccess.Read))
                {
                    inBuffer = new byte[inFileStream.Length];
                    if (inFileStream.Read(inBuffer, 0, inBuffer.Length) != inBuffer.Length)
                        throw new Exception($"Error while reading \"{inPath}\"");
                    inFileStream.Close();
                }

                // Decrypt file using crypto streams
                using (ICryptoTransform transform = aesCryptoServiceProvider.CreateDecryptor(aesCryptoServiceProvider.Key, aesCryptoServiceProvider.IV))
                {
                    using (FileStream outFileStream = new FileStream(outPath, FileMode.Create, FileAccess.Write))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(outFileStream, transform, CryptoStreamMode.Write))
                        {
                            csDecrypt.Write(inBuffer, 0, inBuffer.Length);
                            csDecrypt.FlushFinalBlock(); // Process the last block
                            csDecrypt.Close(); // Flush the data from the stream csDecrypt and closes it.
                        }

                        outFileStream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// The key must not be null, since the log line reads key.Length. The text is encoded by
        /// the StreamWriter's default UTF-8 and then encrypted. For example, a 5-character ASCII
        /// string gives 5 bytes and 16 bytes of ciphertext. A null string writes nothing and gives
        /// one block of padding.
        /// </summary>
        public static byte[] Encrypt_AES(this string xThis, byte[] key, byte[] iv = null)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);
            // Only the plaintext length is logged, not its content.
            _log.LogInfo(string.Format("xThis.Length = {0},\r\nkey.Length = {1},\r\niv = {2})",
                xThis == null ? "NULL" : xThis.Length.ToString(),
                key.Length,
                iv == null ? "NULL" : iv.GetHexaString()));

            byte[] encrypted = null;

            // Use using since DetailedRSA_Dispose didn't bring any improvement
            // (no managed memory in the classes)
            using (AesCryptoServiceProvider aesCryptoServiceProvider = CreateAesCryptoServiceProvider())
            {
                aesCryptoServiceProvider.KeySize = key.Length * 8; // Convert key len in byte into bits
                aesCryptoServiceProvider.Key = key;
                aesCryptoServiceProvider.IV = iv != null ? iv : DefaultIV; // Initialisation vector matching de Key (for our case IV = new byte[16])

                // Encrypt the message
                using (ICryptoTransform transform = aesCryptoServiceProvider.CreateEncryptor(aesCryptoServiceProvider.Key, aesCryptoServiceProvider.IV))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                        {
                            using (StreamWriter sw = new StreamWriter(cs))
                            {
                                sw.Write(xThis);
                            }
                            // This must come after the StreamWriter is disposed, because disposing
                            // it closes the crypto stream and writes the final block. Reading
                            // earlier would drop that block.
                            encrypted = ms.ToArray();
                        }
                    }
                }
            }

            return encrypted;
        }

        /// <summary>
        /// Reverses Encrypt_AES: the StreamReader decodes as UTF-8, the same encoding the writer
        /// used. A wrong key or IV throws a CryptographicException during ReadToEnd.
        /// </summary>
        public static string Decrypt_AES(this byte[] xThis, byte[] key, byte[] iv = null)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);
            _log.LogInfo(string.Format("xThis = {0},\r\nkey.Length = {1},\r\niv = {2})",
                xThis.GetHexaString(),
                key.Length,
                iv == null ? "NULL" : iv.GetHexaString()));

            string plaintext = null;

            // Use using since DetailedRSA_Dispose didn't bring any improvement
            // (no managed memory in the classes)
            using (AesCryptoServiceProvider aesCryptoServiceProvider = CreateAesCryptoServiceProvider())
            {
                aesCryptoServiceProvider.KeySize = key.Length * 8; // Convert key len in byte into bits
                aesCryptoServiceProvider.Key = key;
                aesCryptoServiceProvider.IV = iv != null ? iv : DefaultIV; // Initialisation vector matching de Key (for our case IV = new byte[16])

                // Decrypt the message
                using (ICryptoTransform transform = aesCryptoServiceProvider.CreateDecryptor(aesCryptoServiceProvider.Key, aesCryptoServiceProvider.IV))
                {
                    using (MemoryStream ms = new MemoryStream(xThis))
                    {
                        using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Read))
                        {
                            using (StreamReader sw = new StreamReader(cs))
                            {
                                plaintext = sw.ReadToEnd();
                            }
                        }
                    }
                }
            }

            return plaintext;
        }

        #endregion Methods
    }
}
