/*
 * Fetches a file as text or bytes, either from an HTTP URL with a timeout or from the local disk.
 * LoadText and LoadBinary pick the source by whether the string contains "://", and both download
 * paths open the response through GetResponseStream and dispose it once it is read.
 */
using System;
using System.IO;
using System.Net;

namespace DataManager
{
public static class DownloadFiles
{
  /// <summary>
  /// In milliseconds, so the default wait is 15 seconds for connecting and for each read.
  /// </summary>
  public const int TIMEOUT = 15000;
  public static string DownloadTextFile(string url, int timeout)
  {
    string resultString = null;

    using (Stream resultResponseStream = GetResponseStream(url, timeout))
    using (StreamReader reader = new StreamReader( resultResponseStream ))
    {
      resultString = reader.ReadToEnd();
    }

    return resultString;
  }

  public static byte[] DownloadBinaryFile(string url, int timeout)
  {
    byte[] resultData;

    using (Stream resultResponseStream = GetResponseStream(url, timeout))
    {
      resultData = Assets.Scripts.Common.Utils.ReadFully(resultResponseStream);
    }

    return resultData;
  }

  private static Stream GetResponseStream(string url, int timeout)
  {
    WebResponse resultResponse = null;
    Stream resultResponseStream = null;

    try
    {
      // The cast means only schemes that produce an HttpWebRequest work; request and response
      // errors propagate to the caller.
      HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
      webRequest.KeepAlive = false;
      webRequest.Credentials = CredentialCache.DefaultCredentials;
      webRequest.Timeout = timeout;
      webRequest.ReadWriteTimeout = timeout;

      resultResponse = webRequest.GetResponse();
      resultResponseStream = resultResponse.GetResponseStream();
    }
    finally
    { }

    return resultResponseStream;
  }

  public static byte[] LoadBinary(string filePath, int timeout = TIMEOUT)
  {
    byte[] result = null;
    if (filePath.Contains("://"))
    {
      result = DownloadBinaryFile(filePath, timeout);
    }
    else
    {
      // A missing local file throws here, whereas LoadText returns null for it.
      result = File.ReadAllBytes(filePath);
    }

    return result;
  }

  public static string LoadText(string filePath, int timeout = TIMEOUT)
  {
    string result = null;
    if (filePath.Contains("://"))
    {
      result = DownloadTextFile(filePath, timeout);
    }
    else if (File.Exists(filePath))
    {
      result = File.ReadAllText(filePath);
    }

    return result;
  }

}
}
