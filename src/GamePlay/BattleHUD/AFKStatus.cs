/*
 * Keeps this UI element positioned above a unit's HP-bar point. It hides the element when the
 * unit's health reaches zero, when the unit dies, when a hide command names the unit, or when the
 * game ends or closes. Init must supply the unit before the handlers or LateUpdate can use it. The
 * UI camera is taken from the parent canvas in Start, and subscriptions live from enable to
 * disable.
 */
using System;
using Assets.Scripts.Common;
using Network;
using UnityEngine;
using Yarx;

namespace GamePlay.BattleHUD
{
	public class AFKStatus : MonoBehaviour
	{
		private CompositeDisposable _subscriptions;

		private Camera _uiCamera;
		private Unit _unit;
		private Camera _mainCamera;

		public void Init(Unit currentUnit)
		{
			_unit = currentUnit;

			var fovScale = GetComponent<FovScale>();
			if (fovScale != null)
			{
				const bool needUpdate = false;
				fovScale.Init(_unit, needUpdate);
			}
		}

		void Awake()
		{

		}

		void Start()
		{
			Canvas canvas = GetComponentInParent<Canvas>();
			if (canvas != null)
			{
				_uiCamera = canvas.worldCamera;
			}
		}

		void OnEnable()
		{
			_subscriptions = new CompositeDisposable();

			_subscriptions.Add(CommandsStreams.Main.Subscribe<DeathData>("Connector.dead", OnDead));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver));
			_subscriptions.Add(CommandsStreams.Main.Subscribe("Connector.closeGame", OnCloseGame));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<Unit>("Unit.hideAfk", OnHideAfk));
		}

		void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnHpChanged(HpData hpData)
		{
			// Reacts only to hits on this unit that leave health at or below zero.
			if (hpData.TargetId == _unit.Id && hpData.Health <= 0)
			{
				gameObject.SetActive(false);
			}
		}

		private void OnHideAfk(Unit unit)
		{
			if (unit != null && unit == _unit)
			{
				gameObject.SetActive(false);
			}
		}

		private void OnDead(DeathData data)
		{
			if (data.PlayerId == _unit.Id)
			{
				gameObject.SetActive(false);
			}
		}

		private void OnGameOver(GameOverData data)
		{
			gameObject.SetActive(false);
		}

		private void OnCloseGame()
		{
			gameObject.SetActive(false);
		}

		void LateUpdate()
		{
			if (_uiCamera == null || _unit == null)
				return;

			// Falls back to the unit's root transform when it has no HP-bar bone, then raises the
			// point by HpBarOffset on the world Y axis.
			Transform bone = _unit.HpBarBone ?? _unit.transform;
			Vector3 point = bone.position + new Vector3(0f, _unit.HpBarOffset, 0f);
			(transform as RectTransform).BindToPoint(point, _uiCamera, GetMainCamera());
		}

		Camera GetMainCamera()
		{
			// Caches Camera.main after the first lookup.
			return _mainCamera ?? (_mainCamera = Camera.main);
		}
	}
}
