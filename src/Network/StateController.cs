/*
 * Keeps one layer's server-side transform frames, up to MAX_FRAMES of them, plus a pending
 * animator frame, and serializes them for sending. SetState fills the current frame. SendState
 * sends that frame to one sender, diffed against the sender's last acknowledged frame while
 * history still holds it. SaveFrame then advances the frame index and moves the current frame into
 * history, so every SendState call for a tick must come before it. Rewind runs a callback inside
 * state rebuilt from that history.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network.Client;

namespace Network
{
	public class StateController
	{
		private int _framesCount;
		private short _frameIndex;

		private Frame[] _frames = new Frame[StateManager.MAX_FRAMES];
		private Frame _currentFrame = new Frame();
		private AnimatorFrame _animatorFrame = new AnimatorFrame();

		private Frame _diff = new Frame();

		private List<UInt32> _networksIds = new List<UInt32>(1024);

		public int Size { get { return _framesCount; } }

		public void SendState(ISender sender, byte[] dataBuffer, float time, int timestamp)
		{
			if (_currentFrame == null) return;

			_currentFrame.Index = _frameIndex;
			_currentFrame.Timestamp = time;

			var realLast = _currentFrame;
			var lastIndex = sender.LastFrameIndex;
			if (0 <= lastIndex)
			{
				var found = Utils.FindLast(_frames, (Frame frame) => { return frame.Index == lastIndex; }, _framesCount);
				if (null != found)
				{
					_diff.Clear();
					realLast = realLast.Diff(found, _diff);
				}
				else
				{
					// The acknowledged frame has dropped out of history, so the full frame is
					// sent, and MainIndex -1 tells the receiver there is no base frame.
					lastIndex = -1;
				}
			}

			realLast.MainIndex = lastIndex;

			int index = 0;
			realLast.ToBytes(ref dataBuffer, ref index);

			sender.SendUnreliable(
				StateData.MsgType,
				StateData.Create(dataBuffer, index, lastIndex, timestamp));
		}

		public AnimatorStateData GetAnimatorState(byte[] dataBuffer, int timestamp)
		{
			if (0 == _animatorFrame.Size)
			{
				return null;
			}

			int index = 0;
			_animatorFrame.ToBytes(ref dataBuffer, ref index);
			_animatorFrame.Clear();
			return AnimatorStateData.Create(dataBuffer, index, timestamp);
		}

		public void SaveFrame()
		{
			_frameIndex += 1;
			// Indices run from 0 to MAX_FRAME_INDEX and wrap, so 16384 + 1 becomes 0.
			if (StateManager.MAX_FRAME_INDEX < _frameIndex)
			{
				_frameIndex = 0;
			}

			if (StateManager.MAX_FRAMES <= _framesCount)
			{
				// When history is full, the oldest Frame is shifted out and reused, cleared, as
				// the new current frame.
				var frame = _frames[0];
				for (var index = 0; index < StateManager.MAX_FRAMES - 1; ++index)
				{
					_frames[index] = _frames[index + 1];
				}
				_frames[StateManager.MAX_FRAMES - 1] = _currentFrame;
				_currentFrame = frame;
				_currentFrame.Clear();
			}
			else
			{
				_frames[_framesCount++] = _currentFrame;
				_currentFrame = new Frame();
			}
		}

		public void Rewind(float timestamp, Action callback)
		{
			Frame before = null, after = null;

			var index = 0;
			// Finds the last saved frame at or before the timestamp and the first one after it;
			// with frames at 1.00, 1.05 and 1.10 and a timestamp of 1.07, these are 1.05 and 1.10.
			while (index < _framesCount && _frames[index].Timestamp <= timestamp)
			{
				before = _frames[index++];
			}
			if (index < _framesCount)
			{
				after = _frames[index];
			}

			if (null == before)
			{
				before = after;
			}
			// With no later frame, which includes an empty history, the callback runs against the
			// current state and nothing is restored.
			if (null == after)
			{
				callback();
				return;
			}
			_networksIds.Clear();
			before.Rewind(after, _networksIds, timestamp);
			callback();

			foreach (var networkId in _networksIds)
			{
				CommandsStreams.Server.OnNext(StateManager.EVENT_RESTORE_STATE, networkId);
			}
		}

		public void SetState(uint id, GamePlay.Sync.TransformState state)
		{
			_currentFrame.SetTransformState(id, state);
		}
		public void SetState(uint id, GamePlay.Sync.AnimatorState state)
		{
			_animatorFrame.Add(id, state);
		}
	}
}
