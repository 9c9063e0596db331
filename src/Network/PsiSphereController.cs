/*
 * Turns psi charges from bot kills into collectible spheres placed along the movement manager's
 * normalized path. A kill event from CommandsStreams.Server first raises the killer's psi power
 * and turns any surplus into spheres. In non-PVP games it can then spawn spheres for another human
 * player. Each sphere is requested through SpawnManager.Create, and its callback records it in a
 * flat list and in a per-player map. A collect event removes it from both and unspawns it, and
 * Dispose deactivates whatever is still recorded.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using GamePlay;
using ServerData;
using UnityEngine;
using Yarx;

namespace Network {
    public class PsiSphereController : IDisposable {
        /// <summary>
        /// Subscribed here with the killer and a charge count as payload.
        /// </summary>
        public const string EVENT_KILL_BOT_WITH_PSI_POTENTIAL = "PsiSphereController.EventKillBotWithPsiPotential";
        private readonly Game _game;
        private readonly Storage _storage;
        private readonly GameObject _sphere;
        private readonly PlayerMovementManager _movementManager;
        /// <summary>
        /// Spheres spawned and not yet collected, kept so Dispose can deactivate them.
        /// </summary>
        private readonly List<PsiSphere> _spawnedSpheres = new List<PsiSphere>();
        /// <summary>
        /// The same spheres grouped by receiving player; SplitIntervalsWithSpheresPosition reads a
        /// target's list when choosing new positions.
        /// </summary>
        private readonly Dictionary<Client.Player, List<PsiSphere>> _spawnedSpehresByPlayers = new Dictionary<Client.Player, List<PsiSphere>>();
        private CompositeDisposable _subscriptions;

        public PsiSphereController(Game game) {
            _game = game;
            _storage = Storage.GetStorage();
            // Loaded once from the path in psi settings; every spawn reuses this prefab.
            _sphere = Resources.Load<GameObject>(_storage.PsiSettings.SpherePrefabPath);
            _movementManager = PlayerMovementManager.Get();
            _subscriptions = new CompositeDisposable {
                CommandsStreams.Server.Subscribe<Client.Player, PsiSphere>("PsiSphere.EventCollectPsiSphere",
                    OnPsiSphereCollect),
                CommandsStreams.Server.Subscribe<Client.Player, int>(EVENT_KILL_BOT_WITH_PSI_POTENTIAL,
                    OnKillBotWithPsiPotential)
            };

        }

        /// <summary>
        /// Deactivates leftover spheres rather than unspawning them, clears both collections and
        /// drops the subscriptions, after which kill and collect events are no longer handled.
        /// </summary>
        public void Dispose() {
            _spawnedSpheres.ForEach(item => item.gameObject.SetActive(false));
            _spawnedSpheres.Clear();
            foreach (var spawnedSpheres in _spawnedSpehresByPlayers) {
                spawnedSpheres.Value.ForEach(item => item.gameObject.SetActive(false));
            }
            _spawnedSpehresByPlayers.Clear();
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Places up to count spheres for receiver, each found relative to killer's unit. The local
        /// positions list feeds earlier picks from this same call into the search, since spheres
        /// created through the queued SpawnManager.Create may not be recorded in
        /// _spawnedSpehresByPlayers yet.
        /// </summary>
        private void SpawnSpheres(Client.Player killer, Client.Player receiver, int count) {
            var positions = new List<Vector3>();
            for (var i = 0; i < count; ++i) {
                var position = GetSpherePositionByPlayer(killer, receiver, positions);
                // Vector3.zero means no interval was found, and the remaining count is dropped.
                if (position == Vector3.zero) {
                    return;
                }
                positions.Add(position);
                SpawnSphere(position, new List<Client.Player> {receiver}, Groups.Blue);
            }
        }

        /// <summary>
        /// Without the immediate flag the lambda runs only when SpawnManager serves its create
        /// queue. Only then is the sphere initialised, spawned for the players and recorded.
        /// </summary>
        private void SpawnSphere(Vector3 position, List<Client.Player> players, Groups group) {
            SpawnManager.Create(_sphere, gameobject => {
                // Game.SpawnObject and the later UnspawnObject in OnPsiSphereCollect both take
                // this layer.
                gameobject.layer = _game.Layer;
                gameobject.transform.position = position;
                var sphere = gameobject.GetComponentAlways<PsiSphere>();
                sphere.Init(players, group);
                Game.SpawnObject(gameobject.layer, sphere, players);
                _spawnedSpheres.Add(sphere);
                foreach (var player in players) {
                    if (!_spawnedSpehresByPlayers.ContainsKey(player)) {
                        _spawnedSpehresByPlayers.Add(player, new List<PsiSphere>());
                    }
                    _spawnedSpehresByPlayers[player].Add(sphere);
                }
            });
        }

        /// <summary>
        /// A sphere may be listed under several players, so it is removed from every player's list
        /// before being unspawned on its own layer.
        /// </summary>
        private void OnPsiSphereCollect(Client.Player player, PsiSphere sphere) {
            _spawnedSpheres.Remove(sphere);
            foreach (var playerSpawnedSpheres in _spawnedSpehresByPlayers) {
                playerSpawnedSpheres.Value.Remove(sphere);
            }
            Game.UnspawnObject(sphere.gameObject.layer, sphere);
        }

        /// <summary>
        /// Example with 5 spells, PsiPower 3 and 4 charges: leftCharges = 2 and spherePower = 2.
        /// The level is raised by all 4 charges and 2 spheres spawn for the killer. At PsiPower 5,
        /// all 4 charges become spheres. Kills from other games are ignored.
        /// </summary>
        private void OnKillBotWithPsiPotential(Client.Player killer, int psiCharges) {
            var nowGame = _game == killer.CurrentGame;
            if(!nowGame) return;
            
            if (killer.IsPsiPowerEnabled) {
                if (killer.PsiPower == _storage.PsiSettings.Spells.Count) {
                    SpawnSpheres(killer, killer, psiCharges);
                } else {
                    var leftCharges = _storage.PsiSettings.Spells.Count - killer.PsiPower;
                    var spherePower = psiCharges - leftCharges;
                    killer.IncreasePsiPowerLevel(psiCharges);
                    if (spherePower > 0) {
                        SpawnSpheres(killer, killer, spherePower);
                    }
                }
            }
            // Outside PVP the first other human-type player gets psiCharges spheres too, placed
            // relative to the killer's unit. This happens only when that player has psi power
            // enabled and is not an AI.Bot.
            if(_game.Mode == GameMode.PVP) return;
            var playerTarget =
                _game.Players.Find(player => player.Type == Client.Player.PlayerType.Player && player.Id != killer.Id);
            if (playerTarget == null || !playerTarget.IsPsiPowerEnabled || playerTarget is AI.Bot) {
                return;
            }
            SpawnSpheres(killer, playerTarget, psiCharges);
        }

        /// <summary>
        /// Passes human units, the target's spheres and this call's picks to the splitting step.
        /// Then it takes the interval nearest the reference player's unit and returns that
        /// interval's nearer end in world space.
        /// </summary>
        private Vector3 GetSpherePositionByPlayer(Client.Player player, Client.Player target, List<Vector3> positions) {
            var availableIntervals = new List<Interval> {GetBaseInterval() };
            var players = _game.Players.FindAll(playerItem => playerItem.Type == Client.Player.PlayerType.Player);
            SplitIntervalsWithPlayersPosition(availableIntervals,   players);
            SplitIntervalsWithSpheresPosition(availableIntervals, target);
            SplitIntervalsWithPositions(availableIntervals, positions);
            var suitableInterval =
                GetNearestIntervalForPosition(availableIntervals, player.CurrentUnit.transform.position);
            if (suitableInterval == null) {
                return Vector3.zero;
            }
            return GetNearestPositionInInterval(suitableInterval, player.CurrentUnit.transform.position);
        }

        private void SplitIntervalsWithSpheresPosition(List<Interval> intervals, Client.Player target) {
            // A player with no spheres yet has no map entry.
            if (!_spawnedSpehresByPlayers.ContainsKey(target)) return;
            foreach (var sphere in _spawnedSpehresByPlayers[target]) {
                SplitIntervalWithPosition(intervals, sphere.transform.position);
            }
        }

        private void SplitIntervalsWithPositions(List<Interval> intervals, List<Vector3> positions) {
            foreach (var position in positions) {
                SplitIntervalWithPosition(intervals, position);
            }
        }

        /// <summary>
        /// Spans [coef, 1 - coef] of the path, e.g. coefficient 0.1 gives 0.1 to 0.9. RadiusLength
        /// is the sphere radius converted to the same normalized scale.
        /// </summary>
        private Interval GetBaseInterval() {
            return new Interval {
                RadiusLength = _movementManager.GetNormalizedByDistance(_storage.PsiSettings.PsiSphereRadius),
                LeftSide = _storage.PsiSettings.PsiSphereCoefficient,
                RightSide = 1 - _storage.PsiSettings.PsiSphereCoefficient
            };
        }

        /// <summary>
        /// Equal distances pick the left end.
        /// </summary>
        private Vector3 GetNearestPositionInInterval(Interval interval, Vector3 position) {
            var leftPosition = _movementManager.GetPositionByNormalizedValue(interval.LeftSide);
            var rightPosition = _movementManager.GetPositionByNormalizedValue(interval.RightSide);
            return Vector3.Distance(position, leftPosition) <= Vector3.Distance(position, rightPosition)
                ? leftPosition
                : rightPosition;
        }

        /// <summary>
        /// Scores each interval by the summed world distance from position to both ends and returns
        /// the lowest. A null result makes the caller return Vector3.zero.
        /// </summary>
        private Interval GetNearestIntervalForPosition(List<Interval> intervals, Vector3 position) {
            return intervals.FindMin(interval => {
                var left = _movementManager.GetPositionByNormalizedValue(interval.LeftSide);
                var right = _movementManager.GetPositionByNormalizedValue(interval.RightSide);
                return Vector3.Distance(position, left) + Vector3.Distance(position, right);
            });
        }

        private void SplitIntervalsWithPlayersPosition(List<Interval> intervals, List<Client.Player>  players) {
            foreach (var player in players) {
                if (player.CurrentUnit == null) continue;
                SplitIntervalWithPosition(intervals, player.CurrentUnit.transform.position);
            }
        }

        private void SplitIntervalWithPosition(List<Interval> intervals, Vector3 position) {
            Interval suitableInterval = null;
            var normalized = 0f;
            foreach (var currentInterval in intervals) {
                break;
            }
            if (suitableInterval == null) {
                return;
            }
            var leftSide = normalized - suitableInterval.RadiusLength;
            var rightSide = normalized + suitableInterval.RadiusLength;
            if (leftSide < suitableInterval.LeftSide && rightSide > suitableInterval.RightSide) {
                intervals.Remove(suitableInterval);
            } else if (leftSide < suitableInterval.LeftSide) {
                suitableInterval.LeftSide = rightSide;
            } else if (rightSide > suitableInterval.RightSide) {
                suitableInterval.RightSide = leftSide;
            } else {
                var rightInterval = new Interval {
                    LeftSide = rightSide,
                    RightSide = suitableInterval.RightSide,
                    RadiusLength = suitableInterval.RadiusLength
                };
                intervals.Add(rightInterval);
                suitableInterval.RightSide = leftSide;
            }
        }

        /// <summary>
        /// A span of the movement path in normalized units, with the sphere radius in the same
        /// units.
        /// </summary>
        private class Interval {
            public float LeftSide;
            public float RightSide;
            public float RadiusLength;
        }
    }
}
