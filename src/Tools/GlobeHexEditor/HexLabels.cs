/*
 * Keeps one pooled HexLabel per added hex. Labels are created from hex-added events, and the clear
 * event returns all of them to the pool. Subscriptions live only while the component is enabled.
 */
using Assets.Scripts.Common;
using UI.Screens.Common;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using System.Collections.Generic;

namespace Tools.GlobeHexEditor
{
	public class HexLabels : MonoBehaviour
	{
		public const string EVENT_CLEAR_ALL = "HexLabels.clear";
		
		[SerializeField] 
		private HexLabel _labelTemplate;

		private MonoBehaviourPool<HexLabel> _hexLabelsPool;
		private CompositeDisposable _subscriptions;
		/// <summary>
		/// Keeps a re-added hex from getting a second label; a demoted hex keeps its label, which
		/// HexLabel hides.
		/// </summary>
		private HashSet<GlobeEditorHex> _addedHexes = new HashSet<GlobeEditorHex>();

		public void OnEnable()
		{
			if (_hexLabelsPool == null)
				_hexLabelsPool = new MonoBehaviourPool<HexLabel>(_labelTemplate, transform, 4);
			// "EditorHex.onAdd" matches GlobeEditorHex.EVENT_HEX_ADDED.
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<GlobeEditorHex>("EditorHex.onAdd", OnHexAdded),
				CommandsStreams.Main.Subscribe(EVENT_CLEAR_ALL, OnRelease)
			};
		}

		private void OnHexAdded(GlobeEditorHex hex)
		{
			if (_addedHexes.Contains(hex))
			{
				return;
			}
			
			HexLabel label = _hexLabelsPool.Take();
			_addedHexes.Add(hex);
			label.Initialize(hex);
		}

		private void OnRelease()
		{
			_addedHexes.Clear();
			_hexLabelsPool.ReleaseAll();
		}
		
		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void Awake()
		{
			_hexLabelsPool = new MonoBehaviourPool<HexLabel>(_labelTemplate, transform, 4);
			// The template stays inactive, so only pooled copies appear on screen.
			_labelTemplate.gameObject.SetActive(false);
		}
	}
}
