/*
 * Shows a direction indicator for each attacker that damages the local player, reusing a growing
 * list of DamageIndicator instances parented under this object. A non-explosive hit can reuse an
 * active indicator found for the attacker; otherwise an inactive one is taken, and a new instance
 * is created only when none is free. Each hit then re-runs Init, which restarts the indicator's
 * timer.
 */
using UnityEngine;

using Network;
using Yarx;
using Yarx.Subjects;
using System.Collections.Generic;
using ServerData;

	public class DamageIndicators : MonoBehaviour
	{
		public GameObject DamageIndicatorPrefab;
		private List<DamageIndicator> _damageIndicatorsCache;
		private CompositeDisposable _subscriptions;

		public void OnEnable()
		{
			// The cache and the subscription are rebuilt on every enable.
			_damageIndicatorsCache = new List<DamageIndicator>();
			_subscriptions = new CompositeDisposable();
			_subscriptions.Add(CommandsStreams.Main.Subscribe<HpData>(Connector.EVENT_HIT, OnHit));
		}

		void OnDisable()
		{
			_subscriptions.Dispose();
		}

		private void OnHit(HpData data)
		{
			var playerUnit = Unit.GetPlayerUnit();
			// Reacts only to positive damage whose target is the local player, and only when the
			// attacker's unit exists.
			if (playerUnit != null && data.TargetId == playerUnit.Id && data.Damage > 0)
			{
                Unit damager = Unit.GetUnit(data.OwnerId);
                if (damager != null)
				{
                    // Explosive hits always take a free or new indicator and point at the hit
                    // position rather than tracking the attacker.
                    var isNotExplosiveDamage = data.DamageInfo.Code != DamageTypeCode.Explosive;
                    
                    DamageIndicator cachedIndicator = null;
                    if(isNotExplosiveDamage)
                    {
                        cachedIndicator = _damageIndicatorsCache.Find(item => item.transform == damager.transform && item.isActiveAndEnabled);
                    }
                    
                    if (cachedIndicator == null)
                    {
                        cachedIndicator = _damageIndicatorsCache.Find(item => !item.isActiveAndEnabled);
                    }

                    if (cachedIndicator == null)
                    {
                        var gameObject = Object.Instantiate(DamageIndicatorPrefab);
                        // Passing false keeps the prefab's local layout under this UI parent.
                        gameObject.transform.SetParent(transform, false);
                        cachedIndicator = gameObject.GetComponent<DamageIndicator>();
                        _damageIndicatorsCache.Add(cachedIndicator);
                    }

                    if (isNotExplosiveDamage)
                    {
                        cachedIndicator.Init(damager.transform, transform);
                    }
                    else
                    {
                        cachedIndicator.Init(data.Position, transform);
                    }

                    // Activating after Init means the first Update already has a pivot and a
                    // source.
                    cachedIndicator.gameObject.SetActive(true);
				}
			}
		}
	}
