/*
 * Lets any live TutorialElement be found by identifier without a central list. Each element
 * answers a broadcast query on the main command stream from Awake until OnDestroy, and FindElement
 * returns the first answer that matches.
 */
namespace UI.Screens.Story
{
	using System;
	using System.Collections.Generic;
	using Assets.Scripts.Common;
	using UnityEngine;
	using Yarx;
	using Object = UnityEngine.Object;

	[DisallowMultipleComponent]
	public class TutorialElement : MonoBehaviour, IHaveIdentifier
	{
		public enum Side
		{
			Top,
			Right,
			Bottom,
			Left
		}

		public const string EVENT_GET_TUTORIAL_ELEMENT = "TutorialElement.EventGetTutorialElement";

		[SerializeField] private string _identifier;
		[SerializeField] private Transform _target;
		[SerializeField] private bool _useGlobeCamera;

		public bool UseBattleCamera;

		[SerializeField] public Side DefaultPopupPosition;

		private CompositeDisposable _subscriptions;

		/// <summary>
		/// The element wrapper multiplies its highlight by Scale, treating 0 as 1, and adds Offset
		/// as the gap between the target centre and the popup's edge.
		/// </summary>
		public float Scale = 1f;
		[SerializeField] public float Offset = 100f;

		public string Identifier
		{
			get { return this._identifier; }
			set { this._identifier = value; }
		}

		public bool UseGlobeCamera
		{
			get { return _useGlobeCamera; }
		}

		public Transform Target
		{
			get { return _target; }
		}

		private void Awake()
		{
			_subscriptions = new CompositeDisposable();
			// Subscribing in Awake rather than OnEnable means disabled but not destroyed elements
			// still answer queries.
			_subscriptions.Add(CommandsStreams.Main.Subscribe<Action<TutorialElement>>(EVENT_GET_TUTORIAL_ELEMENT,
				OnGetTutorialElement));
		}

		private void OnGetTutorialElement(Action<TutorialElement> callback)
		{
			callback.Invoke(this);
		}

		public static List<TutorialElement> GetAllTutorialElements()
		{
			var result = new List<TutorialElement>();
			// The list is returned right after posting, so it holds only elements whose handlers
			// ran during OnNext; with no live elements it is empty.
			CommandsStreams.Main.OnNext<Action<TutorialElement>>(EVENT_GET_TUTORIAL_ELEMENT,
				delegate(TutorialElement locker)
				{
					result.Add(locker);
				});

			return result;
		}

		public static TutorialElement FindElement(string identifier)
		{
			// Returns null when nothing matches, and with duplicate identifiers the first
			// responder wins.
			return TutorialElement.GetAllTutorialElements().Find(unit => unit.Identifier == identifier);
		}

		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
	}
}
