/*
 * Base for ally abilities. It holds the animator parameter names, an active flag and a finish
 * callback, and its virtual hooks do nothing by default (BeginInvoke returns 0 here). LastInvoke
 * runs the subclass cleanup in Last first and only then notifies the callback, so the state is
 * already restored when the callback runs.
 */
using UI.Screens.Common;

namespace Network.Client.AllyAbilities
{
    public abstract class BaseAllyAbility
    {
        protected const string IS_ABILITY_SPECIAL_BOOL = "isAbilitySpecial";
        protected const string ABILITY_START_TRIGGER = "AbilityStart";

        private readonly System.Action _onFinish;
        
        public enum AbilityState { NonActive, Active }
        private AbilityState _state;
        
        protected BaseAllyAbility(System.Action callback)
        {
            _onFinish = callback;
        }

        public bool Active
        {
            get => _state == AbilityState.Active;
            set => _state = value ? AbilityState.Active : AbilityState.NonActive;
        }

        public virtual float BeginInvoke(AI.Bot bot) { return 0f; }
        public virtual void Invoke(AI.Bot bot) { }
        protected virtual void Last(AI.Bot bot) { }
        public virtual void OnAnimatorEvent(AI.Bot bot, string name) { }
        public void LastInvoke(AI.Bot bot)
        {
            Last(bot);
            
            _onFinish.SafeInvoke();
        }
        
        /// <summary>
        /// Reset only clears the active state. The finish callback is kept.
        /// </summary>
        public virtual void Reset()
        {
            _state = AbilityState.NonActive;
        }
    }
}
