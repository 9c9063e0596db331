/*
 * Runs a bot's companion ability alongside its action planner. Start chooses the ability on first
 * use, pauses the planner through a start callback and begins the ability. FixedUpdate then ticks
 * the ability until its BeginInvoke duration runs out, and StopAbility finishes it with LastInvoke
 * and Reset.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Network.AI;
using ServerData;
using UI.Screens.Common;

using Bot = Network.AI.Bot;
namespace Network.Client.AllyAbilities
{
	public class AllyAbilitiesManager
    {
        private readonly Bot _bot;
	    private BaseAllyAbility _ability;
        private float _timer;
	    private Action _onStart;

        public AllyAbilitiesManager(Bot bot)
        {
            _bot = bot;
        }

	    public void Start(object context, ActionsPlanner actionsPlanner)
	    {
		    SetAbility(context, actionsPlanner);
            _onStart.SafeInvoke();
            Run();
	    }

	    void SetAbility
            (object context, ActionsPlanner actionsPlanner)
	    {
		    // The ability is chosen only once. Later Start calls reuse it and ignore the context
		    // and planner passed in.
		    if (_ability != null)
			    return;
		    var companions = _bot.StorageUnit.Storage.Items.Where(item => item.Value.IsCompanion());
		    // Finds the companion item whose companion bot id matches this bot's description id.
		    var activeItem = companions.FirstOrDefault(a => a.Value.TypeAsCompanion().Bot.Id == _bot.Description.Id).Value;
		    var characteristics = activeItem.TypeAsCompanion();
		    switch (characteristics.AbilityTypesType)
            {
                // Shot and grenade abilities break the planner's last action with AbilityInvoke,
                // stop the planner, and receive actionsPlanner.Start as a callback.
                case Item.Companion.AbilityTypesE.Shots:
				    _onStart = () =>
				    {
					    actionsPlanner.BreakLastAction(BreakReason.AbilityInvoke, true);
					    actionsPlanner.Stop();
                    };
				    _ability = new ShotsAllyAbility(context, characteristics, _bot, actionsPlanner.Start);
                    break;
                case Item.Companion.AbilityTypesE.Grenades:
				    _onStart = () =>
				    {
					    actionsPlanner.BreakLastAction(BreakReason.AbilityInvoke, true);
					    actionsPlanner.Stop();
                    };
                    _ability = new GrenadesAllyAbility(context, characteristics, _bot, actionsPlanner.Start);
                    break;
                case Item.Companion.AbilityTypesE.Effect:
                    // Effect abilities stop only the current action and are built with a null
                    // second argument.
                    _onStart = actionsPlanner.StopCurrentAction;
                    _ability = new EffectsAllyAbility(characteristics, null);
                    break;
            }
        }

	    internal void FixedUpdate()
		{
			if (_ability == null || !_ability.Active || _timer <= 0f)
				return;

			// The timer is reduced before Invoke, so the tick that runs it out still invokes the
			// ability once before it stops.
			_timer -= ServerSide.Time.GameTime.DeltaTime;

			_ability.Invoke(_bot);

			StopIfTimeEnd();
		}
		private void Run()
		{
			if (_ability.Active)
				return;

			_bot.GetStatistics().AbilitiesUseCount++;
			_ability.Active = true;
			// BeginInvoke returns the time, in game-time seconds, that FixedUpdate counts down.
			_timer = _ability.BeginInvoke(_bot);

            // A zero or negative duration runs the ability in a single step. Active is not cleared
            // here, and FixedUpdate skips the ability because the timer is not positive.
            if (_timer <= 0)
            {
                _ability.Invoke(_bot);
                _ability.LastInvoke(_bot);
            }
        }

	    public bool IsActive()
	    {
		    return _ability != null && _ability.Active;
	    }

	    private void StopIfTimeEnd()
		{
			if (_timer <= 0f)
				StopAbility();
		}

		public void StopAbility()
		{
			if (!_ability.Active) 
				return;
			
			_ability.LastInvoke(_bot);
			_ability.Reset();
		}

		public void OnAnimatorEvent(string name)
		{
			// Animator events reach the ability only while it is active.
			if (_ability != null && _ability.Active)
			    _ability.OnAnimatorEvent(_bot, name);
		}
    }
}
