/*
 * A coroutine yield instruction that runs an action on a new thread and keeps the coroutine
 * waiting until the action returns or throws.
 */
using System;
using System.Threading;
using UnityEngine;

namespace Tools
{
	class WaitForThreadTask : CustomYieldInstruction
	{
		private volatile bool _isRunning;

		public WaitForThreadTask(Action task)
		{
			_isRunning = true;
			var thread = new Thread(() =>
			{
				try
				{
					task();

				}
				finally
				{
					_isRunning = false;
				}
			});
			thread.Start();
		}

		public override bool keepWaiting
		{
			get { return _isRunning; }
		}
	}
}
