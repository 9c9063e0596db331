using System;
using System.Collections.Generic;
using System.Reflection;
using Balance;
using Example;
using Network;
using Network.Client;
using ResourceManagment;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests.Network
{
    public class LocalFightTests
    {
        // The plainest data of one mission: one scene with one wave, the tested player's bot and
        // one enemy bot in the wave, their units and logic. Quotes are written as ' here.
        static readonly string[][] Tables =
        {
            new[] { "scenes", @"{'scenes':{'1':{'id':1,'name':'Arena','title':'','musicPrefabPath':'','picture':'',
                'info':'{\'Main\':{\'waves\':[{\'isMoveToNextPoint\':false,\'destructibles\':[]}],\'mapPoints\':[]}}'}}}" },
            new[] { "units", @"{'units':{
                '1':{'id':1,'title':'Hero','description':'','picture':'','prefabPath':'Units/Hero','weaponPrefab':'','psiCapsulePrefab':'','portrait':''},
                '2':{'id':2,'title':'Enemy','description':'','picture':'','prefabPath':'Units/Enemy','weaponPrefab':'','psiCapsulePrefab':'','portrait':''}}}" },
            // Soldier does nothing; Striker chain-attacks its opponent, which needs no physics.
            new[] { "botLogics", @"{'botLogics':{'1':{'id':1,'name':'Soldier','info':'{}','weaponType':'','secondaryWeaponType':''},
                '2':{'id':2,'name':'Striker','weaponType':'','secondaryWeaponType':'','info':'{\'actions\':[{\'type\':\'Network.AI.ChainAttackAction\',\'fields\':[
                    {\'name\':\'Weight\',\'type\':\'System.Single\',\'value\':1},
                    {\'name\':\'MaxTargetsCount\',\'type\':\'System.Int32\',\'value\':1},
                    {\'name\':\'PrepareTime\',\'type\':\'System.Single\',\'value\':0.1},
                    {\'name\':\'ExitTime\',\'type\':\'System.Single\',\'value\':0.1},
                    {\'name\':\'DurationMin\',\'type\':\'System.Single\',\'value\':0.5},
                    {\'name\':\'DurationMax\',\'type\':\'System.Single\',\'value\':0.5}]}]}'}}}" },
            // The hero fights with the weapon of its player info.
            new[] { "bots", @"{'bots':{
                '1':{'id':1,'name':'Hero','title':'','unit':1,'logic':'HERO_LOGIC','runOutVelocity':5,'baseVelocity':3,'health':100},
                '2':{'id':2,'name':'Enemy','title':'','unit':2,'logic':'ENEMY_LOGIC','runOutVelocity':5,'baseVelocity':3,'health':60,'weaponDamage':5,'weaponBulletsCount':10,'weaponFireRate':1}}}" },
            new[] { "damageTypes", @"{'damageTypes':{'1':{'id':1,'title':'','code':'physical','fxPath':'','icon':'','settings':[]}}}" },
            new[] { "skills", @"{'skills':{'1':{'id':1,'code':'WEAPON_DAMAGE'},'2':{'id':2,'code':'WEAPON_FIRE_RATE'},'3':{'id':3,'code':'WEAPON_AMMO'},'4':{'id':4,'code':'WEAPON_PROJECTILES'}}}" },
            new[] { "weaponTypes", @"{'weaponTypes':{'1':{'id':1,'type':'submachine_gun','kind':'rifle'}}}" },
            new[] { "weaponSettings", @"{'weaponSettings':{'detonateTrajectoryPrefab':'Fx/Trajectory'}}" },
            new[] { "items", @"{'items':{'1':{'id':1,'title':'Psi'},
                '10':{'id':10,'title':'Rifle','type':{'choice':'weapon','kind':'rifle','damageType':1},'skills':[
                    {'skill':'WEAPON_DAMAGE','value':30},{'skill':'WEAPON_FIRE_RATE','value':2},{'skill':'WEAPON_AMMO','value':30},{'skill':'WEAPON_PROJECTILES','value':1}]}}}" },
            new[] { "psiSettings", @"{'psiSettings':{'psiItem':1}}" },
            new[] { "fightSettings", @"{'fightSettings':{'heroVelocity':5}}" },
            new[] { "missions", @"{'missions':{'1':{'id':1,'title':'Test','loadingDescription':'','loadingPicture':'','picture':'','bossIcon':'','fights':[
                {'scene':'Arena','sceneKey':'Main','loadingPicture':'','camPoint':'','waves':[{'bots':[{'bot':2,'count':1}],'maxBots':1,'activePoints':['1']}]}]},
                '2':{'id':2,'title':'First','loadingDescription':'','loadingPicture':'','picture':'','bossIcon':'','fights':[]}}}" },
            new[] { "settings", @"{'settings':{'firstMission':2}}" },
        };

        // Stands for the values the engine gives serialized fields from the scene.
        static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        static Storage CreateStorage(string heroLogic, string enemyLogic)
        {
            var storage = new Storage();
            foreach (var table in Tables)
            {
                storage.AddFileText(table[0], table[1].Replace('\'', '"').Replace("HERO_LOGIC", heroLogic).Replace("ENEMY_LOGIC", enemyLogic));
            }
            return storage;
        }

        // The side whose bot has the striking logic kills the other; the fight then stops.
        [Theory]
        [InlineData("Striker", "Soldier", true)]
        [InlineData("Soldier", "Striker", false)]
        public void BotsFightAnAutotestGameUntilOneSideIsDead(string heroLogic, string enemyLogic, bool heroWins)
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var storage = CreateStorage(heroLogic, enemyLogic);
            CommandsStreams.Main.Subscribe<Action<Storage, AuthServer>>("AuthServerBehaviour.getStorageAndServer", callback => callback(storage, null));

            // The fight's art and the gameplay scene's player circle, as the start makes them.
            FightScene.RegisterArt();
            FightScene.CreatePlayerCircle();

            var server = new GameObject("Server").AddComponent<Server>();
            SetField(server, "_storage", storage);
            // The game's loader, with a manifest that lists no bundle: prefabs come from Resources.
            var manifest = (AssetBundleManifest)Activator.CreateInstance(typeof(AssetBundleManifest),
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { "" }, null);
            CommandsStreams.Main.Subscribe<Action<AssetBundleManifest>>(AssetsLoader.EVENT_GET_MANIFEST, answer => answer(manifest));
            server.CreateResourceManager();
            EngineLoop.RunFrame();

            var player = PlayerInfo.Create(new Dictionary<string, object>
            {
                { "id", "p1" }, { "name", "Hero" }, { "botId", "1" }, { "avatar", 0 }, { "isAlly", false },
                { "skills", new Dictionary<string, object> { { "HP", 100 } } },
                { "lastConsumables", new Dictionary<string, object>() },
                { "weapon", new Dictionary<string, object> { { "1", new Dictionary<string, object> { { "id", 10 } } } } },
            });
            var settings = new BalanceAutotestStartSettings
            {
                GameInfo = new GameInfo(1, new List<PlayerInfo> { player }, GameMode.PVE, -1, true),
                LocalGame = storage.Missions[1],
                // Coop: the autotest brings no companion then, which this fight leaves out.
                IsCoopMode = true,
            };
            global::Network.Game game = null;
            CommandsStreams.Main.OnNext(Server.EVENT_START_BALANCE_AUTOTEST, settings, (Action<global::Network.Game>)(g => game = g));

            Assert.NotNull(game);
            Assert.True(game.IsRun);
            var hero = game.Players.Find(p => p.Type == Player.PlayerType.Player);
            var enemy = game.Players.Find(p => p.Group == Groups.Red);
            var started = DateTime.UtcNow;
            for (var frame = 0; frame < 2400 && !game.IsClose && (DateTime.UtcNow - started).TotalSeconds < 30; frame++)
            {
                EngineLoop.RunFrame(0.05f);
            }

            // The enemy runs out to its point and the bots fight; when one side is dead (and no bot
            // is queued) the fight stops. The autotest counts it won when the hero has health left.
            Assert.True(game.IsClose, "still running after " + game.Duration + " s");
            var loser = heroWins ? enemy : hero;
            var winner = heroWins ? hero : enemy;
            Assert.False(loser.Alive);
            Assert.Equal(0, loser.Health);
            Assert.Equal(winner.FullHealth, winner.Health);
        }

        // The player holds the fight HUD's fire button (as the start makes it) in a mission started from the start:
        // the press reaches the local game through the player's controller, the weapon spends ammo and its count
        // comes back to the client; after the release the weapon reloads.
        [Fact]
        public void FireButtonSpendsAmmoInALocalFight()
        {
            EventTrigger fire = null;
            Player player = null;
            var counts = new List<int>();
            var spent = 0;
            var frames = 0;
            LocalFightStartTests.Run(storage => CommandsStreams.Main.OnNext(Server.EVENT_START_OFFLINE, (ILocalGame)storage.Missions[2]), new string[0], false, seen =>
            {
                if (fire == null)
                {
                    var server = UnityEngine.Object.FindObjectOfType<Server>();
                    var button = GameObject.Find("FireButton");
                    // Pressed once the player sits at its point after the intro, when the HUD shows.
                    player = button == null || server.Games.Count == 0 ? null : server.Games[0].Players.Find(p => p.Type == Player.PlayerType.Player);
                    if (player == null || player.CurrentState != player.SitState)
                    {
                        return false;
                    }
                    CommandsStreams.Main.Subscribe<AmmoCountData>("Connector.ammoCountChanged", data =>
                    {
                        if (data.WeaponIndex == 0)
                        {
                            counts.Add(data.Ammo);
                        }
                    });
                    fire = button.GetComponent<EventTrigger>();
                    fire.OnPointerDown(new PointerEventData(EventSystem.current));
                }
                if (frames < 40 && ++frames == 20)
                {
                    spent = player.Weapons[0].Ammo;
                    fire.OnPointerUp(new PointerEventData(EventSystem.current));
                }
                return frames == 40;
            }, new List<object>());

            Assert.True(spent < player.Weapons[0].Capacity, "ammo " + spent);
            Assert.Equal(spent, counts[counts.Count - 1]);
            Assert.False(player.FirePressed);
            Assert.Equal(player.Weapons[0].Capacity, player.Weapons[0].Ammo);
        }

        // A fight's statistics after an earlier fight in the same scene: they count this fight's frames only.
        [Fact]
        public void SecondFightStatisticsCountOnlyThatFight()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            new GameObject("BattleFpsStat").AddComponent<global::Tools.PerformanceStats.BattleFpsStat>();

            // The first fight plays at 10 frames a second for 6 s, the second at 60 for half a second.
            CommandsStreams.Main.OnNext("Connector.hudStateChanged", HudStateData.Create(true, HudStateData.HudState.Game));
            for (var frame = 0; frame < 60; frame++)
            {
                EngineLoop.RunFrame(0.1f);
            }
            CommandsStreams.Main.OnNext("Connector.gameOver", GameOverData.Create(GameOverData.Status.Victory, 1, GameMode.Pvp, new List<GameOverData.DamagePercentInfo>(), new List<string>()));
            CommandsStreams.Main.OnNext("Connector.hudStateChanged", HudStateData.Create(true, HudStateData.HudState.Game));
            for (var frame = 0; frame < 30; frame++)
            {
                EngineLoop.RunFrame();
            }
            var stats = new Dictionary<string, object>();
            CommandsStreams.Main.OnNext(global::Tools.PerformanceStats.BattleFpsStat.EVENT_FILL_FPS_STATS_DATA, stats);

            Assert.InRange((float)stats["gameSessionDuration"], 0.4f, 0.6f);
            Assert.InRange((float)stats["fpsMin"], 50f, 70f);
        }

        // A press right on the shown grenade marker makes it follow the finger: the throw reports the centre drag.
        [Fact]
        public void PressOnTheGrenadeMarkerDragsItByTheFinger()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var battleSettings = ScriptableObject.CreateInstance<GamePlay.BattleSettings>();
            battleSettings.GrenadeSettings = new GamePlay.BattleSettings.GrenadeSetting();
            CommandsStreams.Main.Subscribe<Action<GamePlay.BattleSettings>>(BattleManager.EVENT_GET_BATTLE_SETTINGS, answer => answer(battleSettings));
            GrenadeTargetData sent = null;
            CommandsStreams.Main.Subscribe<short, BaseData>("Connector.sendMessage", (type, data) => sent = data as GrenadeTargetData ?? sent);
            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            var aiming = new GameObject("GrenadeAiming").AddComponent<GamePlay.GrenadeAiming>();
            // The marker, with its collider, in the middle of the screen.
            var marker = new GameObject("GrenadeAimingHelper");
            marker.transform.position = new Vector3(0f, 0f, 10f);
            marker.AddComponent<SphereCollider>();
            SetField(aiming, "_activeGrenadeHelper", marker);
            EngineLoop.RunFrame();
            aiming.ChangeGrenadeHelper(true);

            var finger = new PointerEventData(EventSystem.current) { position = new Vector2(Screen.width / 2f, Screen.height / 2f) };
            CommandsStreams.Main.OnNext("battleEventTrigger.down", finger);
            for (var frame = 0; frame < 30; frame++)
            {
                EngineLoop.RunFrame();
            }
            CommandsStreams.Main.OnNext("battleEventTrigger.up", finger);

            Assert.NotNull(sent);
            Assert.Equal(GrenadeStatistics.AimingType.center_drag, sent.AimingType);
        }

        // A higher cutoff's fade on a mixer parameter ends; a lower one asked for later then fades that parameter.
        [Fact]
        public void LowerCutoffFadesAfterAHigherOneHasEnded()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var mixer = new UnityEngine.Audio.AudioMixer();
            mixer.SetFloat("Lowpass", 22000f);
            var manager = new GameObject("Lowpass").AddComponent<GamePlay.Audio.MixerChannelsLowpassManager>();
            manager.Init(new global::Tools.SoundSettingsStorage(), mixer);

            manager.StartFrequencyCutoff(new GamePlay.Audio.MixerChannelsLowpassManager.ChannelCutoff
            {
                LowpassParameterName = "Lowpass",
                CutoffType = GamePlay.Audio.MixerChannelsLowpassManager.FrequencyCutoffType.Stun,
                FadeCurve = AnimationCurve.Linear(0f, 22000f, 0.5f, 500f),
            });
            for (var frame = 0; frame < 60; frame++)
            {
                EngineLoop.RunFrame();
            }
            manager.StartFrequencyCutoff(new GamePlay.Audio.MixerChannelsLowpassManager.ChannelCutoff
            {
                LowpassParameterName = "Lowpass",
                CutoffType = GamePlay.Audio.MixerChannelsLowpassManager.FrequencyCutoffType.SlowMotion,
                FadeCurve = AnimationCurve.Linear(0f, 500f, 1f, 22000f),
            });
            for (var frame = 0; frame < 30; frame++)
            {
                EngineLoop.RunFrame();
            }

            float value;
            mixer.GetFloat("Lowpass", out value);
            Assert.InRange(value, 5000f, 20000f);
        }

        // A fight whose speech settings leave room for the given number of voices at a time.
        private static void SpeechLimit(int limit)
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var battleSettings = ScriptableObject.CreateInstance<GamePlay.BattleSettings>();
            battleSettings.GlobalSoundSettings = new GamePlay.BattleSettings.GlobalSoundSetting
            {
                TotalSpeechLimit = limit,
                AnimationSpeechCooldowns = new List<GamePlay.BattleSettings.AnimationSpeechCooldown>(),
            };
            CommandsStreams.Main.Subscribe<Action<GamePlay.BattleSettings>>(BattleManager.EVENT_GET_BATTLE_SETTINGS, answer => answer(battleSettings));
        }

        // A unit whose reload line is a clip of 1 s.
        private static GamePlay.Audio.UnitSpeechController Speaker(string name)
        {
            var unit = new GameObject(name);
            unit.SetActive(false);
            var speech = unit.AddComponent<GamePlay.Audio.UnitSpeechController>();
            typeof(GamePlay.Audio.SpeechControllerBase).GetField("_audioSource", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(speech, unit.AddComponent<AudioSource>());
            SetField(speech, "_animationSpeechList", new List<GamePlay.Audio.UnitSpeechController.AnimationSpeech>
            {
                new GamePlay.Audio.UnitSpeechController.AnimationSpeech
                {
                    Identifier = "Reload", Chance = 100, Clips = new[] { AudioClip.Create("Reload", 44100, 1, 44100, false) },
                },
            });
            SetField(speech, "_specialEventSpeechList", new List<GamePlay.Audio.UnitSpeechController.SpecialEventSpeech>());
            SetField(speech, "_intervalSpeechList", new List<GamePlay.Audio.UnitSpeechController.IntervalSpeech>());
            unit.SetActive(true);
            return speech;
        }

        // A unit's second voice line starts on its source while the first one's clip still plays: the second
        // plays to its own end.
        [Fact]
        public void SecondSpeechLinePlaysToItsEnd()
        {
            SpeechLimit(2);
            var speech = Speaker("Unit");
            var unit = speech.gameObject;
            var source = unit.GetComponent<AudioSource>();

            // Lines of 1 s, the second half a second after the first.
            speech.PlaySpeechWithId("Reload");
            for (var frame = 0; frame < 30; frame++)
            {
                EngineLoop.RunFrame();
            }
            speech.PlaySpeechWithId("Reload");
            for (var frame = 0; frame < 42; frame++)
            {
                EngineLoop.RunFrame();
            }

            Assert.True(source.isPlaying);
            // Its line's slot goes with it, so a later case starts with no slot taken.
            UnityEngine.Object.DestroyImmediate(unit);
        }

        // With room for one voice at a time, a unit deactivated (as a dead unit goes back to its pool) or destroyed while
        // its line plays leaves the room to the next unit's line.
        [Fact]
        public void StoppedSpeechLineLeavesItsSlot()
        {
            SpeechLimit(1);
            var first = Speaker("First");
            var second = Speaker("Second");
            var third = Speaker("Third");

            first.PlaySpeechWithId("Reload");
            first.gameObject.SetActive(false);
            second.PlaySpeechWithId("Reload");
            Assert.True(second.GetComponent<AudioSource>().isPlaying);

            // The second's line of 1 s ends, it speaks again and is destroyed.
            for (var frame = 0; frame < 70; frame++)
            {
                EngineLoop.RunFrame();
            }
            second.PlaySpeechWithId("Reload");
            UnityEngine.Object.DestroyImmediate(second.gameObject);
            third.PlaySpeechWithId("Reload");
            Assert.True(third.GetComponent<AudioSource>().isPlaying);
            UnityEngine.Object.DestroyImmediate(third.gameObject);
        }

        // A pooled body plays its death effect, is put away and taken again, and plays it again: the first run's copies
        // of the materials are destroyed, not left to pile up.
        [Fact]
        public void DeathEffectPlayedAgainDestroysItsEarlierCopies()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var body = new GameObject("Body");
            body.SetActive(false);
            var renderer = body.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { new Material(Shader.Find("Unit")) };
            var effect = body.AddComponent<GamePlay.DeathEffect>();
            SetField(effect, "_items", new List<GamePlay.DeathEffect.Item>
            {
                new GamePlay.DeathEffect.Item { Target = renderer, MeshMaterials = new[] { new Material(Shader.Find("Dissolve")) } },
            });
            SetField(effect, "_particales", new ParticleSystem[0]);
            SetField(effect, "_duration", 1f);
            body.SetActive(true);

            effect.EventHandler(GamePlay.DeathEffect.DEATH_ANIMATOR_EVENT);
            var firstCopy = renderer.sharedMaterials[0];
            body.SetActive(false);
            body.SetActive(true);
            effect.EventHandler(GamePlay.DeathEffect.DEATH_ANIMATOR_EVENT);
            EngineLoop.RunFrame();

            Assert.True(firstCopy == null);
        }

        // A list whose items slide in as it shows is put away mid-slide and shown again: its item ends where it stood.
        [Fact]
        public void ListItemsMovementCutShortEndsItsItemsInPlace()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var list = new GameObject("List");
            list.SetActive(false);
            var movement = list.AddComponent<UIExtension.Mono.ListItemsMovement>();
            SetField(movement, "_elasticMovementCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f));
            SetField(movement, "_movementTime", 1f);
            SetField(movement, "_initialOffset", 100f);
            SetField(movement, "_animateOnEnable", true);
            var row = new GameObject("Row");
            row.transform.SetParent(list.transform, false);
            row.transform.localPosition = new Vector3(10f, -50f, 0f);
            list.SetActive(true);

            for (var frame = 0; frame < 20; frame++)
            {
                EngineLoop.RunFrame();
            }
            list.SetActive(false);
            list.SetActive(true);
            for (var frame = 0; frame < 90; frame++)
            {
                EngineLoop.RunFrame();
            }

            Assert.True(Vector3.Distance(new Vector3(10f, -50f, 0f), row.transform.localPosition) < 0.01f, row.transform.localPosition.ToString());
        }

        // The camera helper's preview samples the rig's pose and puts it back: the rig keeps the rotation and the
        // holder the place they had.
        [Fact]
        public void CameraHelperPreviewLeavesTheRigAsItWas()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var container = new GameObject("TopDownCameraManagerContainer");
            container.AddComponent<GamePlay.TopDownCameraManagerContainer>();
            var rig = new GameObject("TopDownCameraManager");
            // Inactive, so that only the helper moves it.
            rig.SetActive(false);
            rig.transform.SetParent(container.transform, false);
            var holder = new GameObject("CameraHolder");
            holder.transform.SetParent(rig.transform, false);
            holder.transform.localPosition = new Vector3(0f, 2f, -5f);
            SetField(rig.AddComponent<GamePlay.TopDownCameraManager>(), "_cameraHolder", holder.transform);
            rig.transform.localRotation = Quaternion.Euler(0f, 30f, 0f);
            var anchor = new GameObject("Anchor");
            anchor.transform.position = new Vector3(1f, 0f, 3f);
            SetField(new GameObject("PlayerMovementManager").AddComponent<GamePlay.PlayerMovementManager>(), "_anchor", anchor.transform);
            var helper = new GameObject("CameraHelper");
            helper.SetActive(false);
            SetField(helper.AddComponent<CameraHelper>(), "_helperCamera", new GameObject("HelperCamera").AddComponent<Camera>());
            helper.SetActive(true);
            var holderPosition = holder.transform.position;

            EngineLoop.RunFrame();

            Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 30f, 0f), rig.transform.localRotation) < 0.01f, rig.transform.localRotation.eulerAngles.ToString());
            Assert.True(Vector3.Distance(holderPosition, holder.transform.position) < 0.001f, holder.transform.position.ToString());
        }

        // The last bot's zoom that comes while the player's unit is not there (none is found) runs no zoom, so it does not
        // hold back the reward screen that the game over waits for.
        [Fact]
        public void ZoomWithoutThePlayersUnitLetsTheRewardScreenShow()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            try
            {
                var gameOver = new GameObject("GameOver");
                var controller = gameOver.AddComponent<GamePlay.GameOver.GameOverController>();
                SetField(controller, "_pvpGameOverController", gameOver.AddComponent<GamePlay.GameOver.PvpGameOverController>());
                EngineLoop.RunFrame();
                CommandsStreams.Main.OnNext(CameraZoomTargetData.EVENT_CAMERA_ZOOM_TARGET, CameraZoomTargetData.Create("1", GameMode.PVE));
                EngineLoop.RunFrame();
                Assert.True(GamePlay.GameOver.GameOverController.CanShowRewardScreen());
            }
            finally
            {
                EngineLoop.Reset();
            }
        }
    }
}
