/*
 * Builds the data the splash screen opens with and lets consumers dispatch on it by type.
 * SplashScreenContext fills SharedSplashScreenInfo from a mission, mine, terror, PvP or
 * base-defence game. Its Create overloads then wrap that info, plus one extra value, in a
 * CompositeSplashScreenContext. Each value becomes a typed SplashScreenContext<T>.
 * SplashScreenContextMatcher double-dispatches over these: a caller chains IsMatch handlers, each
 * context calls back the matcher overload for its own type, and the first handler that fits runs.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UI.Screens.MissionRewards;

namespace UI.Screens.SplashScreen {
		public class SplashScreenContext {

				public ScreenType ScreenType { get; set; }

				public SharedDefeatContext SharedDefeatContext { get; set; }

				public SplashScreenInfo SharedSplashScreenInfo { get; set; }

				public GameMode GameMode { get; set; }

				/// <summary>
				/// PvP matching uses a fixed phrase as the title, plus the fight's loading
				/// description and picture.
				/// </summary>
				public void SetSharedSplashScreenInfo(Storage storage, BaseMission.PvpMatchingHelper pvpMatchingHelper) {
						SharedSplashScreenInfo = new SplashScreenInfo(
							Assets.Scripts.ServerData.GeneratorUtils.GetPhrase(storage, "GlobePVPButton"),
							pvpMatchingHelper.PvpFight.LoadingDescription,
							pvpMatchingHelper.PvpFight.LoadingPicture,
							LocalGameType.PvpFight
						);
				}

				public void SetSharedSplashScreenInfo(Storage storage, ServerSide.UserInfoComponents.CoopInfo coopInfo) {
						// A coop session is shown as the terror whose key is the coop's Id.
						var terror = storage.Terrors.GetValueAlways(coopInfo.Id);
						SetInfoForTerror(storage, terror);
				}

				public void SetSharedSplashScreenInfo(Storage storage, ILocalGame localGame) {
						// Game types outside these five cases leave SharedSplashScreenInfo as it
						// was. An as cast gives null when the object's class does not match its
						// reported type. The mission helper leaves the info unchanged on null, and
						// the terror and PvP helpers build a fallback.
						switch (localGame.GetPveType()) {
								case LocalGameType.Mission: {
										SetInfoForMission(localGame as Mission);
								}
								break;
								case LocalGameType.Mine: {
										SetMineInfo(localGame as MineFights);
								}
								break;
								case LocalGameType.Terror: {
										SetInfoForTerror(storage, localGame as Terror);
								}
								break;
								case LocalGameType.PvpFight: {
										SetInfoForPvPFight(storage, localGame as PvpFight);
								}
								break;
								case LocalGameType.BaseDefence: {
										SetInfoForBaseDefence(localGame as BaseFight);
								}
								break;
						}
				}

				private void SetMineInfo(MineFights mineFight) {
						// The mine resource is the MoneyCode, as text, of the player's mine with
						// the matching Id, or empty when the player has no such mine.
						var mine = UserInfo.GetUserInfo().Mines.Points.FirstOrDefault(mine1 => mine1.Id == mineFight.MineId);
						SharedSplashScreenInfo = new SplashScreenInfo(
							title: mineFight.Title,
							picture: mineFight.LoadingPicture,
							pveType: LocalGameType.Mine,
							mineResource: mine != null ? mine.MoneyCode.ToString() : string.Empty
						);
				}

				private void SetInfoForMission(Mission mission) {
						// A null mission leaves SharedSplashScreenInfo unchanged.
						if (mission == null) {
								return;
						}

						var playerInfo = UserInfo.GetUserInfo();
						var fights = mission.Fights;
						// Battle fields override the mission's only when the index lies within
						// Fights, and each one only when it is set. With 3 fights, index 1 uses
						// Fights[1], while index -1 or 3 falls back to the mission's own texts.
						var currentFightIndex = mission.GetCurrentFightIndex(playerInfo);


						if ((fights != null) && (currentFightIndex >= 0) && (currentFightIndex < fights.Count)) {
								var fight = fights[currentFightIndex];
								var battle = fight.Data;
								var description = battle.Description != null ? battle.Description.Text : mission.LoadingDescription;
								var title = battle.Title != null ? battle.Title.Text : mission.Title;
								var loadingPicture = string.IsNullOrEmpty(battle.LoadingPicture) ? mission.LoadingPicture : battle.LoadingPicture;

								SharedSplashScreenInfo = new SplashScreenInfo(title, description, loadingPicture, LocalGameType.Mission);
								return;
						}

						SharedSplashScreenInfo = new SplashScreenInfo(
							title: mission.Title,
							description: mission.LoadingDescription,
							picture: mission.LoadingPicture,
							pveType: LocalGameType.Mission
						);

				}

				private void SetInfoForTerror(Storage storage, Terror terror) {
						// Without a terror, the title is the generic terror phrase and the
						// description and picture are empty.
						if (terror == null) {
								SharedSplashScreenInfo = new SplashScreenInfo(
									Assets.Scripts.ServerData.GeneratorUtils.GetPhrase(storage, "GlobeWindowTerrorTitle"),
									string.Empty,
									string.Empty,
									LocalGameType.Terror
								);
								return;
						}

						var title = terror.Fraction.TerrorLoadingName;
						// The current battle's picture is used when it is non-empty, otherwise the
						// terror's own. Complexity comes from the terror's type, and no
						// description is set.
						var battle = terror.GetBattle(terror.GetCurrentFightIndex(UserInfo.GetUserInfo()));
						var image = string.IsNullOrEmpty(battle.LoadingPicture) ? terror.LoadingPicture : battle.LoadingPicture;
						SharedSplashScreenInfo = new SplashScreenInfo(
								title, image, LocalGameType.Terror, terror.Type.Complexity
						);
				}


				private void SetInfoForPvPFight(Storage storage, PvpFight pvpFight) {
						var fraction = pvpFight != null ? pvpFight.GetFraction() : null;
						// A missing fight or fraction gets the same generic info as
						// SetInfoForTerror, including the Terror game type.
						if ((pvpFight == null) || (fraction == null)) {
								SharedSplashScreenInfo = new SplashScreenInfo(
									Assets.Scripts.ServerData.GeneratorUtils.GetPhrase(storage, "GlobeWindowTerrorTitle"),
									string.Empty,
									string.Empty,
									LocalGameType.Terror
								);
								return;
						}

						// The title is the fraction's terror loading name and the picture comes
						// from the fight data; no description is set.
						var title = fraction.TerrorLoadingName;
						var image = pvpFight.Fight.Data.LoadingPicture;

						SharedSplashScreenInfo = new SplashScreenInfo(title, image, LocalGameType.PvpFight);

				}

				private void SetInfoForBaseDefence(BaseFight baseFight) {
						var title = baseFight.GetTitle();
						var description = baseFight.GetDescription();
						var loadingPicture = baseFight.GetLoadingPicture();
						SharedSplashScreenInfo = new SplashScreenInfo(
							title, description, loadingPicture, LocalGameType.BaseDefence
						);
				}

				/// <summary>
				/// Each of these Create overloads starts with the info context and then appends its
				/// one argument, so enumeration yields the info first.
				/// </summary>
				public CompositeSplashScreenContext Create(bool enableAnimation) {
						return Create(SharedSplashScreenInfo)
							.Concat(enableAnimation);
				}

				public CompositeSplashScreenContext Create(int stateID) {
						return Create(SharedSplashScreenInfo)
							.Concat(stateID);
				}

				public CompositeSplashScreenContext Create(float progress) {
						return Create(SharedSplashScreenInfo)
							.Concat(progress);
				}

				public CompositeSplashScreenContext Create(GameMode gameMode) {
						return Create(SharedSplashScreenInfo)
							.Concat(gameMode);
				}

				public CompositeSplashScreenContext Create(SplashScreen.OnLoadCommand loadCommand) {
						return Create(SharedSplashScreenInfo)
							.Concat(loadCommand);
				}

				/// <summary>
				/// Each call builds a fresh composite, so different Create calls never share a
				/// list.
				/// </summary>
				public CompositeSplashScreenContext Create(SplashScreenInfo info) {
						return new CompositeSplashScreenContext()
							.Concat(info);
				}

				public CompositeSplashScreenContext CreateDefault() {
						return Create(SharedSplashScreenInfo);
				}

				/// <summary>
				/// Ordered list of typed contexts. Each Concat appends one and returns the same
				/// instance, so calls chain.
				/// </summary>
				public class CompositeSplashScreenContext : IEnumerable<ISplashScreenContext> {
						readonly IList<ISplashScreenContext> _contexts = new List<ISplashScreenContext>();

						public CompositeSplashScreenContext Concat(bool enableAnimation) {
								_contexts.Add(new BoolSplashScreenContext(enableAnimation));
								return this;
						}


						public CompositeSplashScreenContext Concat(int stateID) {
								_contexts.Add(new IntSplashScreenContext(stateID));
								return this;
						}

						public CompositeSplashScreenContext Concat(float progress) {
								_contexts.Add(new FloatSplashScreenContext(progress));
								return this;
						}

						public CompositeSplashScreenContext Concat(GameMode gameMode) {
								_contexts.Add(new GameModeSplashScreenContext(gameMode));
								return this;
						}

						public CompositeSplashScreenContext Concat(SplashScreen.OnLoadCommand loadCommand) {
								_contexts.Add(new CommandSplashScreenContext(loadCommand));
								return this;
						}

						public CompositeSplashScreenContext Concat(SplashScreenInfo info) {
								_contexts.Add(new InfoSplashScreenContext(info));
								return this;
						}

						public IEnumerator<ISplashScreenContext> GetEnumerator() {
								return _contexts.GetEnumerator();
						}

						System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
								return _contexts.GetEnumerator();
						}
				}
		}

		/// <summary>
		/// Base for a single typed value. In OnMatch each subclass passes itself to the matcher, so
		/// overload resolution picks the matcher method for its exact value type.
		/// </summary>
		public abstract class SplashScreenContext<T> : ISplashScreenContext<T> {

				protected SplashScreenContext(T value) {
						Value = value;
				}

				public T Value { get; private set; }

				public abstract void OnMatch(SplashScreenContextMatcher contextMatcher);
		}

		public class BoolSplashScreenContext : SplashScreenContext<bool> {
				public BoolSplashScreenContext(bool value) : base(value) { }

				/// <summary>
				/// Resolves to the matcher's SplashScreenContext&lt;bool&gt; overload, which C#
				/// prefers over the generic one; the subclasses below do the same for their own
				/// types.
				/// </summary>
				public override void OnMatch(SplashScreenContextMatcher contextMatcher) {
						contextMatcher.OnMatch(this);
				}
		}

		public class IntSplashScreenContext : SplashScreenContext<int> {
				public IntSplashScreenContext(int value) : base(value) { }

				public override void OnMatch(SplashScreenContextMatcher contextMatcher) {
						contextMatcher.OnMatch(this);
				}
		}

		public class FloatSplashScreenContext : SplashScreenContext<float> {
				public FloatSplashScreenContext(float value) : base(value) { }

				public override void OnMatch(SplashScreenContextMatcher contextMatcher) {
						contextMatcher.OnMatch(this);
				}
		}

		public class CommandSplashScreenContext : SplashScreenContext<SplashScreen.OnLoadCommand> {
				public CommandSplashScreenContext(SplashScreen.OnLoadCommand value) : base(value) { }

				public override void OnMatch(SplashScreenContextMatcher contextMatcher) {
						contextMatcher.OnMatch(this);
				}
		}

		public class InfoSplashScreenContext : SplashScreenContext<SplashScreenInfo> {
				public InfoSplashScreenContext(SplashScreenInfo value) : base(value) { }

				public override void OnMatch(SplashScreenContextMatcher contextMatcher) {
						contextMatcher.OnMatch(this);
				}
		}

		/// <summary>
		/// One static instance serves every match. Match resets it and starts a new chain, so a
		/// Match started before a chain ends resets the one in progress.
		/// </summary>
		public class SplashScreenContextMatcher : ISplashScreenContextMatcher {
				private static readonly SplashScreenContextMatcher _matcher = new SplashScreenContextMatcher();

				private ISplashScreenContext _context;
				/// <summary>
				/// True once any handler has run; the remaining IsMatch calls in the chain then do
				/// nothing.
				/// </summary>
				private bool _matched;

				private System.Action<ISplashScreenContext> _onMatchDefault;
				private System.Action<SplashScreenContext<bool>> _onMatchBool;
				private System.Action<SplashScreenContext<int>> _onMatchInt;
				private System.Action<SplashScreenContext<float>> _onMatchFloat;
				private System.Action<SplashScreenContext<SplashScreen.OnLoadCommand>> _onMatchCommand;
				private System.Action<SplashScreenContext<SplashScreenInfo>> _onMathchInfo;

				public static ISplashScreenContextMatcher Match(ISplashScreenContext context) {
						return _matcher.Initialize(context);
				}

				/// <summary>
				/// Clears all handlers and the matched flag so nothing from the previous chain
				/// fires.
				/// </summary>
				private ISplashScreenContextMatcher Initialize(ISplashScreenContext context) {
						_onMatchDefault = null;
						_onMatchBool = null;
						_onMatchInt = null;
						_onMatchFloat = null;
						_onMatchCommand = null;
						_onMathchInfo = null;
						_matched = false;
						_context = context;
						return this;
				}

				/// <summary>
				/// Reached only by contexts whose value type has no specific overload below, and
				/// these go to the default handler. The Bool, Int, Float, Command and Info contexts
				/// pick their typed overloads instead, so a default handler never fires for them.
				/// </summary>
				public void OnMatch<T>(SplashScreenContext<T> context) {
						OnMatch<ISplashScreenContext>(context, _onMatchDefault);
				}

				public void OnMatch(SplashScreenContext<bool> context) {
						OnMatch(context, _onMatchBool);
				}

				public void OnMatch(SplashScreenContext<int> context) {
						OnMatch(context, _onMatchInt);
				}

				public void OnMatch(SplashScreenContext<float> context) {
						OnMatch(context, _onMatchFloat);
				}

				public void OnMatch(SplashScreenContext<SplashScreen.OnLoadCommand> context) {
						OnMatch(context, _onMatchCommand);
				}

				public void OnMatch(SplashScreenContext<SplashScreenInfo> context) {
						OnMatch(context, _onMathchInfo);
				}

				/// <summary>
				/// On a bool context, Match(ctx).IsMatch((SplashScreenContext&lt;int&gt; c) =&gt;
				/// ...).IsMatch((ISplashScreenContext c) =&gt; ...) runs neither handler. On an int
				/// context the first handler runs and the second is skipped.
				/// </summary>
				public ISplashScreenContextMatcher IsMatch(System.Action<ISplashScreenContext> onMatchDefault) {
						return IsMatch(onMatchDefault, ref _onMatchDefault);
				}

				public ISplashScreenContextMatcher IsMatch(System.Action<SplashScreenContext<bool>> onMatchBool) {
						return IsMatch(onMatchBool, ref _onMatchBool);
				}

				public ISplashScreenContextMatcher IsMatch(System.Action<SplashScreenContext<int>> onMatchInt) {
						return IsMatch(onMatchInt, ref _onMatchInt);
				}

				public ISplashScreenContextMatcher IsMatch(System.Action<SplashScreenContext<float>> onMatchFloat) {
						return IsMatch(onMatchFloat, ref _onMatchFloat);
				}

				public ISplashScreenContextMatcher IsMatch(System.Action<SplashScreenContext<SplashScreen.OnLoadCommand>> onMatchCommand) {
						return IsMatch(onMatchCommand, ref _onMatchCommand);
				}

				public ISplashScreenContextMatcher IsMatch(System.Action<SplashScreenContext<SplashScreenInfo>> onMatchInfo) {
						return IsMatch(onMatchInfo, ref _onMathchInfo);
				}

				/// <summary>
				/// A null handler means the current IsMatch asked for a different type, so the
				/// chain stays unmatched.
				/// </summary>
				private void OnMatch<T>(T context, System.Action<T> onMatch) {
						if (onMatch != null) {
								onMatch(context);
								_matched = true;
						}
				}

				/// <summary>
				/// Sets the handler field only for this dispatch, then clears it so a later IsMatch
				/// for another type cannot trigger it.
				/// </summary>
				private ISplashScreenContextMatcher IsMatch<T>(System.Action<T> onMatch, ref System.Action<T> onMatchInternal) {
						if (!_matched) {
								onMatchInternal = onMatch;
								_context.OnMatch(this);
								onMatchInternal = null;
						}

						return this;
				}
		}
}
