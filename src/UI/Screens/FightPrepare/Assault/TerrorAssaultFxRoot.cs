/*
 * Takes an effect instance from the shared pool, attaches it under this object with a reset local
 * transform and matching layer, and restarts it. Stop hides the instance.
 */
using Assets.Scripts.Common;
using GamePlay;
using UnityEngine;

namespace UI.Screens.FightPrepare.Assault
{
	public class TerrorAssaultFxRoot : MonoBehaviour
	{
		[SerializeField] private GameObject _effectPrfab;

		/// <summary>
		/// Only the instance from the latest Play is kept, so Stop affects only that one.
		/// </summary>
		private GameObject _effectInstance;
		
		public void Play()
		{
			if(_effectPrfab == null)
				return;
			
			_effectInstance = SharedPool.Instance.Get(_effectPrfab);
			_effectInstance.transform.SetParent(transform);
			Utils.ResetLocalValues(_effectInstance.transform);
			Utils.SetLayerRecursivley(_effectInstance, gameObject.layer);
			// Deactivating and then reactivating restarts the effect even if the pooled object
			// came back already active.
			_effectInstance.gameObject.SetActive(false);
			_effectInstance.gameObject.SetActive(true);
		}
		
		public void Stop()
		{
			if (_effectInstance != null)
			{
				_effectInstance.SetActive(false);
			}
		}
	}
}
