/*
 * Keeps a queue of client commands and sends them to the game server one at a time. Each command
 * is framed as AMF over a socket or HTTP transport, and can be deflate-packed. Replies are parsed
 * on arrival, then handed to the main thread, where they update server time, user info, fight and
 * co-op state. Pushed server events are broadcast through CommandsStreams. A reply is matched to
 * the command in flight by its uniqid and sq values. A matched reply fires the command's
 * callbacks, clears the in-flight slot so ProcessCommands can send the next one, and feeds the
 * latency statistics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Assets.Scripts.Common;
using Assets.Scripts.ServerSide.Commands;
using Common;
using Compression;
using MiniJSON;
using RSG;
using ServerSide.Commands;
using ServerSide.Responces;
using ServerSide.UserInfoComponents;
using UI;
using UI.Screens.Common;
using UI.Screens.NewItems;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ServerSide
{
    /// <summary>
    /// Only one command is in flight at a time: WaitingResponse holds it until a reply carrying its
    /// sq arrives. The list in _commandsToSend is the backlog, and its head is sent next.
    /// </summary>
    public class EsrvConnection
    {
        /// <summary>
        /// Event ids published on CommandsStreams.Main when the matching server event or processing
        /// step occurs.
        /// </summary>
        public const string EVENT_PVP_SEARCH = "esrvConnection.pvpInvite";
        public const string EVENT_COOP_SEARCH = "esrvConnection.coopSearch";
        public const string EVENT_COOP_CANCEL = "esrvConnection.coopCancel";
        public const string EVENT_BONUS_LOG_PROCESSED = "esrvConnection.bonusLogProcessed";
        public const string EVENT_COOP_CONFIRM = "esrvConnection.coopConfirm";
        public const string EVENT_PARALLEL_SESSION_DETECTED = "EsrvConnection.EventParallelSessionDetected";

        /// <summary>
        /// Placeholder Id. SendCommand treats it like an empty Id and replaces it with a generated
        /// one.
        /// </summary>
        public const string DEFAULT_ID = "N/A";
        /// <summary>
        /// KeyValue key that records whether the latency statistics have already been sent. A value
        /// of "0" or missing means not sent yet.
        /// </summary>
        public const string COMMAND_STAT_KEY = "COMMAND_STAT_KEY";
        /// <summary>
        /// Number of answered commands that must be counted before CalculateCommandsLatency reports
        /// its statistics.
        /// </summary>
        public const int COMMANDS_SENT_COUNT = 10;

        /// <summary>
        /// SocketAmf frames each request with a 4-byte length prefix. HttpAmf sends the body
        /// without one.
        /// </summary>
        public enum TransportE
        {
            SocketAmf,
            HttpAmf
        }

        private int _ersvEid;
        private string _ersvUrl;
        private string _ersvKey;
        private string _esrvId;
        /// <summary>
        /// Starts at 1 and is incremented once per command accepted by HandleEsrvCommand and once
        /// per reconnect login. Each command therefore gets a distinct UniqId within the session.
        /// </summary>
        private long _uniqid = 1;
        /// <summary>
        /// The timeout coroutine for the command most recently sent. It is replaced on every send
        /// and stopped when the reply whose sq matches the waiting command arrives.
        /// </summary>
        private IEnumerator _onTimeout;

        /// <summary>
        /// Null until Connect or OnReconnect creates it. Close disposes it and sets it back to
        /// null.
        /// </summary>
        private ServerConnection2ThreadsBase _serverConnection;
        private readonly AuthServer _authServer;
        private readonly Yarx.Subjects.UnityBehavior<UserInfo> _userInfo;


        /// <summary>
        /// Must be set through SetStorage before any user-info event arrives, because
        /// UpdateUserInfo and the userInfoAdd case pass it on without a null check.
        /// </summary>
        private ServerData.Storage _storage;

        /// <summary>
        /// Read only inside CreateServerConnection, so a change takes effect only when the
        /// connection is next created.
        /// </summary>
        public TransportE Transport = TransportE.SocketAmf;

        /// <summary>
        /// Initializes the main-thread dispatcher before any timeout or reply is routed through it.
        /// Also builds the handler table that HandleEsrvCommand consults.
        /// </summary>
        public EsrvConnection(AuthServer authServer)
        {
            _authServer = authServer;
            _userInfo = _authServer.UserInfo;
            Network.DoOnMainThread.Instance.Init();
            CreateCommandsHandlers();
        }

        /// <summary>
        /// True while a sent command awaits its reply. ProcessCommands sends nothing during that
        /// time.
        /// </summary>
        public bool IsWaitingResponse
        {
            get { return WaitingResponse != null; }
        }

        public List<CommandBase> CommandsToSend
        {
            get { return _commandsToSend; }
        }

        public CommandBase WaitingResponse { get; private set; }

        public void SetStorage(ServerData.Storage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Maps command types to handlers. A handler runs when the command is issued, and again
        /// with the changed keys when a user-info update arrives while that command is waiting.
        /// Several command types share one handler class, each with its own instance.
        /// </summary>
        private void CreateCommandsHandlers()
        {
            _handlers = new Dictionary<Type, Handlers.BaseHandler>
            {
                {typeof (LearnTechCommand), new Handlers.LearnTechHandler()},
                {typeof (BoostTechCommand), new Handlers.BoostTechHandler()},
                {typeof (ActivateScaredMineCommand), new Handlers.ActivateScaredMineHandler()},
                {typeof (ProductionAddCommand), new Handlers.ProductionAddHandler()},
                {typeof (ProductionCancelCommand), new Handlers.ProductionCancelHandler()},
                {typeof (ProductionAccelerateCommand), new Handlers.ProductionAccelerateHandler()},
                {typeof (MineBuildCommand), new Handlers.BuildMineHandler()},
                {typeof (BaseDefenceUnitLevelUpCommand), new Handlers.BaseDefenceLevelUpHandler()},
                {typeof (BaseDefenceUnitCreateCommand), new Handlers.BaseDefenceCreateHandler()},
                {typeof (DroneUpgradeCommand), new Handlers.DroneUpgradeHandler()},
                {typeof (MinesCollectCommand), new Handlers.MinesCollectHandler()},
                {typeof (StashSendDroneCommand), new Commands.SendDroneCommandHandler()},
                {typeof (FailedTerrorSendDroneCommand), new Commands.SendDroneCommandHandler()},
                {typeof (ReactorCollectCommand), new Commands.ReactorCollectHandler()},
                {typeof (BuildingBuildCommand), new Commands.BuildingBuildHandler()},
                
                {typeof (ItemSkillUpgradeCommand), new Handlers.ItemSkillUpgradeHandler()},
                {typeof (ItemSkillMultiUpgradeCommand), new Handlers.ItemSkillUpgradeHandler()},
                {typeof (ItemBuyCommand), new Handlers.ItemBuyHandler()},
                {typeof (StoreBuyCommand), new Handlers.StoreBuyHandler()},
                {typeof (ItemSetCommand), new Handlers.ItemSetHandler()},
                {typeof (LastSelectedWeaponSetCommand), new Handlers.LastSelectedWeaponSetHandler()},
                {typeof (BuyMoneyCommand), new Handlers.BuyMoneyHandler()},
                {typeof (ShowPushNotificationCommand), new Handlers.ShowPushNotificationHandler()},
                {typeof (WeaponExpBuyCommand), new Handlers.WeaponExpBuyHandler()},
                {typeof (ProductionClearCompletedCommand), new Handlers.ProductionClearCompletedHandler()},
                {typeof (QuestFinishCommand), new Handlers.QuestFinishHandler()},
                {typeof (ArmorSlotsSetCommand), new Handlers.ArmorSlotsSetHandler()},
                {typeof (SetAvatarCommand), new Handlers.SetAvatarHandler()},
                {typeof (DialogCompleteCommand), new Handlers.DialogCompleteHandler()},
                {typeof (SetValueCommand), new Handlers.SetValueHandler()},
                {typeof (TechCompleteCommand), new Handlers.TechCompleteHandler()},
                {typeof (DroneCollectCommand), new Handlers.DroneCollectHandler()},
                {typeof (DroneCollectAllCommand), new Handlers.DroneCollectAllHandler()},
                {typeof (BankBuyCommand), new Handlers.BankBuyHandler()},
                {typeof (SetUserInfoCommand), new Handlers.SetUserInfoHandler()},
                {typeof(WeaponBonusSetCommand),new Handlers.WeaponBonusSetHandler()},
                {typeof(ReadLetterCommand), new Handlers.ReadLetterHandler()},
                {typeof(GetLetterBonusCommand),new Handlers.GetLetterBonusHandler()},
                {typeof(PremiumDailyBonusGetCommand),new Handlers.PremiumDailyBonusGetHandler()},
                {typeof(BankBonusCommand),new Handlers.BankBonusHandler()},
                {typeof(OfferBuyCommand),new Handlers.OfferBuyHandler()},
                {typeof(SetTutorialCommand), new Handlers.SetTutorialHandler()},
                {typeof(ReadKnowledgeDatabaseRecordCommand), new Handlers.ReadKnowledgeDatabaseRecordHandler()},
                {typeof(TerrorSelectBonusCommand), new Handlers.TerrorSelectBonusCommandHanler()},
                {typeof(ProductionTakeItemCommand),new Handlers.ProductionTakeItemHandler()},
                {typeof(SetBaseSlotCommand),new Handlers.SetBaseSlotHandler()},
                {typeof(BuyItemMerge), new Handlers.BuyItemMergeHandler()},
             {typeof(BuyoutMineCommand),new Handlers.BuyoutMineHandler() }
        };

        }

        /// <summary>
        /// Disposes the current connection, if any, and leaves the field null. WhenConnected then
        /// rejects, and SendCommand stops sending.
        /// </summary>
        public void Close()
        {
            if (_serverConnection != null)
            {
                Utils.DisposeAndSetNull(ref _serverConnection);
            }
        }

        /// <summary>
        /// Returns an already-rejected promise when no connection exists, so callers' failure paths
        /// run immediately instead of waiting forever.
        /// </summary>
        public Promise WhenConnected()
        {
            if (_serverConnection == null)
            {
                return (Promise)Promise.Rejected(new Exception());
            }
            return _serverConnection.WhenConnected();
        }

        /// <summary>
        /// Reads the connection settings from the config dictionary, then builds the transport. The
        /// keys must be present in the form the JsonUtils getters accept.
        /// </summary>
        public void Connect(Dictionary<string, object> jsonConf)
        {
            _esrvId = JsonUtils.JsonGet<string>("cid", jsonConf);
            _ersvUrl = JsonUtils.JsonGet<string>("http", jsonConf);
            _ersvEid = JsonUtils.JsonGetInt("eid", jsonConf);
            _ersvKey = JsonUtils.JsonGet<string>("key", jsonConf);
            _host = JsonUtils.JsonGet<string>("host", jsonConf);
            _port = JsonUtils.JsonGetInt("port", jsonConf);
            // Packing is on only when the value is exactly 1. Any other number leaves requests
            // unpacked.
            _enableZipping = JsonUtils.JsonGetInt("enableAmfsGzipping", jsonConf) == 1;
            CreateServerConnection();
        }

        /// <summary>
        /// An existing HTTP connection is kept as it is. Otherwise any old connection is disposed
        /// and a new one is built for the current Transport, so switching from HTTP back to the
        /// socket transport never happens here.
        /// </summary>
        private void CreateServerConnection()
        {
            if (_serverConnection is ServerConnectionHttp)
            {
                return;
            }

            Close();

            switch (Transport)
            {
                case TransportE.SocketAmf:
                    _serverConnection = new ServerConnectionSocket(_host, _port, null, null);
                    break;
                case TransportE.HttpAmf:
                    _serverConnection = new ServerConnectionHttp(_ersvUrl, _enableZipping);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Wiring the receive callback here means every connection this class creates delivers
            // its bytes to ProcessListenDataAmf.
            _serverConnection.OnDataReceived = ProcessListenDataAmf;
        }
        
        /// <summary>
        /// Sends at most one command per call, and only when nothing is in flight. The backlog
        /// drains one reply at a time as RemoveCommand clears WaitingResponse.
        /// </summary>
        public void ProcessCommands()
        {
            if (IsWaitingResponse) return;
            if (CommandsToSend.Count <= 0) return;
            var result = CommandsToSend[0];
            CommandsToSend.RemoveAt(0);
            SendCommand(result, false);
        }

        /// <summary>
        /// Builds the wire frame for one command. When packing is on, the layout is the 4-byte
        /// marker, then for sockets a 4-byte big-endian length, then the 4-byte raw AMF length,
        /// then the deflate data. Without packing, the frame is just the optional length prefix and
        /// the raw AMF. A sync send goes out immediately and does not occupy the in-flight slot.
        /// </summary>
        private void SendCommand(CommandBase command, bool sync)
        {
            // The send time and the waiting slot are set before the null-connection check. A
            // command sent while disconnected still blocks the queue until OnReconnect moves it
            // back into the backlog.
            if (!sync)
            {
                WaitingResponse = command;
                _sentCommandTime = UnityEngine.Time.realtimeSinceStartup;
            }

            if (_serverConnection == null)
            {
                return;
            }

            var gameCommand = command as GameCommandBase;
            if (gameCommand != null)
            {
                // The generated Id is the current server-based Unix time, a semicolon and UniqId,
                // for example "1000;5". ProcessListenData later compares the reply's uniqid
                // against this exact string.
                if (string.IsNullOrEmpty(gameCommand.Id) || gameCommand.Id == DEFAULT_ID)
                {
                    gameCommand.Id = _userInfo.CurrentValue.TimeManager.Now.GetUnixTimeStampUtc() + ";" +
                                     gameCommand.UniqId;
                }
            }

            // Only one timeout runs at a time. The previous one is stopped before the timeout for
            // this send starts.
            if (_onTimeout != null)
            {
                Network.DoOnMainThread.Instance.Stop(_onTimeout);
            }
            _onTimeout = _authServer.OnTimeout();
            Network.DoOnMainThread.Instance.Invoke(_onTimeout);
            // The HTTP transport delimits messages itself, so only the socket transport needs a
            // length prefix.
            bool useLengthPrefix = Transport == TransportE.SocketAmf;
            using (var stream = new MemoryStream(100))
            {
                // Reserves 4 bytes that are overwritten with the ASCII marker "pack" once the
                // array is built.
                if (_enableZipping)
                {
                    stream.WriteByte(0);
                    stream.WriteByte(0);
                    stream.WriteByte(0);
                    stream.WriteByte(0);
                }

                if (useLengthPrefix)
                {
                    //pre-write 4 empty bytes for size
                    stream.WriteByte(0);
                    stream.WriteByte(0);
                    stream.WriteByte(0);
                    stream.WriteByte(0);
                }

                // The command is serialized to a separate buffer first, because its uncompressed
                // length has to be written before the compressed bytes.
                if (_enableZipping)
                {
                    using (var ms = new MemoryStream(100))
                    {
                        command.Write(ms);
                        var amfData = ms.ToArray();
                        var compress = CompressionUtility.CompressDeflate(amfData);
                        // BitConverter writes in host byte order, unlike the length prefix, which
                        // is converted to network order.
                        stream.Write(BitConverter.GetBytes(amfData.Length), 0, 4);
                        stream.Write(compress, 0, compress.Length);
                    }
                }
                else
                {
                    command.Write(stream);
                }

                if (ConsoleManager.NetworkLoggingEnabled)
                {
                    ConsoleManager.LogRequestData(command.ToJsonString(), command.CommandEvent);
                }

                var dataToSend = stream.ToArray();
                // The marker takes the first 4 bytes, which is why the length prefix is placed at
                // offset 4 when packing is on.
                if (_enableZipping)
                {
                    var packMarker = Encoding.ASCII.GetBytes("pack");
                    for (int i = 0; i < packMarker.Length; i++)
                    {
                        dataToSend[i] = packMarker[i];
                    }
                }

                if (useLengthPrefix)
                {
                    var offset = _enableZipping ? 4 : 0;
                    // The prefix counts only the bytes after itself. For example, 20 bytes of
                    // unpacked AMF make a 24-byte array, which gives 20. With packing on, a
                    // 12-byte compressed body gives 4 + 4 + 4 + 12 = 24 bytes, and 24 - 4 - 4 =
                    // 16.
                    var lengthPrefix = dataToSend.Length - 4 - offset;
                    // On a little-endian host, HostToNetworkOrder swaps the bytes, so the
                    // low-byte-first writes below emit big-endian order. For example, 20 is
                    // written as 00 00 00 14.
                    lengthPrefix = IPAddress.HostToNetworkOrder(lengthPrefix);
                    dataToSend[offset] = (byte) lengthPrefix;
                    dataToSend[offset + 1] = (byte) (lengthPrefix >> 8);
                    dataToSend[offset + 2] = (byte) (lengthPrefix >> 16);
                    dataToSend[offset + 3] = (byte) (lengthPrefix >> 24);
                }
                // A failed asynchronous send releases the waiting slot and puts the command back
                // at the head, so the next ProcessCommands call retries it first.
                if (sync)
                {
                    _serverConnection.SendSync(dataToSend);
                }
                else if (!_serverConnection.Send(dataToSend))
                {
                    // The connection still holds the last request's bytes (a sync command's queued copy): the
                    // command goes back to the head of the queue for the next pass.
                    WaitingResponse = null;
                    CommandsToSend.Insert(0, command);
                }
            }
        }

        /// <summary>
        /// Runs the command's local handler first. If the handler returns false, the command is
        /// dropped without a UniqId and never sent. A sync command is sent at once and also put at
        /// the head of the backlog. That copy is later sent through the normal path, and
        /// RemoveCommand clears every copy with the same sq.
        /// </summary>
        public void HandleEsrvCommand(GameCommandBase command, bool sync)
        {
            var type = command.GetType();
            if (_handlers.ContainsKey(type))
            {
                var processState = _handlers[type].Handle(command);
                if (!processState)
                {
                    return;
                }
            }
            // The UniqId is assigned here, before sending, so the Id generated in SendCommand is
            // different for each command.
            command.UniqId = _uniqid++;
            if (sync)
            {
                SendCommand(command, true);
                CommandsToSend.Insert(0, command);
            }
            else
            {
                CommandsToSend.Add(command);
            }
        }

        public void SetHttpMode()
        {
            Transport = TransportE.HttpAmf;
        }

        private readonly List<CommandBase> _commandsToSend = new List<CommandBase>();

        /// <summary>
        /// Country and language are kept so OnReconnect can build an equivalent login. The auth
        /// command goes to the head of the backlog so it is sent before any queued game commands.
        /// </summary>
        public void Auth(string country, string lang, Action<Dictionary<string, object>> OnSuccess,
            Action<string> OnError)
        {
            _country = country;
            _lang = lang;
            var auth = new AuthCommand(_ersvEid, _esrvId, _ersvKey, country, lang)
            {
                OnSuccess = OnSuccess,
                OnError = OnError
            };
            CommandsToSend.Insert(0, auth);
        }

        /// <summary>
        /// Rebuilds the transport, then puts the interrupted command back into the backlog. A fresh
        /// login is inserted ahead of it, so the order becomes login, then the interrupted command,
        /// then the rest. Exceptions are only logged.
        /// </summary>
        public void OnReconnect()
        {
            try
            {
                CreateServerConnection();
                if (IsWaitingResponse)
                {
                    CommandsToSend.Insert(0, WaitingResponse);
                    WaitingResponse = null;
                }



                // The login id is built from the last known server time instead of the current
                // time, in the same "time;counter" form SendCommand uses.
                DateTime lastServerTime = _userInfo.CurrentValue.TimeManager.LastServerTime;
                var uniqId = lastServerTime.GetUnixTimeStampUtc() + ";" + _uniqid++;

                var login = new AuthCommand(_ersvEid, _esrvId, _ersvKey, _country, _lang, uniqId)
                {
                    OnSuccess = _ => { },
                    OnError = Debug.LogError
                };
                CommandsToSend.Insert(0, login);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }

        /// <summary>
        /// Copies the received bytes and decodes them as AMF3, then passes the result to the main
        /// thread through InvokeAsync. Everything after decoding touches game state from there, and
        /// decoding errors are only logged.
        /// </summary>
        private void ProcessListenDataAmf(byte[] data, int dataLength)
        {
            try
            {
                object amfData;
                using (MemoryStream stream = new MemoryStream(data, 0, dataLength))
                {
                    var amfBytes = new byte[dataLength];
                    // ReSharper disable once UnusedVariable
                    var readed = stream.Read(amfBytes, 0, dataLength);
                    amfData = AmfData.CAmf3Helper.GetObject(amfBytes);
                }
                Network.DoOnMainThread.Instance.InvokeAsync(() => ProcessData(amfData));
            }
            catch (Exception ex)
            {
                Debug.LogError("AMF process error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// A null decode result is ignored. ProcessListenData runs before RemoveCommand, so the
        /// handlers it calls still see the answered command as WaitingResponse. Clearing the slot
        /// afterwards lets ProcessCommands send the next command.
        /// </summary>
        private void ProcessData(object amfData)
        {
            try
            {
                if (amfData == null)
                {
                    return;
                }

                var data = amfData.ToString();
                var mixArray = amfData as AmfData.CMixArray;
                ProcessListenData(mixArray.Dynamic, data);

                // Messages without sq, such as pure event pushes, leave the in-flight command
                // waiting.
                if (!mixArray.Dynamic.ContainsKey("sq"))
                {
                    return;
                }
                var sq = (string) mixArray["sq"];
                RemoveCommand(sq);
            }
            catch (Exception ex)
            {
                Debug.LogError("AMF process error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Processes one decoded reply in a fixed order. It logs the reply, stops the timeout,
        /// resets the ping timer, and lets the error handler consume error replies. It then applies
        /// server time and pushed events, checks an auth result, and matches uniqid to the waiting
        /// command before firing its callbacks.
        /// </summary>
        private void ProcessListenData(Dictionary<string, object> json, string data = null)
        {
            var sq = JsonUtils.JsonGetString("sq", json, null);
            var uniqid = JsonUtils.JsonGetString("uniqid", json, null);
            if (ConsoleManager.NetworkLoggingEnabled)
            {
                var responseText = Json.Serialize(json, true);
                ConsoleManager.LogResponseData(responseText, sq);
            }
            // The timeout is stopped only when the reply's sq matches the waiting command. Replies
            // for other commands leave it running.
            StopTimeoutCoroutine(json);
            _authServer.ResetPingTimer();

            // When the error handler reports the reply as handled, server time, events and
            // callbacks are all skipped. ProcessData still clears the waiting command by sq
            // afterwards.
            if (_responseErrorHandler.ProcessErrors(json))
            {
                return;
            }

            // Server time is updated before events are processed, so event handlers that read
            // TimeManager see the time from this reply.
            UpdateServerTime(json);
            ProcessEsrvEvents(json, uniqid);

            // A reply whose sq starts with "auth;" carries the login result in "rs". A missing or
            // false value disconnects and raises the connection-lost screen.
            if (sq != null && sq.StartsWith("auth;"))
            {
                bool ok = JsonUtils.JsonGetBool("rs", json, false);
                if (ok)
                {
                    _authServer.MarkAsConnected();
                }
                else
                {
                    _authServer.Disconnect();
                    CommandsStreams.Main.OnNext("ConnectionScreensController.ConnectionLost");
                }
            }

            // Without a uniqid the reply answers no game command, so no callback runs.
            if (uniqid == null)
            {
                return;
            }
            var waitingCommand = WaitingResponse as GameCommandBase;
            // A reply counts only when it matches the Id generated in SendCommand for the command
            // now waiting. Late or duplicate replies are logged and ignored.
            var valid = waitingCommand != null && waitingCommand.Id == uniqid;
            if (!valid)
            {
                Debug.LogWarning(Utils.F("EsrvConnection. Unexpected response: uniqid {0}", uniqid));
                return;
            }


            // A reply carrying "err" is sent to the error path and skips OnSuccess.
            var err = JsonUtils.JsonGetString("err", json, null);
            if (err != null)
            {
                ProcessCommandError(WaitingResponse, err, uniqid);
                return;
            }
            try
            {
                // OnSuccess is called even when "data" is missing, in which case it receives null.
                // Bonus logs are read only when data is present.
                var dataObj = json.ContainsKey("data") ? ((AmfData.CMixArray)json["data"]).Dynamic : null;
                WaitingResponse.OnSuccess.SafeInvoke(dataObj);
                if (dataObj == null)
                {
                    return;
                }

                LogReceivedObject(dataObj);

                // Fight-start replies skip bonus-log processing. All other replies with data
                // publish both bonus-log events when those keys are present, followed by
                // EVENT_BONUS_LOG_PROCESSED.
                var isFightStartCommand = WaitingResponse is StartFightCommand;
                if (!isFightStartCommand)
                {
                    ProcessBonusLogEvent("bonusLog", "AuthServer.BonusLogInfo", dataObj);
                    ProcessBonusLogEvent("completeBonusLog", "AuthServer.CompleteBonusLogInfo", dataObj);

                    CommandsStreams.Main.OnNext(EVENT_BONUS_LOG_PROCESSED);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("ERROR ProcessListenData OnSuccess: " + ex.Message + " command.Sq=" +
                               WaitingResponse.Sq + " data =" + data + " " + ex.StackTrace);
            }
        }

        private static void LogReceivedObject(Dictionary<string, object> dataObj)
        {
            var timeStr = DateTime.Now.ToLongTimeString();
            var json = Json.Serialize(dataObj, false);
        }

        /// <summary>
        /// Does nothing when the key yields no bonus info. Otherwise the info is written to
        /// NewItemsStorage before the event is published, so subscribers can read it.
        /// </summary>
        private static void ProcessBonusLogEvent(string dataKey, string eventId, Dictionary<string, object> dataObj)
        {
            var bonusLogInfo = BonusLogInfo.TryGetBonusLogInfo(dataKey, dataObj);
            if (bonusLogInfo == null)
            {
                return;
            }
            new NewItemsStorage(bonusLogInfo).Write();
            CommandsStreams.Main.OnNext(eventId, bonusLogInfo);
        }

        /// <summary>
        /// Logs the error and always passes it to the command's OnError.
        /// </summary>
        private void ProcessCommandError(CommandBase command, string error, string uniqid)
        {
            const string LOG = "COMMAND ERROR {0} uniqid={1} command={2}";
            Debug.LogWarning(string.Format(LOG, error, uniqid, command));

            // For these fight-state errors, a FightLeaveCommand is queued at the end of the
            // backlog. When it succeeds, the failed command is reinserted at the head for a retry.
            // When it fails, the command's OnError receives both messages joined by a colon.
            var errorsNeededReconnect = new[]
            {
                "ERROR_FIGHT_CREATE_IN_FIGHT",
                "ERROR_FIGHT_FIND_STARTED",
                "ERROR_FIGHT_FIND_WAITING"
            };

            if (Utils.Contains(errorsNeededReconnect, error))
            {
                var leave = new FightLeaveCommand
                {
                    OnSuccess = _ =>
                    {
                        CommandsToSend.Insert(0, command);
                    },
                    OnError = (errorMsg) =>
                    {
                        command.OnError.Invoke(errorMsg + ":" + error);
                    }
                };
                HandleEsrvCommand(leave, false);
            }

            command.OnError.SafeInvoke(error);
        }

        /// <summary>
        /// Reads sq independently of ProcessListenData, so it works the same way for replies that
        /// the error handler later consumes.
        /// </summary>
        private void StopTimeoutCoroutine(Dictionary<string, object> json)
        {
            var sq = JsonUtils.JsonGetString("sq", json, null);
            if (_onTimeout != null && WaitingResponse != null && WaitingResponse.Sq == sq)
            {
                Network.DoOnMainThread.Instance.Stop(_onTimeout);
                _onTimeout = null;
            }
        }

        /// <summary>
        /// "tm" is cast directly to double, so the decoded value must be a double. Any other type
        /// throws.
        /// </summary>
        private void UpdateServerTime(Dictionary<string, object> json)
        {
            if (!json.ContainsKey("tm"))
            {
                return;
            }
            _userInfo.CurrentValue.TimeManager.SetServerTime((double) json["tm"]);
        }

        /// <summary>
        /// Each event in the "ev" array is handled in its own try block, so one failing event is
        /// logged with the user id and payload and the remaining events still run.
        /// </summary>
        private void ProcessEsrvEvents(Dictionary<string, object> json, string uniqid)
        {
            if (!json.ContainsKey("ev"))
            {
                return;
            }
            var events = ((AmfData.CMixArray) json["ev"]).Fixed;
            foreach (var esrvCommand in events)
            {
                try
                {
                    HandleEsrvCommand(esrvCommand, uniqid);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat(
                        "Catched exception on HandleEsrvCommand.{0} UserId : {1} Response from server : {2}", e.Message,
                        _esrvId, Json.Serialize(esrvCommand, true));
                    Debug.LogError(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Dispatches one pushed event by its "ec" code. Some cases only publish a CommandsStreams
        /// event, while others merge the payload into user info through UpdateUserInfo. Unknown
        /// codes are logged and ignored.
        /// </summary>
        private void HandleEsrvCommand(object esrvCommand, string uniqid)
        {
            Dictionary<string, object> evDict = ((AmfData.CMixArray) esrvCommand).Dynamic;
            var ec = JsonUtils.JsonGetString("ec", evDict);

            if (ConsoleManager.NetworkLoggingEnabled)
            {
                var data = Json.Serialize(evDict, true);
                ConsoleManager.LogEsrvCommand(ec, data);
            }
            switch (ec)
            {
                case "reset":
                    CommandsStreams.Main.OnNext("RestartGameController.eventRestart");
                    break;
                // The fight id is recorded so that a later fight_finish for a different fight is
                // filtered out.
                case "fight_start":
                    var matchingInfo = FightMatchingInfo.Create(evDict);
                    _fightId = matchingInfo.FightId;

                    _userInfo.CurrentValue.FightInfo.OnFightStart(evDict);
                    CommandsStreams.Main.OnNext("Connector.fightAuthKey",  matchingInfo);
                    break;

                // A finish is forwarded when no fight id has been recorded yet (the field starts
                // empty) or when its id matches the last fight_start.
                case "fight_finish":
                    var finishInfo = FightFinishInfo.Create(evDict);
                    if (string.IsNullOrEmpty(_fightId) || _fightId == finishInfo.FightId)
                    {
                        CommandsStreams.Main.OnNext("AuthServer.FightFinish", finishInfo);
                    }
                    break;

                // These two codes carry user-info fields at the top level of the event. The
                // production and skill events below carry them under "data".
                case "userInfo":
                case "userInfoUpdate":
                    UpdateUserInfo(evDict, uniqid);
                    break;

                case "userInfoAdd":
                    _userInfo.CurrentValue.AddData(_storage, evDict);
                    break;

                case "productionAcceletate":
                case "productionComplete":
                    var data = GetData(evDict);
                    if (data != null)
                    {
                        UpdateUserInfo(data, uniqid);
                    }
                    break;

                // Applies the nested data and then grants the bonus log found inside that same
                // nested dictionary.
                case "skillThreshold":
                    var skillThresholdData = GetData(evDict);
                    if (skillThresholdData != null)
                    {
                        UpdateUserInfo(skillThresholdData, uniqid);
                        if (skillThresholdData.ContainsKey("bonusLog"))
                        {
                            var bonus = new BonusLogInfo(JsonUtils.JsonGetDict("bonusLog", skillThresholdData));
                            _userInfo.CurrentValue.GiveBonus(bonus);
                        }
                    }
                    break;
                case "coopSearch":
                    var searchInfo = new CoopInfo(evDict);
                    CommandsStreams.Main.OnNext(EVENT_COOP_SEARCH, searchInfo);
                    break;
                case "coopCancel":
                    var cancelInfo = new CoopInfo(evDict);
                    CommandsStreams.Main.OnNext(EVENT_COOP_CANCEL, cancelInfo);
                    break;
                case "coopConfirmed":
                    UpdateCoopInfo(evDict);
                    var coopConfirmInfo = new CoopInfo(evDict);
                    CommandsStreams.Main.OnNext(EVENT_COOP_CONFIRM, coopConfirmInfo);
                    break;
                // An expiry of 0 means maintenance has ended. Any other value starts the
                // maintenance screen with the current Unix time, the expiry and a language.
                case "techWorks":
                    var expire = JsonUtils.JsonGetInt("techWorkExpire", evDict);
                    if (expire == 0)
                    {
                        CommandsStreams.Main.OnNext("ConnectionScreensController.TechWorkFinished");
                    }
                    else
                    {
                        // The user's country is used when user info exists. Otherwise the event's
                        // own "lang" is used, or an empty string if that is missing.
                        var userInfo = UserInfo.GetUserInfo();
                        var techLang = userInfo != null
                            ? userInfo.Country.CurrentValue
                            : JsonUtils.JsonGetString("lang", evDict, string.Empty);
                        var start = TimeManager.Get().Now.GetUnixTimeStamp();
                        CommandsStreams.Main.OnNext("ConnectionScreensController.TechWorkStarted", start, expire, techLang);
                    }

                    break;
                case "payment":
                    var paymentSucceeded = GetData(evDict);
                    CommandsStreams.Main.OnNext("BankPayments.eventPaymentSuccess", paymentSucceeded);
                    UpdateUserInfo(paymentSucceeded, uniqid);
                    break;
                case "paymentError":
                    Debug.LogError(Utils.F("PaymentError. ErrorCode: {0}. Message: {1}",
                        JsonUtils.JsonGetString("errorCode", evDict),
                        JsonUtils.JsonGetString("error", evDict)));
                    break;
                // The user-info update is wrapped in an Action and handed to the subscriber of the
                // storage-part event, so it runs whenever that subscriber invokes it.
                case "newsUpdate":
                    CommandsStreams.Main.OnNext("AuthServerBehaviour.updateStoragePart", "news", new Action(() =>
                    {
                        UpdateUserInfo(evDict, uniqid);
                    }));
                    break;
                case "newLogin":
                    CommandsStreams.Main.OnNext(EVENT_PARALLEL_SESSION_DETECTED);
                    break;
                case "pvpSearch":
                    UpdateUserInfo(evDict, uniqid);
                    break;
                case "pvpInvite":
                    var pvpInvite = new PvpInfo();
                    pvpInvite.UpdateData(evDict);
                    CommandsStreams.Main.OnNext(EVENT_PVP_SEARCH, pvpInvite);
                    break;
                case "debugMakePayment":
                    UpdateUserInfo(GetData(evDict), uniqid);
                    break;
                default:
                    Debug.Log(string.Format("Unknown esrv event: {0} {1}", ec, Json.Serialize(evDict, true)));
                    break;
            }
        }

        /// <summary>
        /// Returns null when "data" is absent. Callers either check for null or pass the result on
        /// as it is.
        /// </summary>
        private static Dictionary<string, object> GetData(Dictionary<string, object> dict)
        {
            return dict.ContainsKey("data") ? JsonUtils.JsonGetDict("data", dict) : null;
        }

        /// <summary>
        /// Merges the event's fields into user info, runs the waiting command's handler with the
        /// set of keys that changed, marks user info as received, and refreshes storage content.
        /// The whole update is skipped when the waiting command can be skipped on double sending
        /// and the second queued command has the same type.
        /// </summary>
        private void UpdateUserInfo(Dictionary<string, object> evDict, string uniqid)
        {
            // Example: with the queue [A, B] and WaitingResponse of type B, the check compares
            // against B at index 1, not the head. If B's CanSkipOnDoubleSending is true, this
            // update is dropped.
            if (CommandsToSend.Count > 1)
            {
                var bothCommandsIsSame = WaitingResponse != null &&
                                         WaitingResponse.GetType() == CommandsToSend[1].GetType();
                if (bothCommandsIsSame && WaitingResponse.CanSkipOnDoubleSending)
                {
                    return;
                }
            }

            _userInfo.CurrentValue.UpdateData(_storage, evDict);

            // The top-level keys of the update tell the handler which parts of user info the
            // server has just replaced.
            HashSet<string> processedCommands = new HashSet<string>(evDict.Keys.AsEnumerable());

            // The handler runs only when the update did not come from the waiting command's own
            // reply, that is, when the uniqids differ or the event arrived without one.
            var waitingCommand = WaitingResponse as GameCommandBase;
            if (waitingCommand != null && waitingCommand.Id != uniqid)
            {
                var type = waitingCommand.GetType();
                if (_handlers.ContainsKey(type))
                {
                    _handlers[type].Handle(waitingCommand, processedCommands);
                }
            }
            // UserInfoReceived is raised only once. Later updates leave it true without emitting
            // again.
            if (!_authServer.UserInfoReceived.CurrentValue)
            {
                _authServer.UserInfoReceived.OnNext(true);
            }

            _storage.PrepareUserRelatedContent(_userInfo.CurrentValue);
            _authServer.LastUserInfoUpdateTime = DateTime.Now;
        }

        /// <summary>
        /// Wraps the event under a "coop" key before passing it to UpdateCoopInformation.
        /// </summary>
        private void UpdateCoopInfo(Dictionary<string, object> evDict)
        {
            var fakeDict = new Dictionary<string, object>
            {
                {"coop", evDict}
            };
            _userInfo.CurrentValue.UpdateCoopInformation(fakeDict);
        }

        /// <summary>
        /// Acts only when the sq belongs to the command in flight. Every queued entry with that sq
        /// is removed too, including the copy a sync send left at the head, so the command is not
        /// sent a second time.
        /// </summary>
        private void RemoveCommand(string sq)
        {
            if (WaitingResponse != null && WaitingResponse.Sq == sq)
            {
                Predicate<CommandBase> hasSameSequence = command => command.Sq == sq;
                CommandsToSend.RemoveAll(hasSameSequence);
                CalculateCommandsLatency();
                WaitingResponse = null;
            }
        }


        /// <summary>
        /// Empty until the first fight_start arrives. While it is empty, every fight_finish passes
        /// the filter.
        /// </summary>
        private string _fightId = string.Empty;

        private string _country;
        private string _lang;

        /// <summary>
        /// Configured with three reply key names. When its ProcessErrors returns true,
        /// ProcessListenData stops handling that reply.
        /// </summary>
        private readonly ResponseErrorHandler _responseErrorHandler
            = new ResponseErrorHandler("err", "techWorkExpire", "tms");
        private Dictionary<Type, Handlers.BaseHandler> _handlers;
        private string _host;
        private int _port;
        private bool _enableZipping;

        /// <summary>
        /// Latency statistics cover the whole session. The minimum starts at float.MaxValue and the
        /// maximum at -1, so the first sample replaces both.
        /// </summary>
        private int _sentCommandCount;
        private float _minResponseLatency = float.MaxValue;
        private float _maxResponseLatency = -1;

        private float _averageResponseLatency;
        private float _sentCommandTime;

        /// <summary>
        /// Records the time from the last asynchronous send to the reply being cleared. After at
        /// least ten samples, it reports the minimum, maximum and average once per user: the first
        /// time the stored flag is unset while the player is at the base.
        /// </summary>
        private void CalculateCommandsLatency()
        {
            _sentCommandCount++;
            var responseLatency = UnityEngine.Time.realtimeSinceStartup - _sentCommandTime;
            // This is a running mean. For example, a first sample of 0.2 s gives an average of
            // 0.2, and a second sample of 0.4 gives 0.2 + (0.4 - 0.2) / 2 = 0.3.
            _averageResponseLatency += (responseLatency - _averageResponseLatency)/_sentCommandCount;
            _minResponseLatency = Mathf.Min(responseLatency, _minResponseLatency);

            _maxResponseLatency = Mathf.Max(responseLatency, _maxResponseLatency);

            var user = UserInfo.GetUserInfo();
            if (user == null || _sentCommandCount < COMMANDS_SENT_COUNT) return;

            var isStatAlreadySent = user.KeyValue.GetValueAlways(COMMAND_STAT_KEY, "0").ToInt() != 0;
            // The flag is stored before the statistics command is sent, so the report goes out
            // once per user.
            if (isStatAlreadySent || !Singleton<ProxySceneLoader>.Instance.IsAtBase()) return;
            SetValueCommand.Exec(COMMAND_STAT_KEY, "1");
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand",
                StatBaseCommand.CreateResponseStat(_minResponseLatency, _maxResponseLatency, _averageResponseLatency));
        }
        /// <summary>
        /// Compiled in only when the ESRV_CONNECTION_LOG symbol is defined. Otherwise calls to it
        /// are removed together with their arguments.
        /// </summary>
        [Conditional("ESRV_CONNECTION_LOG")]
        private void Log(string log, params object[] args)
        {
            Debug.LogFormat("<color=yellow>EsrvConnection : {0} </color>", log.F(args));
        }
    }
}
