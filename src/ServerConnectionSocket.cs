/*
 * Keeps a TCP link to a host and port and carries raw bytes over it. The constructor connects on
 * its own thread and marshals the result to the main thread. Only after the connection succeeds
 * does it start the send and receive loops of the base class and settle the promise that
 * WhenConnected returns. Received chunks go to a MessageReader, which reports messages through
 * OnReceivedMessage and so through OnDataReceived. Outgoing data uses the same single-slot handoff
 * as the HTTP connection. Close behaves differently depending on whether the connect attempt is
 * still pending.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Assets.Scripts.Common;
using Network;
using RSG;
using ServerSide;
using UI.Screens.Common;
using UnityEngine;

#pragma warning disable 420

internal class ServerConnectionSocket : ServerConnection2ThreadsBase
{
    /// <summary>
    /// Passed to Socket.Poll, which counts microseconds, so each receive check waits about 1 ms.
    /// </summary>
    private const int TIMEOUT = 1000;
    /// <summary>
    /// One Receive call reads at most 64 KiB. Longer data arrives in pieces, and the reader is fed
    /// each piece in turn.
    /// </summary>
    private const int BUFFER_SIZE = 65536;

    private Socket _socket;
    private byte[] _requestBytes;

    private readonly byte[] _receivedBuffer = new byte[BUFFER_SIZE];
    private readonly MessageReader _messageReader;

    private Thread _connectionThread;
    /// <summary>
    /// Settled once, on the main thread, by the constructor's promise chain. Close checks its state
    /// to decide whether a connect is still in flight.
    /// </summary>
    private readonly Promise _connecting;
    /// <summary>
    /// Written by Close and read by the main-thread callback after a connect completes. If it is
    /// set, the new socket is closed and the connect promise is never resolved.
    /// </summary>
    private volatile bool _closed;

    public ServerConnectionSocket(string host, int port, Action onSuccess = null, Action<Exception> onError = null)
    {
        _connecting = new Promise();
        // The worker threads start only after the socket is connected. onSuccess runs before
        // _connecting resolves, and onError runs after it rejects.
        WhenSocketConnected(host, port)
            .Then(() => InitThreads(SendWork, ReceiveWork))
            .Then(() =>
            {
                if (onSuccess != null)
                {
                    onSuccess();
                }
                _connecting.Resolve();
            })
            .Catch(exception =>
            {
                _connecting.Reject(exception);
                if (onError != null)
                {
                    onError(exception);
                }
            });
        _messageReader = new MessageReader(OnReceivedMessage);
    }

    public bool HasDataToSend
    {
        get { return _requestBytes != null; }
    }

    private void OnReceivedMessage(byte[] receivedData, int length)
    {
        OnDataReceived.SafeInvoke(receivedData, length);
    }

    /// <returns>Resolve when connected and Reject when error occurred</returns>
    public override Promise WhenConnected()
    {
        return _connecting;
    }

    /// <summary>
    /// Returns a promise that settles only through DoOnMainThread, so continuations run on the main
    /// thread. A failure to start the thread is reported the same way as a failure to connect.
    /// </summary>
    private Promise WhenSocketConnected(string host, int port)
    {
        var promise = new Promise();
        try
        {
            _connectionThread = new Thread(() =>
            {
                try
                {
                    var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socket.Connect(host, port);

                    DoOnMainThread.Instance.InvokeAsync(() =>
                    {
                        if (_closed)
                        {
                            socket.Close();
                            return;
                        }
                        promise.Resolve();
                    });

                    // The receive and send loops read this field and do nothing while it is null.
                    _socket = socket;

                    _connectionThread = null;
                }
                catch (Exception e)
                {
                    // An aborted connect thread ends without settling the promise.
                    if (e is ThreadAbortException)
                    {
                        return;
                    }

                    DoOnMainThread.Instance.InvokeAsync(() =>
                    {
                        promise.Reject(e);
                    });
                }
            });
            _connectionThread.Start();
        }
        catch (Exception e)
        {
            DoOnMainThread.Instance.InvokeAsync(() =>
            {
                promise.Reject(e);
            });
        }

        return promise;
    }

    /// <summary>
    /// A readable socket with no bytes available means the peer has closed its side. Setting
    /// _socket to null then stops both loops from doing further work without raising an error.
    /// </summary>
    private void ReceiveWork()
    {
        try
        {
            if (_socket == null || !_socket.Connected)
            {
                return;
            }

            var hasData = _socket.Poll(TIMEOUT, SelectMode.SelectRead);
            if (hasData && _socket.Available > 0)
            {
                var count = _socket.Receive(_receivedBuffer);
                // Only the first count bytes of the shared buffer are valid for this pass.
                _messageReader.ContinueRead(_receivedBuffer, count);
            }
            else if (hasData && _socket.Available == 0)
            {
                _socket = null;
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("SOCKET RECEIVE ERROR " + e.Message + e.StackTrace);
            if (OnError != null)
            {
                OnError(e.Message);
            }
        }
    }

    private void SendWork()
    {
        if (_socket == null || !_socket.Connected)
        {
            return;
        }
        // On an exception the payload stays in the slot and is sent again on a later pass.
        // OnSendSuccess fires only after a send that did not throw.
        if (HasDataToSend && _requestBytes != null)
        {
            var error = false;
            try
            {
                _socket.Send(_requestBytes);
                _requestBytes = null;
            }
            catch (Exception e)
            {
                Debug.LogError("SOCKET SEND ERROR " + e.Message);
                error = true;
                if (OnError != null)
                {
                    OnError(e.Message);
                }
            }

            if (!error && OnSendSuccess != null)
            {
                OnSendSuccess();
            }
        }
    }

    /// <summary>
    /// Single-slot handoff. A second call returns false until SendWork has sent the first payload.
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
    /// Sends on the caller's thread and returns false without raising an error when there is no
    /// connected socket. The slot is left untouched.
    /// </summary>
    public override bool SendSync(byte[] bytes)
    {
        string error = null;
        if (_socket == null || !_socket.Connected)
        {
            return false;
        }

        try
        {
            _socket.Send(bytes);
        }
        catch (Exception e)
        {
            error = e.Message;
        }

        if (error == null)
        {
            if (OnSendSuccess != null)
            {
                OnSendSuccess();
            }
        }
        else
        {
            if (OnError != null)
            {
                OnError(error);
            }
            Debug.LogError("SOCKET SEND ERROR " + error);
        }
        return error == null;
    }

    /// <summary>
    /// Close while the connect is still pending marks the link closed, so the socket that connects
    /// later is closed instead of being used.
    /// </summary>
    public override void Close()
    {
        if (_connecting.CurState == PromiseState.Pending)
        {
            _closed = true;
            return;
        }
        
        // Stops and joins both worker threads before the socket is shut down, so neither loop is
        // still using it.
        base.Close();

        if (_socket != null)
        {
            try
            {
                // A socket that is no longer connected skips Shutdown but is still disposed below.
                if (_socket.Connected)
                {
                    _socket.Shutdown(SocketShutdown.Both);
                    _socket.Close();
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning(e.Message + "\n" + e.StackTrace);
            }
            Utils.DisposeAndSetNull(ref _socket);
        }
    }
}
