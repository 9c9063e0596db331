using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DataManager {
  /// <summary>
  /// AES-256 in CBC mode with PKCS7 padding. The key text is hashed with SHA-256 to a 32-byte key;
  /// encrypted data starts with its 16-byte IV.
  /// </summary>
  public static class AesLib {
    public static class Utility {
      public const string AES_CIPHER = "StorageDataManager.Templates";

      public static byte[] Encrypt( byte[] data, string key ) {
        using ( var aes = Create( key ) ) {
          aes.GenerateIV();
          using ( var output = new MemoryStream() ) {
            output.Write( aes.IV, 0, aes.IV.Length );
            using ( var encryptor = aes.CreateEncryptor() )
            using ( var stream = new CryptoStream( output, encryptor, CryptoStreamMode.Write ) ) {
              stream.Write( data, 0, data.Length );
              stream.FlushFinalBlock();
              return output.ToArray();
            }
          }
        }
      }

      public static byte[] Decrypt( byte[] data, string key ) {
        using ( var aes = Create( key ) ) {
          var iv = new byte[aes.BlockSize / 8];
          Array.Copy( data, iv, iv.Length );
          aes.IV = iv;
          using ( var decryptor = aes.CreateDecryptor() ) {
            return decryptor.TransformFinalBlock( data, iv.Length, data.Length - iv.Length );
          }
        }
      }

      static Aes Create( string key ) {
        var aes = Aes.Create();
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        using ( var sha = SHA256.Create() ) {
          aes.Key = sha.ComputeHash( Encoding.UTF8.GetBytes( key ) );
        }
        return aes;
      }
    }
  }
}
