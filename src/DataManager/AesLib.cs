using System;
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
