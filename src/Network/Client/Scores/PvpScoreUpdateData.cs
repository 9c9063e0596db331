/*
 * Carries players' kill-point scores as a network message. Create fills it from a set of players,
 * Serialize writes a count followed by id and score pairs, and Deserialize reads them back in that
 * same order.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Network.Client.Scores
{
    public class PvpScoreUpdateData : BaseData
    {
        public const short MsgType = 1051;

        public List<Score> Scores;
        public uint BlueFrags;
        public uint RedFrags;

        public PvpScoreUpdateData() : base()
        {
            Scores = new List<Score>();
        }

        public static PvpScoreUpdateData Create(HashSet<Player> updatedScores)
        {
            var scores = DataFactory.Create<PvpScoreUpdateData>();
            // Cleared so the message holds only the given players, whatever the factory-made
            // instance already held.
            scores.Scores.Clear();
            foreach(var player in updatedScores)
            {
                // Null entries are skipped, so Scores can be shorter than the set.
                if (player == null)
                    continue;
                scores.Scores.Add(new Score
                {
                    PlayerId = player.Id,
                    CurrentScore = player.GetStatistics().KillPoints
                });
            }
            return scores;
        }

        public override void Deserialize(NetworkReader reader)
        {            
            // Cleared first so that reading into an existing instance replaces its entries rather
            // than adding to them.
            Scores.Clear();
            int scoresCount = reader.ReadInt32();
            for(int i=0; i<scoresCount; i++)
            {
                Scores.Add(new Score()
                {
                    PlayerId = reader.ReadString(),
                    CurrentScore = reader.ReadInt32()
                });
            }
        }
            
        public override void Serialize(NetworkWriter writer)
        {
            // The count goes first as an int and each entry's id comes before its score, because
            // Deserialize reads in exactly this order.
            writer.Write(Scores.Count);
            Scores.ForEach(fragInfo =>
            {
                writer.Write(fragInfo.PlayerId);
                writer.Write(fragInfo.CurrentScore);
            });                        
        }

        public override string EventName
        {
            get { return "Connector.pvpScore"; }
        }

        public class Score
        {
            public string PlayerId;
            public int CurrentScore;
        }
    }
}
