/*
 * Shows one technology benefit: its description text plus an animator Type chosen from the profit
 * type, and passes an animation event on to an optional callback.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using ServerData;

namespace UI.Screens.TechnologiesList
{
    public class TechnologyBenefit : MonoBehaviour
    {
        public Text Text;

        [UsedImplicitly]
        [SerializeField]
        private Animator _animator;

        private int _animatorState;
        private Action _openNext;

        /// <summary>
        /// Groups the profit types into four animator values, for example Drone, Building and Item
        /// all give 1; a type missing from this map makes Initialize throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<Technology.ProfitType, int> BenefitAnimatorStateByType =
            new Dictionary<Technology.ProfitType, int>
            {
                {Technology.ProfitType.Technology, 0},
                {Technology.ProfitType.Drone, 1},
                {Technology.ProfitType.Building, 1},
                {Technology.ProfitType.Item, 1},
                {Technology.ProfitType.Mine, 2},
                {Technology.ProfitType.Skill, 2},
                {Technology.ProfitType.NewUserLevelTechnology, 3}
            };

        public void Initialize(string profitDescription, Technology.ProfitType profitType, Action openNext = null)
        {
            _openNext = openNext;
            // The value is kept so that OnEnable can send it again later.
            _animatorState = BenefitAnimatorStateByType[profitType];
            Text.text = profitDescription;
            _animator.SetInteger("Type", _animatorState);
        }

        // Animator event. Don't delete.
        // ReSharper disable once UnusedParameter.Local
        public void EventHandler(string mecanimParameter)
        {
            // The string argument is ignored; the event only runs the callback given to
            // Initialize, if there is one.
            if (_openNext != null)
                _openNext();
        }

        private void OnEnable()
        {
            // Sends the stored Type again each time the object is enabled; before Initialize the
            // value is 0.
            _animator.SetInteger("Type", _animatorState);
        }
    }
}
