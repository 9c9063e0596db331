/*
 * Reacts to named events from MecanimEventBroadcaster by firing a configured trigger on its own
 * animators, or on its children's animators as well, and asks ActivityAnimationController to pause
 * those animators. Settings are looked up by event name in a map built in Awake, and events are
 * heard only while enabled. A positive ResumeActivityByTimer schedules a resume that Update sends
 * once GameTime passes it. Otherwise resuming waits for a call to ResumeDefaultActivities.
 */
namespace UI
{
    using Assets.Scripts.Common;

    using ServerSide.Time;

    using UnityEngine;

    using Yarx;
    using Yarx.Subjects;

    public class MecanimEventReceiver : MonoBehaviour
    {
        [SerializeField]
        private MecanimEventSettings[] _listeningEvents = new MecanimEventSettings[0];

        private CompositeDisposable _subscriptions;

        private Animator[] _animatorsIncludeChilds;
        private Animator[] _animator;

        private float? _resumeActivityTime;
        private bool _resumeWithChilds;

        private void Awake()
        {
            // This is empty if the object has no Animator of its own.
            this._animator = this.GetComponents<Animator>();
            // GetComponentsInChildren includes this object's own animators as well as those below
            // it.
            this._animatorsIncludeChilds = this.GetComponentsInChildren<Animator>();
            for (int i = 0; i < this._listeningEvents.Length; i++)
            {
                MecanimEventSettings mecanimEventSettings = this._listeningEvents[i];
                // When two entries share an event name, the later one wins.
                this._settingsByEventName[mecanimEventSettings.EventFromBroadcaster] = mecanimEventSettings;
            }
        }

        private void OnEnable()
        {
            this.DisposeSubscriptions();

            this._subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", this.OnEventReceived)
            };
        }

        private void OnEventReceived(string eventName, GameObject source)
        {
            if (!this._settingsByEventName.ContainsKey(eventName))
            {
                return;
            }

            MecanimEventSettings settings = this._settingsByEventName[eventName];
            Animator[] animators = settings.IncludeChildAnimators ? this._animatorsIncludeChilds : this._animator;

            if (animators != null)
            {
                for (int i = 0; i < animators.Length; i++)
                {
                    Animator animator = animators[i];
                    animator.SetTrigger(settings.AnimatorTrigger);
                }

                this.PauseActivities(animators);

                // Once any event since the last resume has involved children, the resume covers
                // children too.
                this._resumeWithChilds |= settings.IncludeChildAnimators;

                if (settings.ResumeActivityByTimer > 0)
                {
                    // Example: an event at game time 10 with a timer of 2.5 schedules the resume
                    // for 12.5. A later event replaces the scheduled time.
                    this._resumeActivityTime = GameTime.Time + settings.ResumeActivityByTimer;
                }
                else
                {
                    // A zero or negative timer cancels any pending timed resume.
                    this._resumeActivityTime = null;
                }
            }
        }

        private void OnDisable()
        {
            this.DisposeSubscriptions();
        }

        private void DisposeSubscriptions()
        {
            Utils.DisposeAndSetNull(ref this._subscriptions);
        }

        [System.Serializable]
        public class MecanimEventSettings
        {
            public string EventFromBroadcaster;
            public string AnimatorTrigger;
            public bool IncludeChildAnimators;
            public float ResumeActivityByTimer;
        }

        private readonly System.Collections.Generic.Dictionary<string, MecanimEventSettings> _settingsByEventName = new System.Collections.Generic.Dictionary<string, MecanimEventSettings>();

        public void PauseActivities(Animator[] animators)
        {
            CommandsStreams.Main.OnNext("ActivityAnimationController.Pause", animators);
        }

        public void ResumeDefaultActivities()
        {
            Animator[] animators = this._resumeWithChilds ? this._animatorsIncludeChilds : this._animator;
            CommandsStreams.Main.OnNext("ActivityAnimationController.Resume", animators);
            // Clearing the flag means the next resume covers children only if a later event asks
            // for them again.
            this._resumeWithChilds = false;
        }

        private void Update()
        {
            // Update does not run while the object is disabled, so a due resume waits until it is
            // enabled again.
            if (this._resumeActivityTime != null && GameTime.Time >= this._resumeActivityTime.Value)
            {
                this.ResumeDefaultActivities();
                this._resumeActivityTime = null;
            }
        }
    }
}
