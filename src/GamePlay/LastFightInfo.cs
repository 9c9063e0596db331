/*
 * Stores a fight's game mode, mission id and victory flag.
 */
namespace GamePlay
{
    public struct LastFightInfo
    {
        public GameMode GameMode;

        public int MissionId;

        public bool IsVictory;
    }
}
