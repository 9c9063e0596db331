/*
 * Shows the player's two weapons on the swap button and animates which one is selected.
 * Subscriptions live from OnEnable to OnDisable, so a disabled button misses events and subscribes
 * again when re-enabled. Content load sets both image pairs from the shared WeaponIcons table, and
 * weapon-change events drive the animator's "isSecondary" flag.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Assets.Scripts.Common;
using GamePlay;
using GamePlay.BattleHUD;
using Yarx;
using Network;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;

public class WeaponSwapButton : MonoBehaviour
{
	/// <summary>
	/// These fields use the nested Image pair class below, not the sprite entry of the same name in
	/// WeaponIcons.
	/// </summary>
	[SerializeField]
	private WeaponIcon _primaryWeaponImage,
						_secondaryWeaponImage;
	[SerializeField]
	private WeaponIcons _weaponIcons;
	public Animator WeaponTypeAnimator;

	private CompositeDisposable _subscriptions;

	private void OnEnable()
	{
		_subscriptions = new CompositeDisposable();

		_subscriptions.Add(CommandsStreams.Main.Subscribe<WeaponChangeData>("Connector.weaponChange", OnWeaponChange));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<AcceptData>("Connector.contentLoad", OnContentLoad));

	}

	private void OnContentLoad(AcceptData data)
	{
		Unit player = Unit.GetPlayerUnit();

		// The first weapon goes to the primary image with counter index 0 and the last weapon to
		// the secondary image with index 1.
		SetWeaponIcon(player.Weapons.First(), _primaryWeaponImage, 0);
		SetWeaponIcon(player.Weapons.Last(), _secondaryWeaponImage, 1);
	}

	private void SetWeaponIcon(WeaponView weapon, WeaponIcon image, int index)
	{
		// An empty table or a kind with no entry returns early and leaves that image pair as it
		// was.
		if(_weaponIcons.Icons.Length == 0)
			return;

		var icon = _weaponIcons.Icons.FirstOrDefault(item => item.Type == weapon.Type);

		if(icon == null)
			return;

		image.Icon.sprite = icon.Icon;
		image.Fill.sprite = icon.Fill;

		// The counter on the fill image's object is given the weapon index it displays.
		var ammoCounter = (image.Fill).gameObject.GetComponentAlways<AmmoCounter>();

		ammoCounter.Index = index;
	}

	private void OnWeaponChange(WeaponChangeData data)
	{
		// Any index other than 1 shows the primary state.
		WeaponTypeAnimator.SetBool("isSecondary", data.WeaponIndex == 1);
	}

	private void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _subscriptions);
	}

	[Serializable]
	public class WeaponIcon
	{
		public Image Icon,
						Fill;
	}
}
