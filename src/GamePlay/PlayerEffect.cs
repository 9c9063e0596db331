/*
 * Editor-created asset that hands out player effect prefabs: psi, stasis activation, and a health
 * effect whose full or LOD prefab is chosen by GetHealthEffect's flag.
 */
using Network;
using ServerData;
using Yarx;
using Yarx.Subjects;
using UnityEngine;
using UnityEngine.UI;

namespace GamePlay
{
	[CreateAssetMenu(menuName = "Effects/Player Effect")]
	public class PlayerEffect : ScriptableObject {

		[SerializeField] GameObject _psiEffect;
		[SerializeField] GameObject _healthEffect;
		[SerializeField] GameObject _healthEffectLod;
		[SerializeField] private GameObject _stasisActivateEffect;

		public void Preload()
		{
			// Reserves one pooled instance each of the psi and both health prefabs; the stasis
			// prefab is not reserved here.
			SharedPool.Instance.Reserve(_psiEffect, 1, true);
			SharedPool.Instance.Reserve(_healthEffect, 1, true);
			SharedPool.Instance.Reserve(_healthEffectLod, 1, true);
		}
		
		public GameObject GetPsiEffect()
		{
			return _psiEffect;
		}

		public GameObject GetStasisActivateEffect()
		{
			return _stasisActivateEffect;
		}
		
		public GameObject GetHealthEffect(bool condition)
		{
			return condition ? _healthEffect : _healthEffectLod;
		}
	}
}
