/*
 * Shows one companion in a list, with its avatar, grade icon, level progress and an animator
 * state. That state combines selection, equipped status and whether the companion is new.
 * Selection is shared through EVENT_SELECTED: a click marks the companion visited and broadcasts
 * it. Every item, including the one clicked, then recomputes whether it is the selected one.
 * UpdateContent binds the item to a companion and re-subscribes to that companion's upgrades so
 * the progress text follows level changes.
 */
using System;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.CompanionsProfile
{
	[RequireComponent(typeof(Animator))]
	public class CompanionItemInList : MonoBehaviour
	{
		/// <summary>
		/// The numeric values of these members are what is written to the "State" integer
		/// parameter, so their order must match the Animator controller.
		/// </summary>
		private enum AnimatorState
		{
			Default,
			Selected,
			Equipped,
			EquippedAndHighlighted
		}

		public const string EVENT_SELECTED = "CompanionItemInList.selected";

		private const string ANIMATOR_STATE_KEY = "State";

		[SerializeField] private Image _avatar;
		[SerializeField] private Image _gradeIcon;
		[SerializeField] private Text _upgradeProgress;
		[SerializeField] private Animator _animator;

        private CompositeDisposable _subscriptions;
        private IDisposable _upgradeSubscription;
		protected CompanionInfo _companionInfo;
		private bool _isSelected;

		private void Awake()
		{
			// Overwrites any Animator assigned in the inspector with the one on this object, which
			// RequireComponent guarantees exists.
			_animator = GetComponent<Animator>();
		}

		private void OnEnable()
		{
			UserInfo userInfo = UserInfo.GetUserInfo();
			// Listens for selection broadcasts and for changes to the equipped companion id; both
			// only refresh the animator state.
			this._subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<CompanionInfo>(CompanionItemInList.EVENT_SELECTED, this.OnCompanionSelect),
				userInfo.CompanionId.Subscribe(OnCompanionEquip)
			};
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref this._subscriptions);
			Utils.DisposeAndSetNull(ref this._upgradeSubscription);
		}

		public void OnClick()
		{
			// The companion is marked visited before the state update so the "isNew" flag clears
			// at once. The selected look itself comes from the broadcast handler, because this
			// item hears its own broadcast.
			_companionInfo.Item.MarkAsVisited();
			UpdateAnimatorState();
			CommandsStreams.Main.OnNext(CompanionItemInList.EVENT_SELECTED, this._companionInfo);
		}

		public void UpdateContent(CompanionInfo companionInfo, CompanionInfo selectedCompanion)
		{
			_companionInfo = companionInfo;
			// A selected companion that was still new is marked visited here, so opening the list
			// on it does not show it as new.
			_isSelected = _companionInfo.Equals(selectedCompanion);
			if (_isSelected && !_companionInfo.Item.IsVisited())
			{
				_companionInfo.Item.MarkAsVisited();
			}

			_avatar.sprite = _companionInfo.Item.LoadSprite();
			_gradeIcon.sprite = _companionInfo.ItemCompanion.Class.LoadIconSprite();
			UpdateProgress();
			UpdateAnimatorState();

            // The previous companion's upgrade subscription is disposed before subscribing to the
            // new one, so a reused item does not react to its old companion.
            Utils.Dispose(_upgradeSubscription);
            _upgradeSubscription = _companionInfo.SkillsUpgradesData.Subscribe(OnCompanionUpgrade);
		}

        private void OnCompanionSelect(CompanionInfo selectedCompanion)
        {
            this._isSelected = this._companionInfo.Equals(selectedCompanion);
            this.UpdateAnimatorState();
        }

		private void OnCompanionUpgrade(SkillsUpgradesData skillsUpgradesData)
		{
			UpdateProgress();
		}

		protected virtual void OnCompanionEquip(int companionId)
		{
			UpdateAnimatorState();
		}

		private void UpdateAnimatorState()
		{
			// Subscriptions set up in OnEnable can fire before UpdateContent has bound a
			// companion, and this guard makes them no-ops then.
			if (_companionInfo == null || _animator == null)
				return;
			
			bool isEquipped = this._companionInfo.Equals(UserInfo.GetUserInfo().GetEquippedCompanion());

			// Selected and equipped gives EquippedAndHighlighted; selected only gives Selected;
			// equipped only gives Equipped; otherwise Default.
			AnimatorState state = AnimatorState.Default;
			if (_isSelected && isEquipped)
			{
				state = AnimatorState.EquippedAndHighlighted;
			}
			else if (_isSelected)
			{
				state = AnimatorState.Selected;
			}
			else if (isEquipped)
			{
				state = AnimatorState.Equipped;
			}
            this._animator.SetInteger(CompanionItemInList.ANIMATOR_STATE_KEY, (int)state);
		    this._animator.SetBool("isNew", !this._companionInfo.Item.IsVisited());
		}

		private void UpdateProgress()
		{
			// Levels are shown counting from one: level 0 of max level 4 reads "1/5".
			_upgradeProgress.text = "{0}/{1}".F(_companionInfo.GetLevel() + 1, _companionInfo.GetMaxLevel() + 1);
		}
	}
}
