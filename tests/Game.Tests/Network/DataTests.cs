/*
 * Checks that network data comes back intact after being written and read again: game-over
 * results, a frame diff sent inside StateData and rebuilt into transforms on a client, and
 * unit-state deltas that carry only the fields that changed. Every test sends its data through
 * RoundTrip. The frame test resets the command channels before it subscribes, so the transforms it
 * collects come only from its own Apply.
 */
using System.Collections.Generic;
using GamePlay.Sync;
using Network;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests.Network
{
    public class DataTests
    {
        /// <summary>
        /// Writes the data with Serialize, then reads the writer's bytes into the object that
        /// DataFactory gives for T, so only what the bytes hold reaches the result.
        /// </summary>
        static T RoundTrip<T>(BaseData data) where T : BaseData, new()
        {
            var writer = new NetworkWriter();
            data.Serialize(writer);
            var read = DataFactory.Create<T>();
            read.Deserialize(new NetworkReader(writer.ToArray()));
            return read;
        }

        [Fact]
        public void GameOverDataComesBackFieldForField()
        {
            var damage = new List<GameOverData.DamagePercentInfo>
            {
                new GameOverData.DamagePercentInfo { PlayerId = "p1", Damage = 1200, Group = Groups.Red },
                new GameOverData.DamagePercentInfo { PlayerId = "p2", Damage = 35, Group = Groups.Blue },
            };
            var sent = GameOverData.Create(GameOverData.Status.Victory, 42, GameMode.Training, damage, new List<string> { "p2" });

            var got = RoundTrip<GameOverData>(sent);

            Assert.Equal(GameOverData.Status.Victory, got.CurrentStatus);
            Assert.Equal(GameMode.Training, got.Mode);
            Assert.Equal(42, got.LocalGameId);
            // Create is given no bot killer here, and the value read back is -1.
            Assert.Equal(-1, got.BotKillerDescriptionId);
            Assert.Equal(new[] { "p2" }, got.LoosedPlayersIds);
            Assert.Equal(2, got.DamageInfo.Count);
            Assert.Equal("p2", got.DamageInfo[1].PlayerId);
            Assert.Equal(35, got.DamageInfo[1].Damage);
            Assert.Equal(Groups.Blue, got.DamageInfo[1].Group);
        }

        [Fact]
        public void FrameDiffSentAsStateDataRebuildsEveryTransformOnTheClient()
        {
            CommandsStreams.ResetChans();
            var still = new TransformState(new Vector3(1f, 2f, 3f), Quaternion.identity);
            var moved = new TransformState(new Vector3(-4f, 0.5f, 10f), Quaternion.Euler(0f, 90f, 0f));

            // The frame the client confirmed, then the server's next frame: one object stays, one
            // moves, one (id 300, packed in two bytes) is new.
            var confirmed = new Frame { Index = 7 };
            confirmed.SetTransformState(1, still);
            confirmed.SetTransformState(2, new TransformState(Vector3.zero, Quaternion.identity));
            var current = new Frame { Index = 8, MainIndex = 7 };
            current.SetTransformState(1, still);
            current.SetTransformState(2, moved);
            current.SetTransformState(300, moved);

            // Diff keeps what changed since the confirmed frame: id 2 moved and id 300 is new; id
            // 1 is the same in both frames.
            var diff = current.Diff(confirmed, new Frame());
            // ToBytes takes the array and the size by ref, so a four-byte start can be replaced by
            // the array the packed diff needs.
            var bytes = new byte[4];
            var size = 0;
            diff.ToBytes(ref bytes, ref size);
            // The bytes written must match what CalculateBufferSize predicts for the same diff.
            Assert.Equal(diff.CalculateBufferSize(), size);

            // The main index 7 names the confirmed frame that the diff was taken against, and it
            // comes back as MainIndex.
            var received = RoundTrip<StateData>(StateData.Create(bytes, size, 7, 1000));
            Assert.Equal(7, received.MainIndex);
            Assert.Equal(8, received.CurrentFrame.Index);

            // The client rebuilds the confirmed frame from that frame's own bytes, so the diff can
            // be laid over it.
            var clientConfirmed = new Frame();
            var confirmedBytes = new byte[0];
            var confirmedSize = 0;
            confirmed.ToBytes(ref confirmedBytes, ref confirmedSize);
            clientConfirmed.FromBytes(confirmedBytes);

            var applied = new Dictionary<uint, TransformState>();
            CommandsStreams.Main.Subscribe<uint, TransformState>(StateManager.EVENT_SEND_TRANSFROM, (id, s) => applied[id] = s);
            // Compute lays the diff over the client's confirmed frame, and Apply publishes each
            // transform on EVENT_SEND_TRANSFROM, which includes unchanged id 1; that makes three
            // entries.
            received.CurrentFrame.Compute(clientConfirmed, new Frame()).Apply(1f);

            Assert.Equal(3, applied.Count);
            foreach (var pair in new Dictionary<uint, TransformState> { { 1, still }, { 2, moved }, { 300, moved } })
            {
                // The bounds of 0.01 units and 1 degree allow small differences between the sent
                // values and the rebuilt ones.
                Assert.True(Vector3.Distance(pair.Value.Position, applied[pair.Key].Position) < 0.01f, pair.Key + ": " + applied[pair.Key]);
                Assert.True(Quaternion.Angle(pair.Value.Rotation, applied[pair.Key].Rotation) < 1f, pair.Key + ": " + applied[pair.Key]);
            }
        }

        [Fact]
        public void UnitStateDeltaCarriesOnlyTheFieldsChangedSinceTheLastSend()
        {
            var server = new UnitState();
            var client = new UnitState();
            server.PointId.UpdateValue(7);
            server.IsImmortal.UpdateValue(true);
            server.DisableAutoAimWithImmortal.UpdateValue(true);
            server.AimingTarget.UpdateValue(new Vector3(1.5f, -2f, 30f));

            // The first send carries the four fields set since the state was made; Zoomed was
            // never set and stays false.
            client.Deserialize(RoundTrip<UnitStateData>(UnitStateData.Create(5, server, 0)).Reader);

            Assert.Equal(7, client.PointId.Value);
            Assert.True(client.IsImmortal.Value);
            Assert.True(client.DisableAutoAimWithImmortal.Value);
            Assert.True(Vector3.Distance(new Vector3(1.5f, -2f, 30f), client.AimingTarget.Value) < 0.01f, client.AimingTarget.Value.ToString());
            Assert.False(client.Zoomed.Value);

            // After a send only what changed since goes out: the client's own edit of a field
            // the delta does not carry stays.
            server.UnsetDirty();
            server.Zoomed.UpdateValue(true);
            // The delta does not carry PointId, so the client's 3 survives the read, and
            // IsImmortal keeps its true from the first send.
            client.PointId.UpdateValue(3);
            var second = RoundTrip<UnitStateData>(UnitStateData.Create(5, server, 0));
            client.Deserialize(second.Reader);

            // The net id comes from Create's first argument, 5.
            Assert.Equal(5u, second.NetId);
            Assert.True(client.Zoomed.Value);
            Assert.Equal(3, client.PointId.Value);
            Assert.True(client.IsImmortal.Value);
        }
    }
}
