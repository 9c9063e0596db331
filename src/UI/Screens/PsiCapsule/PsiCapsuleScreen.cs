/*
 * Lists the psi capsules the user may open and lets them filter the list by fraction.
 * InitWithContext subscribes to tab, item and unit-navigation events, builds one tab button per
 * fraction that has at least one allowed capsule, shows every allowed capsule, and opens a capsule
 * that is ready to upgrade if one is found. The filtered capsule list in _list is shared with the
 * unit screen, which sends next/previous requests back here. This screen then replies with an
 * update-context event that carries the new current capsule. Subscriptions live from
 * InitWithContext until OnDisable, so InitWithContext has to run again each time the screen is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using BaseScene;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using UIExtension.Controllers;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.PsiCapsule
{
    using PsiCapsule = ServerData.PsiCapsule;

    [UiScreen(Type = ScreenType.PsiCapsuleScreen)]
    public class PsiCapsuleScreen : VirtualList, IInitWithContext
    {
        [SerializeField] private Animator _allFractionsButtonAnimator;
        [SerializeField] private ContainerManager _fractionsButtons;
        
        /// <summary>
        /// Created in InitWithContext and disposed in OnDisable, so events are handled only while
        /// the screen is up.
        /// </summary>
        private Yarx.CompositeDisposable _subscriptions;
        private Storage _storage;
        private UserInfo _userInfo;
        /// <summary>
        /// The capsules currently shown, in Order; rebuilt on every filter change and passed to the
        /// unit screen as its navigation list.
        /// </summary>
        private List<PsiCapsule> _list;
        private PsiCapsule _currentCapsule;
        
        protected override void OnDisable()
        {
            base.OnDisable();
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void InitWithContext(object context)
        {
            _subscriptions = new Yarx.CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Fractions>("FractionTabButton.EVENT_FRACTION_SELECT", OnEventFractionSelect));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<PsiCapsule>("PsiCapsuleItem.EventPsiCapsuleClick", OnEventPsiCapsuleClick));
            _subscriptions.Add(CommandsStreams.Main.Subscribe(PsiCapsuleUnitScreen.EVENT_NEXT_UNIT_CLICK, OnEventNextUnitClick));
            _subscriptions.Add(CommandsStreams.Main.Subscribe(PsiCapsuleUnitScreen.EVENT_PREV_UNIT_CLICK, OnEventPrevUnitClick));

            _storage = Storage.GetStorage();
            _userInfo = UserInfo.GetUserInfo();
            
            _fractionsButtons.Clear();
            // Fractions with no allowed capsule get no tab, and tabs are sorted by the fraction's
            // Order.
            _fractionsButtons.FillWithItems(_storage.Fractions.Values.Where(HasOneOrMoreAllowedCapsule).ToList().OrderBy(fractions => fractions.Order),
                (fraction, go) =>
                {
                    var fractionTabButton = go.GetComponent<FractionTabButton>();
                    fractionTabButton.Init(fraction);
                });

            // Starts on the all-fractions view, which also marks the all button as pressed and
            // deselects every fraction tab.
            ShowUnitsWithFraction(null);

            PsiCapsule capsule = null;
            // If a capsule is ready to upgrade, its unit screen opens at once, on top of the list.
            if (PsiCapsuleHelper.TryFindReadyToUpgradeCapsule(ref capsule))
            {
                OnEventPsiCapsuleClick(capsule);
            }
        }

        private bool HasOneOrMoreAllowedCapsule(Fractions fraction)
        {
            // The keys of the psi capsule statistics are the unit ids the user already has
            // statistics for, matched against capsule.Unit.Id below.
            var botIds = _userInfo.Statistics.PsiCapsuleStatistics.Keys.ToList();
            var allowedPsiCapsules = GetAllowedPsiCapsules(fraction, botIds);
            return allowedPsiCapsules.Count > 0;
        }

        private void OnEventNextUnitClick()
        {
            // Steps within the current filtered list, and the unit screen redraws from the
            // update-context event with the same list.
            _currentCapsule = _list.FindNext(_currentCapsule);
            CommandsStreams.Main.OnNext(PsiCapsuleUnitScreen.EVENT_UPDATE_CONTEXT, Utils.WrapToContext(_currentCapsule, _list));
        }

        private void OnEventPrevUnitClick()
        {
            _currentCapsule = _list.FindPrev(_currentCapsule);
            CommandsStreams.Main.OnNext(PsiCapsuleUnitScreen.EVENT_UPDATE_CONTEXT, Utils.WrapToContext(_currentCapsule, _list));
        }

        private void OnEventPsiCapsuleClick(PsiCapsule psiCapsule)
        {
            _currentCapsule = psiCapsule;
            UIManager.OpenScreen(ScreenType.PsiCapsuleUnit, Utils.WrapToContext(_currentCapsule, _list), false);
        }

        private void ShowUnitsWithFraction(Fractions fraction)
        {
            // The all button's pressed look is on only when no fraction filter is set.
            _allFractionsButtonAnimator.SetBool("isPressed", fraction == null);

            if (fraction == null)
            {
                foreach (var buttonGO in _fractionsButtons.Objects)
                {
                    buttonGO.GetComponent<FractionTabButton>().Deselect();
                }
            }
            
            var botIds = _userInfo.Statistics.PsiCapsuleStatistics.Keys.ToList();
            _list = GetAllowedPsiCapsules(fraction, botIds);
            // Replacing the adapter redraws the virtual list from the new _list.
            SetAdapter(new CapsuleUnitAdapter(_list));
        }

        private List<PsiCapsule> GetAllowedPsiCapsules(Fractions fraction, List<int> botIds)
        {
            // Capsules are sorted by Order before filtering, so _list keeps that order for display
            // and navigation.
            return _storage.PsiCapsules.Values
                .OrderBy(psiCapsule => psiCapsule.Order)
                .ToList()
                .FindAll(capsule =>
                {
                    // A null fraction means no filter, so every fraction passes.
                    var fractionAllowed = fraction == null || fraction.Id == capsule.Unit.Fraction.Id;
                    var canFill = _userInfo.HasUiFeature(UserInfo.UiFeature.FillPsiCapsule);
                    var botAlreadyFighted = botIds.Contains(capsule.Unit.Id);
                    
                    // A capsule is allowed if the user has the FillPsiCapsule UI feature or
                    // already has statistics for its unit. For example, without the feature and
                    // with statistics keys {5}, a capsule for unit 5 is kept and one for unit 7 is
                    // dropped.
                    var isBotAllowed = canFill || botAlreadyFighted;
                    return isBotAllowed && fractionAllowed;
                });
        }

        [UsedImplicitly]
        public void OnAllFractionsSelect()
        {
            var hasPressedAll = _allFractionsButtonAnimator.GetBool("isPressed");
            // The tab-switch sound plays only when the view actually changes from a fraction
            // filter to all; the list is rebuilt either way.
            if (!hasPressedAll)
            {
                CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.PsiCapsuleTabSwitch);
            }
            
            ShowUnitsWithFraction(null);
        }
        
        private void OnEventFractionSelect(Fractions fraction)
        {
            ShowUnitsWithFraction(fraction);
        }

        protected override void UpdateItem(GameObject go, object data)
        {
            var item = go.GetComponent<PsiCapsuleItem>();
            // The data comes from the adapter's list, and an item that is not a PsiCapsule reaches
            // Init as null.
            item.Init(data as PsiCapsule);
        }
    }
}
