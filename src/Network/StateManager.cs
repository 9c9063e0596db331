/*
 * Runs both ends of transform and animator sync. On the server, Update stamps NetworkTime and, for
 * each running game whose layer has a StateController, sends every connected player its state and
 * then saves the frame. On the client, received frames are timed from the measured delay and
 * buffered. LateUpdate applies the buffered frames still within INTERPOLATION_TIME, and Apply
 * rebuilds diffs from the saved client history and confirms each applied frame. Handlers are
 * subscribed in the constructor and released by Dispose.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network.Client;
using Yarx;
using Yarx.Subjects;
using UnityEngine.Networking;

namespace Network
{
	public class StateManager
	{
		/// <summary>
		/// The last measured one-way delay in seconds, written on each received state frame and
		/// published as ping in LateUpdate.
		/// </summary>
		public static float Delay;
		///<summary>Interval between 2 frames</summary>
		public const float FREQUENCY = 0.05f;
		///<summary>Error in interpolation</summary>
		public const float ERROR = 0.1f;

		public const int BUFFER_SIZE = 1024;

		public const int MAX_IN_RENDER_FRAME = 3;
		///<summary>Max saved frames</summary>
		public const int MAX_FRAMES = 64;
		///<summary>Max frame index</summary>
		public const short MAX_FRAME_INDEX = 1024 * 16;
		///<summary>Interpolation time</summary>
		public const float INTERPOLATION_TIME = 0.2f;
		///<summary>Extrapolation time</summary>
		public const float EXTRAPOLATION_TIME = 0.5f;

		/// <summary>
		/// Seconds elapsed since the _timestamp baseline, shared by the server send path and the
		/// client render path.
		/// </summary>
		public static float NetworkTime = 0.0f;

		public const string EVENT_SEND_TRANSFROM = "StateManager.sendTransform";
		public const string EVENT_SEND_ANIMATOR = "StateManager.sendAnimator";
		public const string EVENT_RESET = "StateManager.reset";
		public const string EVENT_CHANGE_STATE = "StateManager.changeState";
		public const string EVENT_REWIND_TRANSFROM = "StateManager.rewindTransform";
		public const string EVENT_REWIND_ANIMATION = "StateManager.rewindtAnimation";
		public const string EVENT_RESTORE_STATE = "StateManager.restoreState";
		public const string EVENT_GET_STATE = "StateManager.getState";

		private CompositeDisposable _subscriptions;

		private Dictionary<int, StateController> _stateControllers;

		private Frame[] _clientFrames;
		private int _clientFramesCount;

		private Frame _compute;
		private Frame _recievedFrame;
		private Frame[] _framesBuffer;
		private int _framesBufferLength;

		private byte[] _dataBuffer;

		private int _timestamp;

		public StateManager()
		{
			_stateControllers = new Dictionary<int, StateController>();

			_clientFrames = new Frame[MAX_FRAMES];

			_compute = new Frame();
			_recievedFrame = new Frame();
			_framesBuffer = new Frame[MAX_FRAMES];

			_dataBuffer = new byte[BUFFER_SIZE];
			// A value of -1 marks the baseline as unset; the first UpdateNetworkTime or GetDelay
			// call latches the current network timestamp.
			_timestamp = -1;

			_subscriptions = new CompositeDisposable();


			_subscriptions.Add(CommandsStreams.Server.Subscribe<int, uint, GamePlay.Sync.TransformState>(EVENT_SEND_TRANSFROM, OnSendTransform));
			_subscriptions.Add(CommandsStreams.Server.Subscribe<int, uint, GamePlay.Sync.AnimatorState>(EVENT_SEND_ANIMATOR, OnSendAnimator));

			_subscriptions.Add(CommandsStreams.Main.Subscribe<StateData>("Connector.frameRecieved", OnFrameRecieved));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<AnimatorStateData>("Connector.animatorFrameRecieved", OnAnimatorFrameRecieved));

			_subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_RESET, OnReset));

			_subscriptions.Add(CommandsStreams.Server.Subscribe<int, float, Action> (EVENT_CHANGE_STATE, OnChangeState));
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		public void Update(List<Game> games)
		{
			int timestamp = 0;
			if (NetworkServer.active)
			{
				timestamp = UpdateNetworkTime();
			}

			if (0 == games.Count)
			{
				return;
			}

			CommandsStreams.Server.OnNext(EVENT_GET_STATE);

			foreach (var game in games)
			{
				if (!game.IsRun) continue;
				SendState(game, timestamp);
			}
		}

		private int UpdateNetworkTime()
		{
			if (0 > _timestamp)
			{
				_timestamp = NetworkTransport.GetNetworkTimestamp();
			}
			var timestamp = NetworkTransport.GetNetworkTimestamp();
			// Example: a baseline of 5000 ms and a current timestamp of 6250 ms give a NetworkTime
			// of 1.25.
			NetworkTime = (timestamp - _timestamp) / 1000.0f;
			return timestamp;
		}

		public void Remove(int layer)
		{
			if (_stateControllers.ContainsKey(layer))
			{
				_stateControllers.Remove(layer);
			}
		}

		private void SendState(Game game, int timestamp)
		{
			// Controllers are created lazily on the first transform or animator state for a layer,
			// so a layer that has sent none has nothing to send.
			if (!_stateControllers.ContainsKey(game.Layer))
			{
				return;
			}

			var stateController = _stateControllers[game.Layer];


			// Animator state is built once per game and the same message goes to every player;
			// GetAnimatorState clears it, so it goes out only this tick.
			var animatorState = stateController.GetAnimatorState(_dataBuffer, timestamp);

			foreach (var player in game.Players)
			{
				if (null == player.Connection) continue;

				stateController.SendState(player, _dataBuffer, NetworkTime, timestamp);
				if (null != animatorState)
				{
					player.SendPriorityReliable(AnimatorStateData.MsgType, animatorState);
				}

				
				player.FlushChannels();
			}
			// The frame is saved only after every player has been sent to, so all of them receive
			// the same frame index this tick.
			stateController.SaveFrame();
		}

		private void OnSendTransform(int layer, uint id, GamePlay.Sync.TransformState state)
		{
			GetStateController(layer).SetState(id, state);
		}
		private void OnSendAnimator(int layer, uint id, GamePlay.Sync.AnimatorState state)
		{
			GetStateController(layer).SetState(id, state);
		}

		private void OnFrameRecieved(StateData data)
		{
			var frame = data.CurrentFrame;

			float clientTime = 0.0f;
			var delay = GetDelay(data.Timestamp, ref clientTime);

			frame.Timestamp = clientTime;
			// Example: a clientTime of 3.0 s and a delay of 0.05 s give a ServerTimestamp of 3.0 +
			// 0.1 - 0.2 = 2.9, which Apply echoes back in the confirmation.
			frame.ServerTimestamp = frame.Timestamp + delay * 2 - INTERPOLATION_TIME;
			Delay = delay;

			// At most MAX_FRAMES - 1 frames are buffered, because the slot after the last one
			// holds a spare; further frames are dropped until LateUpdate empties the buffer.
			if (_framesBufferLength + 1 >= _framesBuffer.Length) return;

			_framesBuffer[_framesBufferLength++] = frame;
			if (_framesBuffer[_framesBufferLength] == null)
			{
				_framesBuffer[_framesBufferLength] = new Frame();
			}
			// The message is given the spare Frame in place of the one just stored.
			data.CurrentFrame = _framesBuffer[_framesBufferLength];
		}

		private void OnAnimatorFrameRecieved(AnimatorStateData data)
		{
			var frame = data.CurrentFrame;

			float clientTime = 0.0f;
			var delay = GetDelay(data.Timestamp, ref clientTime);

			frame.Timestamp = clientTime;

			UpdateNetworkTime();

			frame.Apply();
		}


		private float GetDelay(int serverTimestamp, ref float clientTime)
		{
			var conn = NetworkManager.singleton.client.connection;
			byte error;
			var delay = NetworkTransport.GetRemoteDelayTimeMS(conn.hostId, conn.connectionId, serverTimestamp, out error) / 1000.0f;

			var timestamp = NetworkTransport.GetNetworkTimestamp();
			if (0 > _timestamp)
			{
				_timestamp = timestamp;
			}
			// This is the local elapsed seconds minus the delay; with a baseline of 1000 ms, a
			// current timestamp of 4000 ms and a delay of 80 ms, it is 3.0 - 0.08 = 2.92.
			clientTime = (timestamp - _timestamp) / 1000.0f - delay;
			return delay;
		}


		public void LateUpdate()
		{
			CommandsStreams.Main.OnNext("BattleFpsStat.EventNetworkPing", Delay);
			UpdateNetworkTime();

			float time = NetworkTime;
			float maxTimestamp = 0.0f;
			int lastIndex = -1;
			int inRenderFrame = 0;

			for (int index = 0; index < _framesBufferLength; ++index)
			{
				Frame frame = _framesBuffer[index];
				var frameTimestamp = frame.Timestamp;
				if (frameTimestamp > maxTimestamp)
				{
					maxTimestamp = frame.Timestamp;
					lastIndex = index;
				}

				// Frames older than INTERPOLATION_TIME are skipped; at a NetworkTime of 5.0, a
				// frame stamped 4.7 is skipped while frames stamped 4.85 and 4.95 are applied.
				if (frameTimestamp + INTERPOLATION_TIME < NetworkTime) continue;

				inRenderFrame++;
				Apply(frame, index);
			}

			// If no frame was recent enough, the frame with the largest positive timestamp is
			// applied on its own.
			if (lastIndex >= 0 && 0 == inRenderFrame)
			{
				Apply(_framesBuffer[lastIndex], lastIndex);
			}

			CommandsStreams.Main.OnNext("SmoothTransform.update");

			if (0 == _framesBufferLength) return;
			_framesBufferLength = 0;
			var recievedFrame = DataFactory.Create<StateData>();
			recievedFrame.CurrentFrame = _framesBuffer[0];
		}

		private void Apply(Frame frame, int index)
		{
			// A non-negative MainIndex marks a diff against a client frame saved earlier; if that
			// frame is no longer in the client history, this frame is neither applied nor
			// confirmed.
			if (0 <= frame.MainIndex)
			{
				var clientFrame = Utils.FindLast(_clientFrames, (Frame item) => { return item.Index == frame.MainIndex; }, _clientFramesCount);
				if (null == clientFrame) return;

				_compute.Clear();
				frame = frame.Compute(clientFrame, _compute);
			}

			frame.Apply(frame.Timestamp);
			// The confirmation carries the frame's server index and the ServerTimestamp computed
			// when the frame was received.
			var confirm = ConfirmStateData.Create(frame.Index, frame.ServerTimestamp);

			CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendUnreliableMessage", MsgType.ConfirmState, confirm);

			// The applied full frame now belongs to the client history, and the returned spare
			// takes its old place, either as the _compute scratch frame or in the buffer slot, so
			// history entries are not reused as working frames.
			var save = SaveFrame(frame);

			if (frame == _compute)
			{
				_compute = save;
			}
			else
			{
				_framesBuffer[index] = save;
			}
		}

		public Frame SaveFrame(Frame frame)
		{
			Frame free;
			// When history is full, the oldest Frame is shifted out and returned, uncleared, as
			// the spare; otherwise a new Frame is allocated.
			if (_clientFramesCount >= MAX_FRAMES)
			{

				free = _clientFrames[0];
				for (var index = 0; index < MAX_FRAMES - 1; ++index)
				{
					_clientFrames[index] = _clientFrames[index + 1];
				}
				_clientFrames[MAX_FRAMES - 1] = frame;
			}
			else
			{
				_clientFrames[_clientFramesCount++] = frame;
				free = new Frame();
			}
			return free;
		}

		private void OnReset()
		{
			_timestamp = -1;
			_clientFramesCount = 0;
		}

		private void OnChangeState(int layer, float timestamp, Action callback)
		{
			if (!_stateControllers.ContainsKey(layer))
			{
				callback();
				return;
			}

			_stateControllers[layer].Rewind(timestamp, callback);
		}

		private StateController GetStateController(int layer)
		{
			if (!_stateControllers.ContainsKey(layer))
			{
				_stateControllers[layer] = new StateController();
			}

			return _stateControllers[layer];
		}
	}
}
