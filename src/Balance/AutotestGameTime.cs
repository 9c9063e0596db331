/*
 * Drives a manual game clock for autotests. Each Update call advances Time by the fixed frame
 * delta and publishes EVENT_UPDATE, so subscribers step in lockstep with it.
 */
using Assets.Scripts.Common;
using ServerSide.Time;

namespace Balance
{
	public class AutotestGameTime : IGameTimeManager
	{
		public float RealTime { get; private set; }
		public float Time { get; private set; }
		public float DeltaTime { get; private set; }
		public float FixedDeltaTime { get; private set; }
		private float _frameDelta;
		public const string EVENT_UPDATE = "BalanceAutotestGameManager.update";

		public AutotestGameTime(float frameDelta)
		{
			FixedDeltaTime = DeltaTime = frameDelta;
			Time = 0;
		}

		public void Update()
		{
			Time += DeltaTime;
			CommandsStreams.Main.OnNext(EVENT_UPDATE);
		}
	}
}
