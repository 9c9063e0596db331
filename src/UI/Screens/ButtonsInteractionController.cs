/*
 * Shares a per-screen interactable flag for buttons over the main command stream. The controller
 * lazily creates one flag per screen type, starting as true, and sets it on the set-interactable
 * command. It also hands the flag to any state that sends the register command.
 * ButtonInteractionState sends that command from its constructor, so the controller must already
 * have subscribed in Awake, or _interactable is never set.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UnityEngine;
using Yarx.Subjects;
namespace UI.Screens
{
	public sealed class ButtonInteractionState : IButtonInteractionState
	{
		public ButtonInteractionState(ScreenType screenType)
		{
			CommandsStreams.Main.OnNext(ButtonsInteractionController.EVENT_REGISETR_INTERACTION_STATE, screenType, (IButtonInteractionState)this);
		}

		private UnityBehavior<bool> _interactable;

		public bool Interactable
		{
			get { return _interactable.CurrentValue; }
		}

		/// <summary>
		/// The controller calls through the interface, which reaches this explicit implementation;
		/// the public method with the same name does nothing.
		/// </summary>
		void IButtonInteractionState.SetInteractableObservable(UnityBehavior<bool> interactable)
		{
			_interactable = interactable;
		}

		public void SetInteractableObservable(UnityBehavior<bool> interactable)
		{
		}
	}

	public class ButtonsInteractionController : MonoBehaviour
	{
		public const string EVENT_SET_INTERACTABLE = "ButtonsInteractionController.SetInteractable";
		public const string EVENT_REGISETR_INTERACTION_STATE = "ButtonsInteractionController.GetInteractionState";
		private IDisposable _subscriptions;
		private readonly Dictionary<ScreenType, UnityBehavior<bool>> _buttonsInteractionState = new Dictionary<ScreenType, UnityBehavior<bool>>();

		#region Unity methods

		// ReSharper disable once UnusedMember.Local
		private void Awake()
		{
			_subscriptions = new Yarx.CompositeDisposable
			                 {
					CommandsStreams.Main.Subscribe<ScreenType, bool>(EVENT_SET_INTERACTABLE, OnSetInteractable),
					CommandsStreams.Main.Subscribe<ScreenType, IButtonInteractionState>(EVENT_REGISETR_INTERACTION_STATE, OnRegisterInteractionState),
			                 };
		}

		// ReSharper disable once UnusedMember.Local
		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		#endregion

		private void OnSetInteractable(ScreenType screenType, bool interactable)
		{
			GetInteractionState(screenType).OnNext(interactable);
		}

		private void OnRegisterInteractionState(ScreenType screenType, IButtonInteractionState buttonInteractionState)
		{
			buttonInteractionState.SetInteractableObservable(GetInteractionState(screenType));
		}

		/// <summary>
		/// Both commands go through here, so whichever arrives first for a screen creates its flag
		/// and every later caller shares that one instance.
		/// </summary>
		private UnityBehavior<bool> GetInteractionState(ScreenType screenType)
		{
			UnityBehavior<bool> state;
			if(!_buttonsInteractionState.TryGetValue(screenType, out state))
			{
				state = new UnityBehavior<bool>(true);
				_buttonsInteractionState[screenType] = state;
			}
			return state;
		}
	}
}
