/*
 * On each Update call, derives three reactive values from user info. They are whether the unlock
 * dialog is completed, whether the fifth-slot UI feature is present, and a progress percentage.
 * Progress is the share of the special slot item and the regular slot items that the user owns
 * anywhere.
 */
using System;
using ServerData;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx.Subjects;

namespace ServerSide
{
  public class FuturisInfo
  {
    private Storage _storage;

    public readonly UnityBehavior<bool> IsAvailable = new UnityBehavior<bool>(false);

    public readonly UnityBehavior<bool> IsFifthSlotUnlocked = new UnityBehavior<bool>(false);

    public readonly UnityBehavior<int> Progress = new UnityBehavior<int>(0);
    
    public FuturisInfo()
    {
      _storage = _storage ?? (_storage = Storage.GetStorage());
    }

    public void Update( UserInfo userInfo )
    {
      _storage = _storage ?? (_storage = Storage.GetStorage());

      IsAvailable.OnNext( userInfo.CompletedDialogs.IsCompleted( _storage.GameSettings.FuturisUnlockDialog.Id ) );
      IsFifthSlotUnlocked.OnNext( userInfo.HasUiFeature( UserInfo.UiFeature.FuturisFifthSlot ) );

      // The special slot counts as one of cnt. With the special item and one of three regular
      // items owned, value 2 over cnt 4 gives 50.
      var value = userInfo.HasItemAnywhere( _storage.GameSettings.FuturisSpecialSlot ) ? 1f : 0f;
      var cnt = 1;
      foreach(var item in _storage.GameSettings.FuturisRegularSlots) {
        value += userInfo.HasItemAnywhere( item ) ? 1 : 0;
        cnt ++;
      }
      Progress.OnNext( Mathf.RoundToInt(value / cnt * 100) );
    }
  }
}
