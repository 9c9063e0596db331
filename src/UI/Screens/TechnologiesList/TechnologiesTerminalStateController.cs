/*
 * Drives the laboratory terminal's look from eight fixed visual states built once in the
 * constructor. Each TechnologiesTerminalState pairs the shared StateContext (animator, info text,
 * storage, background, borders) with its own StateInfo and one of two shared effect states,
 * default or research. Applying a state sets two animator parameters, may replace the info text,
 * shows and hides the icon and image objects, switches the lab effect, then moves the left edges
 * of background and borders. SetState remembers the last state applied and skips a repeat, so
 * callers can pass the same state again without redoing the work.
 */
using System;
using Assets.Scripts.ServerData;
using Common.LegacyAnimator;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.TechnologiesList
{
    public class TechnologiesTerminalStateController
    {
        /// <summary>
        /// Holds the scene references that every state writes to; one instance is shared by all
        /// eight states, so each Apply overwrites what the previous state set.
        /// </summary>
        [Serializable]
        public sealed class StateContext
        {
            public StateContext(LegacyAnimator animator, Text text, Storage storage, RectTransform background, RectTransform borders)
            {
                Animator = animator;
                InfoText = text;
                Storage = storage;
                Background = background;
                Borders = borders;
            }

            public LegacyAnimator Animator { get; private set; }
            public Text InfoText { get; private set; }
            public Storage Storage { get; private set; }
            public RectTransform Background { get; private set; }
            public RectTransform Borders { get; private set; }
        }

        /// <summary>
        /// Describes one visual state: the animator values, an optional localization key, the
        /// objects to show and hide, and the new left offsets for background and borders.
        /// </summary>
        public sealed class StateInfo
        {
            public StateInfo(int researchState, bool isNew, string infoTextLocalizationKey, GameObject[] objectsToEnable, GameObject[] objectsToDisable,
                                float backgroundOffset, float bordersOffset)
            {
                ResearchState = researchState;
                IsNew = isNew;
                InfoTextLocalizationKey = infoTextLocalizationKey;
                ObjectsToEnable = objectsToEnable;
                ObjectsToDisable = objectsToDisable;
                BackgroundOffset = backgroundOffset;
                BordersOffset = bordersOffset;
            }

            /// <summary>
            /// Sent to the animator's ResearchState integer; the constructor uses only 0, 1 and 2.
            /// </summary>
            public int ResearchState { get; private set; }

            public bool IsNew { get; private set; }

            /// <summary>
            /// A null or empty key leaves the info text as the previous state left it.
            /// </summary>
            public string InfoTextLocalizationKey { get; private set; }

            /// <summary>
            /// Either array may be null or hold null entries; both cases are skipped when applied.
            /// </summary>
            public GameObject[] ObjectsToEnable { get; private set; }

            public GameObject[] ObjectsToDisable { get; private set; }

            /// <summary>
            /// Becomes the x of Background.offsetMin; the y is kept as it is.
            /// </summary>
            public float BackgroundOffset { get; private set; }

            public float BordersOffset { get; private set; }
        }

        public sealed class CommonContext
        {
            public CommonContext(GameObject terminalIcon, GameObject terminalImage, TechnologyLabFxController labFxController)
            {
                TerminalIcon = terminalIcon;
                TerminalImage = terminalImage;
                LabFxController = labFxController;
            }

            public GameObject TerminalIcon { get; private set; }

            public GameObject TerminalImage { get; private set; }

            public TechnologyLabFxController LabFxController { get; private set; }
        }

        public interface ITechnologiesTerminalState
        {
            void Apply();
        }

        public interface ITerminalFxControllerState
        {
            void Apply();
        }

        public class TechnologiesTerminalState : ITechnologiesTerminalState
        {
            private readonly StateContext _context;
            private readonly StateInfo _info;
            private readonly ITerminalFxControllerState _fxControllerState;

            public TechnologiesTerminalState(StateContext context, StateInfo info, ITerminalFxControllerState fxControllerState)
            {
                _context = context;
                _info = info;
                _fxControllerState = fxControllerState;
            }

            public void Apply()
            {
                // Every state writes both parameters, so no animator value from the previous state
                // carries over.
                _context.Animator.SetInteger("ResearchState", _info.ResearchState);

                _context.Animator.SetBool("isNew", _info.IsNew);

                // Only states with a key replace the text, looked up through
                // GeneratorUtils.GetPhrase with the shared Storage.
                if (!string.IsNullOrEmpty(_info.InfoTextLocalizationKey))
                {
                    _context.InfoText.text = GeneratorUtils.GetPhrase(_context.Storage, _info.InfoTextLocalizationKey);
                }

                // Enabling runs before disabling, so an object listed in both arrays would end up
                // inactive.
                ToggleActiveState(_info.ObjectsToEnable, true);

                ToggleActiveState(_info.ObjectsToDisable, false);

                // Each state sets the lab effect explicitly, default or research, rather than
                // depending on what the previous state left.
                _fxControllerState.Apply();

                // Only offsetMin.x changes; for example ResearchComplete puts the background's
                // left edge at -0.16 and the borders' at -1.53, while ResearchInProcess uses 0.6
                // and -0.8.
                _context.Background.offsetMin = new Vector2(_info.BackgroundOffset, _context.Background.offsetMin.y);
                _context.Borders.offsetMin = new Vector2(_info.BordersOffset, _context.Borders.offsetMin.y);
            }

            /// <summary>
            /// Sets the active flag on each non-null object; a null array does nothing.
            /// </summary>
            private void ToggleActiveState(GameObject[] gameObjects, bool isActive)
            {
                if (gameObjects == null)
                {
                    return;
                }

                for (var i = 0; i < gameObjects.Length; i++)
                {
                    var go = gameObjects[i];
                    if (go != null)
                    {
                        go.SetActive(isActive);
                    }
                }
            }
        }

        private abstract class TerminalFxControllerState : ITerminalFxControllerState
        {
            protected TerminalFxControllerState(TechnologyLabFxController labFxController)
            {
                LabFxController = labFxController;
            }

            protected TechnologyLabFxController LabFxController { get; private set; }

            public abstract void Apply();
        }

        private sealed class DefaultTerminalFxControllerState : TerminalFxControllerState
        {
            public DefaultTerminalFxControllerState(TechnologyLabFxController labFxController) : base(labFxController)
            {
            }

            public override void Apply()
            {
                LabFxController.EnableDefaultEffect();
            }
        }

        private sealed class ResearchTerminalFxControllerState : TerminalFxControllerState
        {
            public ResearchTerminalFxControllerState(TechnologyLabFxController labFxController) : base(labFxController)
            {
            }

            public override void Apply()
            {
                LabFxController.EnableResearchEffect();
            }
        }

        /// <summary>
        /// Last state passed to SetState; it starts null, so the first SetState with a non-null
        /// state applies it.
        /// </summary>
        private ITechnologiesTerminalState _currentState;

        /// <summary>
        /// These eight states are created once in the constructor and compared by reference in
        /// SetState.
        /// </summary>
        public TechnologiesTerminalState ResearchComplete { get; private set; }

        public TechnologiesTerminalState ResearchInProcess { get; private set; }

        public TechnologiesTerminalState NewTechnologyAvailable { get; private set; }
        public TechnologiesTerminalState DiscountAvailable { get; private set; }

        public TechnologiesTerminalState EnoughResources { get; private set; }

        public TechnologiesTerminalState NotEnoughResources { get; private set; }

        public TechnologiesTerminalState NoAvailableTechnologies { get; private set; }

        public TechnologiesTerminalState ResearchedAll { get; private set; }

        public TechnologiesTerminalStateController(StateContext context, CommonContext commonContext)
        {
            var terminalIcon = commonContext.TerminalIcon;
            var terminalImage = commonContext.TerminalImage;
            var labFxController = commonContext.LabFxController;
            // One instance of each effect state is shared by all states that use it:
            // ResearchComplete, ResearchInProcess, EnoughResources and NotEnoughResources take the
            // research effect, the other four take the default effect.
            var defaultTerminalFxControllerState = new DefaultTerminalFxControllerState(labFxController);
            var researchTerminalFxControllerState = new ResearchTerminalFxControllerState(labFxController);
            // Shows both icon and image with the new flag set and the completion text; nothing is
            // hidden.
            ResearchComplete = new TechnologiesTerminalState(context,
                new StateInfo(1, true, "LabResearchComplete", new[]
                {
                    terminalIcon, terminalImage
                }, null, -0.16f, -1.53f), researchTerminalFxControllerState);
            // Image on, icon off, no text change, with the same offsets as the resource states.
            ResearchInProcess = new TechnologiesTerminalState(context,
                new StateInfo(1, false, string.Empty, new[]
                {
                    terminalImage
                }, new[]
                {
                    terminalIcon
                }, 0.6f, -0.8f), researchTerminalFxControllerState);
            // NewTechnologyAvailable and DiscountAvailable differ only in their text key: icon on,
            // image off, default effect.
            NewTechnologyAvailable = new TechnologiesTerminalState(context,
                new StateInfo(1, true, "LabResearchNewTech", new[]
                {
                    terminalIcon
                }, new[]
                {
                    terminalImage
                }, -0.16f, -1.53f), defaultTerminalFxControllerState);
            DiscountAvailable = new TechnologiesTerminalState(context,
                new StateInfo(1, true, "LabResearchSaleTech", new[]
                {
                    terminalIcon
                }, new[]
                {
                    terminalImage
                }, -0.16f, -1.53f), defaultTerminalFxControllerState);
            // ResearchState 2; EnoughResources and NotEnoughResources differ only in the isNew
            // flag.
            EnoughResources = new TechnologiesTerminalState(context,
                new StateInfo(2, true, string.Empty, new[]
                {
                    terminalImage
                }, new[]
                {
                    terminalIcon
                }, 0.6f, -0.8f), researchTerminalFxControllerState);
            NotEnoughResources = new TechnologiesTerminalState(context,
                new StateInfo(2, false, string.Empty, new[]
                {
                    terminalImage
                }, new[]
                {
                    terminalIcon
                }, 0.6f, -0.8f), researchTerminalFxControllerState);
            NoAvailableTechnologies = new TechnologiesTerminalState(context,
                new StateInfo(1, false, "LabResearchTechAvailable", null, new[]
                {
                    terminalIcon, terminalImage
                }, 0.6f, -0.8f), defaultTerminalFxControllerState);
            // The only state with ResearchState 0; it hides both objects and leaves the text
            // unchanged.
            ResearchedAll = new TechnologiesTerminalState(context,
                new StateInfo(0, false, string.Empty, null, new[]
                {
                    terminalIcon, terminalImage
                }, 0.6f, -0.8f), defaultTerminalFxControllerState);
        }

        /// <summary>
        /// The comparison is by reference, so passing the current state again does nothing; to
        /// re-run Apply for the same state, another state must be set in between.
        /// </summary>
        public void SetState(ITechnologiesTerminalState state)
        {
            if (_currentState != state)
            {
                _currentState = state;
                _currentState.Apply();
            }
        }
    }
}
