/*
 * Runs HTTP requests on its own background thread and hands each result to caller-supplied
 * callbacks. Start or StartPermanent checks the setup, sets the mode and launches MainWork.
 * MainWork loops until stopped: whenever a text or byte body is pending it sends that body. It
 * then passes the response as text to OnSuccess or as a stream to OnSuccessStream, and the mode
 * decides whether the body is kept, replaced or dropped. SetRequest and SetRequestBytes replace
 * the pending body from outside, and Stop sets the flag the loop checks at the top of each pass.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Assets.Scripts.Common;


public class HttpRequestInThread : LogBase, IDisposable
{
    /// <summary>
    /// SingleShot sends a text request once. WhileRequestResultNotNull uses OnSuccess's return
    /// value as the next request text, so the loop ends once it returns null. Permanent keeps the
    /// thread alive with nothing pending and calls onFree between short sleeps.
    /// </summary>
    public enum ModeE
    {
        SingleShot,
        WhileRequestResultNotNull,
        Permanent,
    }

    private bool _getFile = false;
    private string _requestText = null;
    private byte[] _requestBytes = null;
    private Action _onFree = null;
    private Thread _thread = null;
    private bool _stoped = false;

    public string Url;
    public string Name;
    public Func<string, string> OnSuccess = null;
    public Action<Stream> OnSuccessStream = null;
    public Action<string> OnError = null;
    /// <summary>
    /// Milliseconds, copied to both Timeout and ReadWriteTimeout of POST requests (40000 is 40 s);
    /// requests made with getFile keep the HttpWebRequest defaults.
    /// </summary>
    public int Timeout = 40000;


    public ModeE Mode { get; private set; }

    /// <summary>
    /// Preconditions checked through Invs.Inv before any thread starts: a non-empty Url, an OnError
    /// callback, at least one success callback and a positive Timeout.
    /// </summary>
    private void ValidateStart()
    {
        Invs.Inv(!String.IsNullOrEmpty(Url), "!string.IsNullOrEmpty(_url)");
        Invs.Inv(OnError != null, "_onError != null");
        Invs.Inv(OnSuccess != null || OnSuccessStream != null, "_onSuccess != null || OnSuccessStream != null");
        Invs.Inv(Timeout > 0, "Timeout > 0");
    }
    /// <summary>
    /// The body is set before the thread starts because MainWork leaves at once in non-Permanent
    /// modes when nothing is pending.
    /// </summary>
    public void Start(string requestText, ModeE mode, bool getFile = false)
    {
        ValidateStart();

        Mode = mode;
        _getFile = getFile;
        _requestText = requestText;
        _thread = new Thread(this.MainWork);
        _thread.Start();
    }
    /// <summary>
    /// Starts with no body; the loop idles and calls onFree until a body arrives through SetRequest
    /// or SetRequestBytes.
    /// </summary>
    public void StartPermanent(Action onFree)
    {
        ValidateStart();

        Mode = ModeE.Permanent;
        _onFree = onFree;
        _thread = new Thread(this.MainWork);
        _thread.Start();
    }
    /// <summary>
    /// The thread ends once the request in flight is done, sending nothing more; after this the
    /// instance does not start again.
    /// </summary>
    public void Stop()
    {
        if (_thread != null && !_stoped)
        {
            // Only the flag is set: the worker is neither joined nor aborted, and it leaves when
            // it next reaches the check at the top of its loop.
            _stoped = true;

            _thread = null;
        }
    }

    /// <summary>
    /// Text and byte bodies exclude each other, so each setter clears the other field.
    /// </summary>
    public void SetRequest(string requestText, bool getFile = false)
    {
        _requestText = requestText;
        _requestBytes = null;
        _getFile = getFile;
    }
    public void SetRequestBytes(byte[] requestBytes, bool getFile = false)
    {
        _requestText = null;
        _requestBytes = requestBytes;
        _getFile = getFile;
    }

    private bool IsHasDataToSend
    {
        get { return _requestBytes != null || _requestText != null; }
    }

    /// <summary>
    /// Returns the whole response read as text. Exceptions, including timeouts, propagate to
    /// MainWork, and the finally block closes the response either way.
    /// </summary>
    private string SendRequestAndGetResultAsText()
    {
        string lastRequestText = _requestText;
        WebResponse objRes = null;
        try
        {
            HttpWebRequest objReq = (HttpWebRequest)WebRequest.Create(Url);
                       
            
            // With getFile the request keeps the default GET method and sends no body, even if one
            // is pending.
            if (!_getFile)
            {
                objReq.ContentType = "application/x-www-form-urlencoded";
                objReq.Method = "POST";
                objReq.KeepAlive = false;
                objReq.Credentials = CredentialCache.DefaultCredentials;
                objReq.Timeout = Timeout;
                objReq.ReadWriteTimeout = Timeout;
                Stream stream = objReq.GetRequestStream();

                if (_requestText != null)
                {
                    Log("SEND URL=", GetHashCode(), GetHashCode(), Url, "TEXT=", _requestText);

                    byte[] requestBodyBytes = System.Text.Encoding.UTF8.GetBytes(_requestText);
                    stream.Write(requestBodyBytes, 0, requestBodyBytes.Length);
                }
                else if (_requestBytes != null)
                {
                    Console.WriteLine("SEND REQUEST BYTES " + Url);

                    stream.Write(_requestBytes, 0, _requestBytes.Length);
                }

                stream.Close();
            }


            string result = string.Empty;

            objRes = objReq.GetResponse();
            using (Stream responseStream = objRes.GetResponseStream())
            {
                using (StreamReader sr = new StreamReader(responseStream))
                {
                    string resultText = sr.ReadToEnd();
                    result = resultText;
                }
            }

            return result;
        }
        finally
        {
            if (objRes != null)
            {
                objRes.Close();
                objRes = null;
            }
        }
    }

    /// <summary>
    /// Same request setup as the text variant, but the open response stream goes to action. Every
    /// exception is caught here and reported through OnError with a "SendRequest ex=" prefix
    /// instead of reaching MainWork.
    /// </summary>
    private void SendRequest(Action<Stream> action)
    {
        WebResponse objRes = null;
        try
        {
            HttpWebRequest objReq = (HttpWebRequest)WebRequest.Create(Url);

            if (!_getFile)
            {
                objReq.ContentType = "application/x-www-form-urlencoded";
                objReq.Method = "POST";
                objReq.KeepAlive = false;
                objReq.Credentials = CredentialCache.DefaultCredentials;
                objReq.Timeout = Timeout;
                objReq.ReadWriteTimeout = Timeout;
                Stream stream = objReq.GetRequestStream();

                if (_requestText != null)
                {
                    Console.WriteLine("SEND REQUEST " + Url + " TEXT=" + _requestText);
                    Log("SEND URL=", GetHashCode(), GetHashCode(), Url, "TEXT=", _requestText);
                    byte[] requestBodyBytes = Encoding.UTF8.GetBytes(_requestText);
                    stream.Write(requestBodyBytes, 0, requestBodyBytes.Length);
                }
                else if (_requestBytes != null)
                {
                    Console.WriteLine("SEND REQUEST BYTES " + Url);
                    stream.Write(_requestBytes, 0, _requestBytes.Length);
                }

                stream.Close();
            }

            objRes = objReq.GetResponse();
            // The stream is disposed as soon as action returns, so action must read it before
            // returning.
            using (Stream responseStream = objRes.GetResponseStream())
            {
                action(responseStream);
            }
        }
        catch (Exception ex)
        {
            OnError("SendRequest ex=" + ex.Message);
        }
        finally
        {
            if (objRes != null)
            {
                objRes.Close();
                objRes = null;
            }
        }
    }

    private void MainWork()
    {
        while (!_stoped)
        {
            // Outside Permanent mode, an empty body ends the thread.
            if (!IsHasDataToSend && Mode != ModeE.Permanent) break;

            if (IsHasDataToSend)
            {
                // When both callbacks are set, the text path wins and OnSuccessStream is ignored.
                if (OnSuccess != null)
                {
                    string result = null;
                    bool hasError = false;
                    bool isTimeout = false;
                    try
                    {
                        result = SendRequestAndGetResultAsText();
                    }
                    catch (Exception ex)
                    {
                        var webEx = ex as WebException;
                        // A timeout is neither an error nor a success: the body stays pending and
                        // the same request is sent again on the next pass, with no callback
                        // invoked.
                        isTimeout = webEx != null && webEx.Status == WebExceptionStatus.Timeout;
                        if (!isTimeout)
                        {
                            hasError = true;
                            // Any other failure drops the pending body, so non-Permanent modes end
                            // on the next pass and Permanent goes back to idling.
                            _requestText = null;
                            _requestBytes = null;
                            if (OnError != null)
                                OnError("MainWork ex=" + ex.Message); 
                        }
                    }

                    if (!hasError && !isTimeout)
                    {
                        _requestText = null;

                        if (Mode == ModeE.SingleShot)
                        {
                            OnSuccess(result);
                        }
                        else
                        {
                            // For example, if OnSuccess returns "page=2", that text is sent next;
                            // returning null leaves no text pending.
                            _requestText = OnSuccess(result);
                        }
                    }
                }
                else if (OnSuccessStream != null)
                {
                    bool isTimeout = false;
                    try
                    {
                        // After the stream request the body is cleared only in SingleShot; in other
                        // modes the same request is sent again on each pass.
                        SendRequest(this.OnSuccessStream);
                        if (Mode == ModeE.SingleShot)
                        {
                            _requestText = null;
                            _requestBytes = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        var webEx = ex as WebException;
                        isTimeout = webEx != null && webEx.Status == WebExceptionStatus.Timeout;

                        if (!isTimeout)
                        {
                            if (OnError != null)
                                OnError("MainWork ex2=" + ex.Message); 
                        }
                    }
                }
            }
            else if (Mode == ModeE.Permanent)
            {
                // The sleep keeps the idle loop from spinning before onFree gets the chance to
                // queue the next body.
                Thread.Sleep(10);

                _onFree();
            }
            else break;
        }
    }

    /// <summary>
    /// Explicit implementation, reached only through an IDisposable reference; the callbacks are
    /// cleared before the thread is told to stop.
    /// </summary>
    void IDisposable.Dispose()
    {
        OnSuccess = null;
        OnError = null;
        Stop();
    }
}
