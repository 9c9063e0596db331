using Network.Client;

namespace Network
{
	/// <summary>
	/// Информация о завершившемся бое
	/// </summary>
	public class FinishFightInformation
	{
		public PlayerStatistics PlayerStatistics;
		public Player Companion;
		public bool Result;
		public bool Alive;
		public bool ShouldSwitchWeapon;
		public int TotalDamage;
		public float Duration;

		/// <summary>
		/// Общее количество волн битвы
		/// </summary>
		public int TotalWavesCount;
		public int TotalEnemyHpRest;
		public int FightIndex;
		public bool PlayerSurrendered;
		public bool PlayerDisconnected;
		public bool GamePaused;
	}
}
