/*
 * Shows one required resource's icon and amount and tints it through an Animator: green when all
 * required resources are affordable, white when only this one is, red otherwise. Initialize feeds
 * the required count, the user's matching money count, the shared all-resources flag and an
 * animator-ready flag into a SubscriptionCore, which recomputes the state on any change and passes
 * on only real changes. The ready flag is set by a coroutine started in OnEnable. OnDisable resets
 * it and disposes the subscriptions, so Initialize has to run again after re-enabling.
 */
using System;
using System.Collections;
using Assets.Scripts.Common;
using Common;
using ServerData;
using ServerSide;
using UI.Screens.MissionRewards;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens
{
  public class ResourcePriceItem : MonoBehaviour
  {
    /// <summary>
    /// Values for the "ResState" parameter; Default is only the starting value.
    /// </summary>
    enum HighlightState
    {
      Default = -1,
      White,
      Green,
      Red
    }

    [SerializeField]
    Image _resourceIcon;

    [SerializeField]
    Text _resourceAmount;

    [SerializeField]
    Animator _animator;

    /// <summary>
    /// Starts false and turns true once the animator reports isInitialized.
    /// </summary>
    readonly UnityBehavior<bool> _animatorInitialized = new UnityBehavior<bool>(false);
    SubscriptionCore _subscriptonCore;
    IDisposable _requiredResourceSubscription;

    void OnEnable()
    {
      StartCoroutine(CheckAnimatorInitializaton());
    }

    void OnDisable()
    {
      Clear();
      _animatorInitialized.OnNext(false);
    }

    void Clear()
    {
      Utils.DisposeAndSetNull(ref _requiredResourceSubscription);
      Utils.DisposeAndSetNull(ref _subscriptonCore);
    }

    IEnumerator CheckAnimatorInitializaton()
    {
      // Waits frame by frame; highlight updates are held back until this flag turns true.
      while (!_animator.isInitialized)
      {
        yield return null;
      }
      _animatorInitialized.OnNext(true);
    }

    public void Initialize(UserInfo.MoneyCount moneyCount, IUnityObservable<bool> hasAllResources)
    {
      Clear();
      var userInfo = UserInfo.GetUserInfo();
      // The user's money entry with the same code supplies the owned count for the white/red
      // choice.
      var userMoney = userInfo.Money.Find(m => m.Code == moneyCount.Code);
      _resourceIcon.sprite = moneyCount.MoneyType.LoadSmallIconSprite();
      // The amount label follows the required count apart from the highlight logic.
      _requiredResourceSubscription = moneyCount.Count.Subscribe(OnRequiredResourceChange);

      _subscriptonCore = new SubscriptionCore(moneyCount.Count, userMoney.Count, hasAllResources, _animatorInitialized, OnUpdateHighlightState);
    }

    void OnRequiredResourceChange(int requiredResourceCount)
    {
      _resourceAmount.text = requiredResourceCount.ToString();
    }

    void OnUpdateHighlightState(HighlightState highlightState)
    {
      _animator.SetEnum("ResState", highlightState);
    }

    sealed class SubscriptionCore : IDisposable
    {

      CompositeDisposable _subscriptions;

      int _requiredMoneyCount;
      int _userMoneyCount;
      bool _hasAllResources;
      bool _animatorInitialized;

      Action<HighlightState> _onUpdateHighlightState;

      /// <summary>
      /// Set after the subscriptions and callback are in place, so values delivered while
      /// subscribing are stored but acted on only from the final UpdateHighlightState call.
      /// </summary>
      readonly bool _initialized;

      /// <summary>
      /// Last state sent; starting at Default makes the first computed state differ and get
      /// forwarded.
      /// </summary>
      HighlightState _highlightState = HighlightState.Default;

      public SubscriptionCore(
        IUnityObservable<int> requiredMoneyCount,
        IUnityObservable<int> userMoneyCount,
        IUnityObservable<bool> hasAllResources,
        IUnityObservable<bool> animatorInitialized,
        Action<HighlightState> onUpdateHighlightState)
      {
        _subscriptions = new CompositeDisposable
        {
          requiredMoneyCount.Subscribe(OnRequiredMoneyCountChanged),
          userMoneyCount.Subscribe(OnUserMoneyCountChanged),
          hasAllResources.Subscribe(OnHasAllResourcesChanged),
          animatorInitialized.Subscribe(OnAnimatorInitialized),
        };
        _onUpdateHighlightState = onUpdateHighlightState;

        _initialized = true;

        UpdateHighlightState();
      }

      void OnAnimatorInitialized(bool animatorInitialized)
      {
        _animatorInitialized = animatorInitialized;
        UpdateHighlightState();
      }

      void OnUserMoneyCountChanged(int userMoneyCount)
      {
        _userMoneyCount = userMoneyCount;
        UpdateHighlightState();
      }

      void OnRequiredMoneyCountChanged(int requiredMoneyCount)
      {
        _requiredMoneyCount = requiredMoneyCount;
        UpdateHighlightState();
      }

      void OnHasAllResourcesChanged(bool hasAllResources)
      {
        _hasAllResources = hasAllResources;
        UpdateHighlightState();
      }


      void UpdateHighlightState()
      {
        if (!_initialized || !_animatorInitialized || _onUpdateHighlightState == null)
        {
          return;
        }
        // Example: required 50 and owned 80 gives White, owned 30 gives Red; when the shared flag
        // is true the result is Green whatever the counts.
        var newState = _hasAllResources
                          ? HighlightState.Green
                          : _userMoneyCount >= _requiredMoneyCount
                              ? HighlightState.White
                              : HighlightState.Red;
        // Repeated states are dropped, so the animator only gets changes.
        if (_highlightState == newState)
        {
          return;
        }

        _highlightState = newState;
        _onUpdateHighlightState(newState);
      }

      public void Dispose()
      {
        Utils.DisposeAndSetNull(ref _subscriptions);
        // Clearing the callback stops the early return in UpdateHighlightState from letting later
        // values reach the animator.
        _onUpdateHighlightState = null;
      }
    }
  }
}
