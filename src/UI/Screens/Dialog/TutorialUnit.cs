/*
 * Marks a scene object as a tutorial target with an identifier, an optional target transform, a
 * scale and a globe-camera flag. Each live unit subscribes in Awake to EVENT_GET_TUTORIAL_UNIT and
 * answers with itself. The static helpers find units by publishing a callback on that event and
 * collecting whatever answers synchronously. FindUnit sends the two mine identifiers to a
 * nearest-to-selected-globe-point search and otherwise returns the first unit with a matching
 * identifier. OnDestroy disposes the subscription, so destroyed units stop answering.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UI.Screens.BaseMission;
using UI.Screens.Story;
using UnityEngine;
using Yarx;

namespace UI.Screens.Dialog
{
    [DisallowMultipleComponent]
    public class TutorialUnit : MonoBehaviour, IHaveIdentifier
    {
        public const string EVENT_GET_TUTORIAL_UNIT = "TutorialUnit.EventGetTutorialUnit";

        [SerializeField] private string _identifier;
        [SerializeField] private Transform _target;
        [SerializeField] private bool _useGlobeCamera;

        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Read by the highlight wrapper, which treats 0 as 1.
        /// </summary>
        public float Scale = 1.0f;

        public string Identifier
        {
            get { return _identifier; }
            set { _identifier = value; }
        }

        public Transform Target
        {
            get { return _target; }
        }

        public bool UseGlobeCamera
        {
            get { return _useGlobeCamera; }
        }

        private void Awake()
        {
            _subscriptions = new CompositeDisposable();

            // Subscribing in Awake means even inactive-but-awoken units answer queries until they
            // are destroyed.
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<TutorialUnit>>(EVENT_GET_TUTORIAL_UNIT, OnGetTutorialUnit));
        }

        private void OnGetTutorialUnit(Action<TutorialUnit> callback)
        {
            callback(this);
        }

        public void OnClick()
        {
            // Publishes the same click event the highlight wrapper sends, keyed by Identifier.
            CommandsStreams.Main.OnNext("StoryController.EventClickUnitWithId", Identifier);
        }

        /// <summary>
        /// Returns an empty list when no unit answers. The order follows the order in which the
        /// subscribers are called.
        /// </summary>
        public static List<TutorialUnit> GetAllTutorialUnits()
        {
            var units = new List<TutorialUnit>();

            CommandsStreams.Main.OnNext<Action<TutorialUnit>>(EVENT_GET_TUTORIAL_UNIT, locker =>
            {
                units.Add(locker);
            });

            return units;
        }

        public static TutorialUnit FindUnit(string identifier)
        {
            // Built on every call. An identifier missing from this table falls back to the first
            // unit whose Identifier matches, or null.
            var uniqueIdentifiersActions = new Dictionary<string, Func<string, TutorialUnit>>
            {
                {"MinePoint", FindNearestMineUnit},
                {"BuildableMinePoint", FindNearestMineUnit}
            };
            return uniqueIdentifiersActions.ContainsKey(identifier)
                ? uniqueIdentifiersActions[identifier](identifier)
                : GetAllTutorialUnits().Find(unit => unit.Identifier == identifier);
        }

        private static TutorialUnit FindNearestMineUnit(string identifier)
        {
            GlobePoint selectedGlobePoint = null;
            // The selected globe point arrives through a callback, and the search returns null
            // when nothing answers.
            CommandsStreams.Main.OnNext<Action<GlobePoint>>("GlobeUIController.getSelectGlobePoint", point =>
                {
                    selectedGlobePoint = point;
                });

            if (null == selectedGlobePoint)
            {
                return null;
            }

            TutorialUnit result = null;
            var minDistance = float.MaxValue;
            CommandsStreams.Main.OnNext<Action<TutorialUnit>>(EVENT_GET_TUTORIAL_UNIT, unit =>
            {
                    if (unit.Identifier != identifier)
                    {
                        return;
                    }

                    var point = unit.GetComponent<GlobePoint>();
                    if (null == point)
                    {
                        return;
                    }

                    // Among units with this identifier that also have a GlobePoint, the one with
                    // the smallest distance between Rotation vectors wins. Because the comparison
                    // is strict, a later unit at an equal distance replaces the earlier one.
                    var distance = Vector2.Distance(point.Rotation, selectedGlobePoint.Rotation);
                    if (distance > minDistance)
                    {
                        return;
                    }

                    minDistance = distance;
                    result = unit;
                }
            );

            return result;
        }

        private void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
