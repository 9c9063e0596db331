/*
 * Google Games user that adds avatar loading to MCSUser, forwarding width, height and the callback
 * to the impl from the inherited GetImpl.
 */
using System;
using UnityEngine;

namespace SolteLor
{
  public class MCSGoogleGamesUser : MCSUser
  {
    /// <summary>
    /// Receives a Unity Texture2D.
    /// </summary>
    public delegate void LoadAvatarCallback(Texture2D avatar);

    public MCSGoogleGamesUser(MCSUserImpl impl) : base(impl)
    {
    }

    public void LoadAvatar(Int32 width,
                           Int32 height,
                           LoadAvatarCallback onLoaded)
    {
      GetImpl().LoadAvatar(width, height, onLoaded);
    }
  }
}
