/*
 * Loads the base prefab of an armor item when the show-armor event arrives. It then equips the
 * loaded model with the user's highest-DPS machine gun and, unless default animation was
 * requested, swaps in the animator controller held by the model's PlayerArmorPreview. The event
 * subscription exists only while the component is enabled. The animation flag is stored when the
 * request arrives and read only once the model has loaded, so a later request overrides it for a
 * load still in progress.
 */
using Assets.Scripts.Common;
using GamePlay;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.FightPrepare {
public class PlayerArmorLoader : BotModelLoader {

	public const string EVENT_SHOW_ARMOR = "PlayerArmorLoader.EventShowArmor";
	private CompositeDisposable _subscriptions;
	private bool _defaultAnimation;

	protected override void OnEnable() {
		base.OnEnable();
		_subscriptions = new CompositeDisposable{
			CommandsStreams.Main.Subscribe<int, bool>(EVENT_SHOW_ARMOR, OnShowArmor)
		};
	}

	protected override void OnDisable() {
		Utils.DisposeAndSetNull(ref _subscriptions);
		base.OnDisable();
	}

	private void OnShowArmor(int armorId, bool setDefaultAnimation)
	{
		_defaultAnimation = setDefaultAnimation;
		var storage = Storage.GetStorage();
		var item = storage.Items.GetValueAlways(armorId, null);
		// An unknown id returns silently, while an item that is not armor is logged as an error.
		if (item == null)
			return;

		if (!item.IsArmor())
		{
			Debug.LogError("Item is not an armor!");
			return;
		}
		AsyncLoad(item.TypeAsArmor().GetBaseArmorPrefab());
	}

	protected override void OnBotLoaded(GameObject model)
	{
		var assaultRifle = FindBestAssaultRifle();
		if (assaultRifle != null)
		{
			var screenModelWeaponLoader = model.GetComponentAlways<ScreenModelWeaponLoader>();
			screenModelWeaponLoader.Initialize(assaultRifle);
		}
		else
		{
			Debug.LogError("Can't find weapon");
		}

		var animator = model.GetComponent<Animator>();
		var preview = model.GetComponent<PlayerArmorPreview>();
		// Both the Animator and the PlayerArmorPreview must be present for the controller swap.
		if (animator != null && preview != null && !_defaultAnimation)
		{
			animator.runtimeAnimatorController = preview.AnimatorController;
		}
	}

	ServerData.Item FindBestAssaultRifle()
	{
		var userInfo = ServerSide.UserInfo.GetUserInfo();
		ServerSide.UserInfoComponents.WeaponInfo bestAssaultRifle = null;
		foreach (var weapon in userInfo.AllWeapons)
		{
			if (weapon.ItemWeapon.Kind.Type != WeaponKinds.machine_gun)
				continue;

			// The comparison is strict, so with equal DPS the later weapon wins; e.g. DPS values
			// 40 then 40 pick the second one.
			if (bestAssaultRifle != null && bestAssaultRifle.GetDps() > weapon.GetDps())
				continue;

			bestAssaultRifle = weapon;
		}

		// Returns null when the user owns no machine gun.
		return bestAssaultRifle != null ? bestAssaultRifle.Item : null;
	}
}
}
