/*
 * Saves a log buffer as an encrypted file and decrypts such files back to text, using
 * RijndaelManaged with a fixed key and IV. Save reads the whole buffer, names the file from the
 * current date and Unix timestamp, and passes an encrypting writer to the base class file helper.
 * Load reverses this with the same key and IV, so a file written with other key bytes does not
 * decrypt correctly.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Assets.Scripts.Common;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace Tools.Logger
{
    public class EncodedLogSaver : LogSaverBase
    {
        // Secrets
        private const string SECRET_KEY = "YOUR-32-BYTE-AES-KEY-PLACEHOLDER"; // 32 bytes (AES-256)
        private const string INITIALIZATION_VECTOR = "YOUR-16-BYTE-IV!"; // 16 bytes
        
        private byte[] _key;
        private byte[] _initializationVector;

        public EncodedLogSaver() : base()
        {
            // These are the UTF-8 bytes of the constants. RijndaelManaged rejects a key that is
            // not 16, 24 or 32 bytes, or an IV that is not 16 bytes under its default 128-bit
            // block.
            _key = Encoding.UTF8.GetBytes(SECRET_KEY);
            _initializationVector = Encoding.UTF8.GetBytes(INITIALIZATION_VECTOR);
        }
        
        /// <summary>
        /// Сохраняет лог в указанную папку для дальнейшей выгрузки на сервер.
        /// Данные сжимаются (в текущей реализации никак), кодируются и сохраняются в файл
        /// </summary>
        public override LoggerActionResult Save(LogLinesBuffer logLineBuffer)
        {
            // Returns a failure result without creating any file.
            if (logLineBuffer.IsEmpty)
            {
                return new LoggerActionResult(false, $"empty log");
            }
            var now = TimeManager.Get().Now;
            var time = now.GetUnixTimeStamp();
            // The timestamp makes names unique only to the second; two saves in the same second
            // share a name, and File.Create replaces the earlier file.
            var filePath = $"{LogsFolder}/log_{now.ToString("yyyyMMdd")}_{time}{LOG_FILE_EXTENSION}";
            string logs = logLineBuffer.RawContent(logLineBuffer.Length, 0);

            // Encryption writes straight into the created file stream, and WriteLogsToFile turns
            // any exception thrown inside into a failed result.
            return WriteLogsToFile(stream =>
            {
                EncryptStringToStream(stream, logs);
            }, filePath);
        }

        public override string Load(FileInfo file)
        {
            // Other extensions throw here, and the uploader's per-file catch logs the exception
            // and moves on to the next file.
            if (file.Extension != LOG_FILE_EXTENSION)
            {
                throw new Exception("Invalid log file extension");
            }
            using (var encryptedLogFileStream = File.OpenRead(file.FullName))
            {
                return DecryptStringFromBytes(encryptedLogFileStream);
            }
        }

        private void EncryptStringToStream(FileStream fileStream, string plainText)
        {
            using (var rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = _key;
                rijAlg.IV = _initializationVector;

                ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                // Disposing the writer flushes and disposes the CryptoStream, which writes the
                // final padded block and also closes the file stream.
                using (var cryptoStream = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write))
                {
                    using (var streamWriter = new StreamWriter(cryptoStream))
                    {
                        streamWriter.Write(plainText);
                    }
                }
            }
        }

        private string DecryptStringFromBytes(Stream encryptedTextStream)
        {
            string plaintext = null;

            using (var rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = _key;
                rijAlg.IV = _initializationVector;

                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                using (var cryptoStream = new CryptoStream(encryptedTextStream, decryptor, CryptoStreamMode.Read))
                {
                    // StreamReader defaults to UTF-8, matching the StreamWriter's default encoding
                    // on the write side.
                    using (var streamReader = new StreamReader(cryptoStream))
                    {
                        plaintext = streamReader.ReadToEnd();
                    }
                }
            }

            return plaintext;
        }
    }
}
