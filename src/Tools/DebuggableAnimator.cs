/*
 * Wraps an Animator so that each parameter or trigger change can be logged before it is forwarded.
 * With debug off, which is the default, every call passes straight through, and reads are never
 * logged.
 */
using UnityEngine;

namespace Tools
{
	public class DebuggableAnimator
	{
		private readonly Animator _animator;
		private readonly bool _debug;

		public DebuggableAnimator(Animator animator, bool debug = false)
		{
			_animator = animator;
			_debug = debug;
		}

		public int GetInteger(string name)
		{
			return _animator.GetInteger(name);
		}

		public void SetInteger(string name, int value)
		{
			// The message is formatted only when debugging, so calls with debug off do no string
			// work.
			if (_debug)
			{
				Log(Assets.Scripts.Common.Utils.F("Set {0} = {1}", name, value));
			}

			_animator.SetInteger(name, value);
		}

		public void ResetTrigger(string name)
		{
			if (_debug)
			{
				Log(Assets.Scripts.Common.Utils.F("Reset trigger {0}", name));
			}

			_animator.ResetTrigger(name);
		}

		public void SetTrigger(string name)
		{
			if (_debug)
			{
				Log(Assets.Scripts.Common.Utils.F("Set trigger {0}", name));
			}

			_animator.SetTrigger(name);
		}

		public void SetBool(string name, bool value)
		{
			if (_debug)
			{
				Log(Assets.Scripts.Common.Utils.F("Set {0} = {1}", name, value));
			}

			_animator.SetBool(name, value);
		}

		public void SetFloat(string name, float value)
		{
			if (_debug)
			{
				Log(Assets.Scripts.Common.Utils.F("Set {0} = {1}", name, value));
			}

			_animator.SetFloat(name, value);
		}

		private void Log(string str)
		{
			// Each entry shows the message in bold lime along with the animator object's name, so
			// logs from several wrappers can be told apart.
			Debug.Log(Assets.Scripts.Common.Utils.F("<color=lime><b>>>> {0} ({1})</b></color>", str, _animator.name));
		}
	}
}
