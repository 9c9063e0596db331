/*
 * Sends byte payloads to one URL as HTTP POST requests and hands every non-empty response body to
 * OnDataReceived. The base class runs SendWork and ListenWork repeatedly on two threads. Send only
 * fills a single pending slot, and SendWork posts that slot and clears it once a request succeeds.
 * ListenWork posts an empty body on each pass, so data can arrive without a send. SendSync posts
 * on the caller's thread and skips the slot. Both paths report failures through OnError with the
 * exception message.
 */
using System;
using System.IO;
using System.Net;
using Assets.Scripts.Common;
using ServerSide;
using UnityEngine;

internal class ServerConnectionHttp : ServerConnection2ThreadsBase
{
    private readonly string _url;
    private byte[] _requestBytes;
    /// <summary>
    /// Used as both the connect timeout and the read/write timeout. At 4000 ms, one failed request
    /// can hold a worker thread for up to about four seconds.
    /// </summary>
    private readonly int Timeout = 4000;

    /// <summary>
    /// Only controls whether responses are gzip-decoded. Request bodies are sent as given either
    /// way.
    /// </summary>
    private bool _enableZipping;

    public ServerConnectionHttp(string url, bool enableZipping)
    {
        _enableZipping = enableZipping;
        _url = url;

        // Both worker loops start at once, so ListenWork begins posting before any Send.
        InitThreads(SendWork, ListenWork);
    }

    private bool IsHasDataToSend
    {
        get { return _requestBytes != null; }
    }

    /// <summary>
    /// Polls the server by posting an empty body. An empty response is dropped, so OnDataReceived
    /// only sees non-empty bodies. Errors go to OnError, and the next pass of the loop tries again.
    /// </summary>
    private void ListenWork()
    {
        WebResponse response = null;
        try
        {
            var request = (HttpWebRequest) WebRequest.Create(_url);
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";
            request.KeepAlive = false;
            request.Credentials = CredentialCache.DefaultCredentials;
            request.Timeout = Timeout;
            request.ReadWriteTimeout = Timeout;
            var requestStream = request.GetRequestStream();
            // Writing zero bytes gives the POST an empty body but still opens and closes the
            // request stream.
            requestStream.Write(new byte[0], 0, 0);
            requestStream.Close();

            response = request.GetResponse();
            using (var responseStream = response.GetResponseStream())
            {
                var memStream = new MemoryStream();
                if (responseStream != null)
                {
                    responseStream.CopyTo(memStream);
                }
                var receiedBytes = memStream.ToArray();
                if (receiedBytes.Length > 0)
                {
                    OnDataReceived(receiedBytes, receiedBytes.Length);
                }
            }
        }
        catch (Exception ex)
        {
            if (OnError != null)
            {
                OnError(ex.Message);
            }
        }
        finally
        {
            if (response != null)
            {
                response.Close();
            }
        }
    }

    /// <summary>
    /// HTTP keeps no open link, so callers waiting for a connection can go ahead at once.
    /// </summary>
    public override RSG.Promise WhenConnected()
    {
        return (RSG.Promise) RSG.Promise.Resolved();
    }

    /// <summary>
    /// The slot is cleared only when SendRequest reports success. A failed payload stays in place
    /// and is posted again on a later pass, so later Send calls keep returning false until it gets
    /// through.
    /// </summary>
    private void SendWork()
    {
        if (IsHasDataToSend)
        {
            if (SendRequest(_requestBytes))
            {
                _requestBytes = null;
            }
        }
    }

    /// <summary>
    /// Returns false only when an exception is raised while building, sending or reading the
    /// request. A null payload still posts an empty body. The response body goes to OnDataReceived
    /// from whichever thread made the call.
    /// </summary>
    private bool SendRequest(byte[] bytes)
    {
        var isSendingSuccess = true;
        WebResponse response = null;
        try
        {
            var request = (HttpWebRequest) WebRequest.Create(_url);
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";
            request.KeepAlive = false;
            request.Credentials = CredentialCache.DefaultCredentials;
            request.Timeout = Timeout;
            request.ReadWriteTimeout = Timeout;

            if (_enableZipping)
            {
                request.AutomaticDecompression = DecompressionMethods.GZip;
            }

            var requestStream = request.GetRequestStream();

            if (bytes != null)
            {
                Debug.LogWarning("SEND REQUEST BYTES " + _url);
                requestStream.Write(bytes, 0, bytes.Length);
            }
            requestStream.Close();

            response = request.GetResponse();
            using (var responseStream = response.GetResponseStream())
            {
                var memStream = new MemoryStream();
                responseStream.CopyTo(memStream);
                var receiedBytes = memStream.ToArray();
                if (receiedBytes.Length > 0)
                {
                    OnDataReceived(receiedBytes, receiedBytes.Length);
                }
            }
        }
        catch (Exception ex)
        {
            isSendingSuccess = false;
            if (OnError != null)
            {
                OnError(ex.Message);
            }
            Debug.LogWarning("ex.Message = " + ex.Message);
        }
        finally
        {
            if (response != null)
            {
                response.Close();
            }
        }

        return isSendingSuccess;
    }

    /// <summary>
    /// Only one payload can wait at a time. The call returns false while an earlier one is still
    /// pending, and the caller must retry later.
    /// </summary>
    public override bool Send(byte[] bytes)
    {
        if (_requestBytes != null)
        {
            return false;
        }
        _requestBytes = bytes;
        return true;
    }

    /// <summary>
    /// Blocks the caller for the whole round trip. It does not touch the pending slot, so it can
    /// overlap with a background send.
    /// </summary>
    public override bool SendSync(byte[] bytes)
    {
        return SendRequest(bytes);
    }
}
