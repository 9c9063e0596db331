/*
 * Tracks the one technology the user is studying and, once the game clock reaches its study time,
 * marks it complete and broadcasts its id. On Awake it asks the main command stream for the user
 * info. When that arrives, it picks the technology already in the Learning state and starts
 * listening for learning-start commands that carry a tech id. Setting StudyingTech moves the state
 * subscription to that technology, and any state other than Learning clears it again. Update
 * checks every frame and does nothing in the background, with an invalid date, or when nothing is
 * being studied.
 */
using System;

using Assets.Scripts.Common;
using ServerSide;
using ServerSide.UserInfoComponents;

using UnityEngine;

using Yarx;
using Yarx.Subjects;
using Technology = ServerData.Technology;

namespace BaseScene
{
    public class TechnologyLearnController : MonoBehaviour
    {
        /// <summary>
        /// Sent on the main stream, with the technology id as payload, when the tracked technology
        /// reaches ReadyForReceive.
        /// </summary>
        public const string EVENT_TECHNOLOGY_READY_FOR_RECIEVE = "TechnologyLearnController.EventTechnologyReadyForRecieve";

        private IDisposable _learnStartSubscription;
        private IDisposable _learningStateSubscription;

        private UserInfo _userInfo;
        private UserInfo.Technology _studyingTech;
        private UserInfo.Technology StudyingTech {
            get {
                return _studyingTech;
            }

            set {
                _studyingTech = value;

                // The old state subscription is disposed before the new one is made, so only one
                // technology's state is ever observed.
                Utils.Dispose(_learningStateSubscription);

                if (_studyingTech != null) {
                    var subscription = _studyingTech.State.Subscribe(OnStudingTechStateChanged);
                    // If Subscribe delivers the current state at once, the handler can reassign
                    // StudyingTech during the call. The subscription is kept only if the field
                    // still holds the technology just subscribed; otherwise it is disposed so no
                    // stale handler survives.
                    if (_studyingTech == value) {
                        _learningStateSubscription = subscription;
                    } else {
                        subscription.Dispose();
                    }
                }
            }
        }


        private void Awake()
        {
            CommandsStreams.Main.OnNext<Action<UserInfo>>("AuthServerBehaviour.getUserInfo", OnGetUserInfo);
        }

        private void OnGetUserInfo(UserInfo userInfo)
        {
            _userInfo = userInfo;
            // When no technology is in Learning, Find yields null and nothing is tracked until a
            // learning-start command arrives.
            StudyingTech = _userInfo.Technologies.Find((technology) => technology.State.CurrentValue == UserInfo.Technology.StateE.Learning);

            // This subscription is made only after _userInfo is set, because OnTechLearningStart
            // reads it.
            _learnStartSubscription = CommandsStreams.Main.Subscribe<int>("TechnologyInfoScreen.EventTechLearningStart", OnTechLearningStart);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _learnStartSubscription);
            Utils.DisposeAndSetNull(ref _learningStateSubscription);
        }

        private void Update()
        {
            var timeManager = TimeManager.Get();

            if (!AuthServerBehaviour.IsForeground() || !timeManager.IsValidDate.CurrentValue || StudyingTech == null) {
                return;
            }

            // Completion needs Now to be at or past StudyTime. For example, with StudyTime 12:00,
            // Now 11:59 waits and Now 12:00 completes.
            if (timeManager.Now < StudyingTech.StudyTime) {
                return;
            }

            // The storage-side state is completed first, because the next state change runs
            // OnStudingTechStateChanged, which broadcasts and then clears StudyingTech. Update
            // then returns early on the following frames.
            StudyingTech.StorageTech.LearningState.OnNext(Technology.LearningStateE.LearningComplete);
            StudyingTech.State.OnNext(UserInfo.Technology.StateE.ReadyForReceive);
        }

        private void OnTechLearningStart(int techId)
        {
            // An id that matches no technology sets StudyingTech to null and stops tracking.
            StudyingTech = _userInfo.Technologies.Find((technology) => technology.Id == techId);
        }

        private void OnStudingTechStateChanged(UserInfo.Technology.StateE state)
        {
            // The ready event is published before the second switch clears StudyingTech, since it
            // still needs StudyingTech.Id. Swapping the two would read Id from null.
            switch (state) {
                case UserInfo.Technology.StateE.ReadyForReceive: {
                    CommandsStreams.Main.OnNext(EVENT_TECHNOLOGY_READY_FOR_RECIEVE, StudyingTech.Id);

                    break;
                }
            }

            switch (state) {
                case UserInfo.Technology.StateE.Learning: {
                    break;
                }

                default: {
                    // Clearing goes through the setter, which disposes the very subscription that
                    // is delivering this callback.
                    StudyingTech = null;

                    break;
                }
            }
        }
    }
}
