/*
 * Lists device accounts: MCSGoogleAccount forwards to MCSGoogleAccountAndroidImpl, and
 * MCSGoogleAccountIOSImpl answers with an empty array.
 */
using System;
using UnityEngine;

namespace SolteLor
{
  class MCSGoogleAccount
  {
    public MCSGoogleAccount()
    {
    }

    public static String[] GetAvailableAccounts()
    {
      return MCSGoogleAccountAndroidImpl.GetAvailableAccounts();
    }
  }

  class MCSGoogleAccountIOSImpl
  {
    public MCSGoogleAccountIOSImpl()
    {
    }

    public static String[] GetAvailableAccounts()
    {
      // Empty, not null, so callers can loop over it directly.
      return new String[0];
    }
  }
}
