using Assets.Scripts.Common;
using ServerSide;
using ServerSide.UserInfoComponents;
using System;
using System.Linq;
using UI.Screens.KnowledgeDatabase;
using UI.Screens.Mail;
using Yarx;
using Yarx.Subjects;

namespace UI.Notifications
{
    /// <summary>
    /// Badge state for the HQ scene: Veronica dialog, unread mail, knowledge base records and offer
    /// discounts.
    /// </summary>
    public class HqNotificationDependency : INotificationDependency
    {
        public const string EVENT_GET_STATE = "HqNotificationDependency.EVENT_GET_STATE";

        public class HqState
        {
            public readonly UnityBehavior<bool> HasVeronicaDialog = new UnityBehavior<bool>(false);
            public readonly UnityBehavior<bool> HasUnreadLetters = new UnityBehavior<bool>(false);
            public readonly UnityBehavior<bool> HasOffersDiscount = new UnityBehavior<bool>(false);
            public readonly UnityBehavior<bool> HasNewKnowledgeDatabaseRecords = new UnityBehavior<bool>(false);

            /// <summary>
            /// Offer discounts are tracked but never light the badge.
            /// </summary>
            public bool IsActive()
            {
                return HasVeronicaDialog.CurrentValue || HasUnreadLetters.CurrentValue || HasNewKnowledgeDatabaseRecords.CurrentValue;
            }
        }

        private UserInfo _userInfo;
        private CompositeDisposable _subscriptions;
        private readonly HqState _state = new HqState();
        private readonly KnowledgeDatabaseNotificationManager _knowledgeDatabaseNotificationManager = new KnowledgeDatabaseNotificationManager();

        public bool IsActive()
        {
            return _state.IsActive();
        }

        /// <summary>
        /// The Veronica dialog comes before mail for the camera; knowledge records give no camera
        /// target.
        /// </summary>
        public FeaturesNotificationsController.PriorityEntry GetCameraPriorityItem()
        {
            if (_state.HasVeronicaDialog.CurrentValue) return FeaturesNotificationsController.PriorityEntry.HqVeronicaDialog;

            if (_state.HasUnreadLetters.CurrentValue) return FeaturesNotificationsController.PriorityEntry.HqMail;

            return FeaturesNotificationsController.PriorityEntry.None;
        }

        /// <summary>
        /// Here unread mail ignores the letter end date and local mail storage, unlike
        /// OnLettersChange, so the two can disagree until the next letter event.
        /// </summary>
        public void Refresh()
        {
            _state.HasVeronicaDialog.OnNext(_userInfo.InteraceLockerState.IsItemUnlocked(InterfaceLockersState.UnlockableItems.VeronicaTask));
            var hasUnreadLetters = _userInfo.Letters.Any(letter => !letter.IsRead.CurrentValue) ||
                                   StaticLettersManager.HasUnreadLetters();
            _state.HasUnreadLetters.OnNext(hasUnreadLetters);
            _state.HasNewKnowledgeDatabaseRecords.OnNext(_knowledgeDatabaseNotificationManager.HasNewItems());
            _state.HasOffersDiscount.OnNext(_userInfo.SpecialOffers.Offers.Any(info => info.IsDiscountActive && info.Status.CurrentValue != ServerSide.UserInfoComponents.SpecialOfferInfo.StatusType.Rewarded));
        }

        public void SubscribeForRelatedItems()
        {
            _userInfo = UserInfo.GetUserInfo();
            _subscriptions = new CompositeDisposable();
            _subscriptions
                .Add(CommandsStreams.Main.Subscribe<Action<HqState>>(EVENT_GET_STATE, OnEventGetState));
            // The command and null list are placeholders; OnLettersChange ignores both and rescans
            // every source.
            _subscriptions.Add(CommandsStreams.Main.Subscribe("LocalMailStorage.EventChanged", () => OnLettersChange(ReactiveListCommand.Clear, null)));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<InterfaceLockersState.UnlockableItems, bool>("InterfaceLockersState.EventStateChenged", OnInterfaceLockersStateChanged));
            _subscriptions.Add(_userInfo.Letters.Subscribe(OnLettersChange));
            // A daily bonus update also triggers a mail rescan.
            _subscriptions.Add(_userInfo.PremiumInfo.DailyBonusUpdate.Subscribe(time => OnLettersChange(ReactiveListCommand.Add, null)));
            _subscriptions.Add(_userInfo.SpecialOffers.Offers.Subscribe(OnOffersUpdated));
            _subscriptions.Add(_userInfo.KnowledgeBaseItems.Subscribe(OnKnowledgeBaseItemsUpdated));

            Refresh();
        }

        private void OnKnowledgeBaseItemsUpdated(ReactiveListCommand reactiveListCommand,
                                                 KnowledgeBaseItemInfo[] knowledgeBaseItemInfos)
        {
            _state.HasNewKnowledgeDatabaseRecords.OnNext(_knowledgeDatabaseNotificationManager.HasNewItems());
            CommandsStreams.Main.OnNext(FeaturesNotificationsController.EVENT_STATE_UPDATE);
        }

        private void OnEventGetState(Action<HqState> callback)
        {
            callback(_state);
        }

        private void OnInterfaceLockersStateChanged(InterfaceLockersState.UnlockableItems item, bool unlocked)
        {
            // Only a GorgonaTask change leads to a re-check, and the value re-read is the
            // VeronicaTask lock.
            if (item != InterfaceLockersState.UnlockableItems.GorgonaTask) return;
            _state.HasVeronicaDialog.OnNext(_userInfo.InteraceLockerState.IsItemUnlocked(InterfaceLockersState.UnlockableItems.VeronicaTask));
            CommandsStreams.Main.OnNext(FeaturesNotificationsController.EVENT_STATE_UPDATE);
        }

        private void OnLettersChange(ReactiveListCommand listCommand, Letter[] letters)
        {
            // A letter counts only while unread and before its DateEnd, so expired letters no
            // longer light the badge.
            Func<Letter, bool> isReadCondition = letter => !letter.IsRead.CurrentValue && ServerSide.UserInfoComponents.TimeManager.Get().Now < letter.DateEnd;
            var hasUnreadLetters = _userInfo.Letters.Any(isReadCondition) ||
                                   LocalMailStorage.GetLetters().Any(isReadCondition) || StaticLettersManager.HasUnreadLetters();

            _state.HasUnreadLetters.OnNext(hasUnreadLetters);
            CommandsStreams.Main.OnNext(FeaturesNotificationsController.EVENT_STATE_UPDATE);
        }

        private void OnOffersUpdated(ReactiveListCommand listCommand, SpecialOfferInfo[] offers)
        {
            // Uses the list passed by the event rather than re-reading the offers, and the
            // controller is notified even though this flag never affects IsActive.
            _state.HasOffersDiscount.OnNext(offers.Any(info => info.IsDiscountActive && info.Status.CurrentValue != ServerSide.UserInfoComponents.SpecialOfferInfo.StatusType.Rewarded));
            CommandsStreams.Main.OnNext(FeaturesNotificationsController.EVENT_STATE_UPDATE);
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
