/*
 * Queues mail letters as MailPopup screens at launch once the HQ button is unlocked, choosing
 * letters by the ShowOnLaunch setting of their news item.
 */
using System;
using System.Collections;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UI.Screens.Mail;
using UnityEngine;
using Random = System.Random;

namespace UI
{
	public class MailPopupController : AbstractScreenController
	{
		public const string PREFS_LETTER_SHOWN = "MailShown_";

		private Storage _storage;

		protected override ScreenType TargetScreenType
		{
			get
			{
				return ScreenType.MailPopup;
			}
		}

		protected override IEnumerator FlowScreens(UserInfo userInfo)
		{
			var hqUnlocked = userInfo.InteraceLockerState.IsItemUnlocked(InterfaceLockersState.UnlockableItems.HQButton);
			if (!hqUnlocked)
			{
				yield break;
			}

			var adapter = new MailListAdapter();
			
			_storage = _storage ?? (_storage = Storage.GetStorage());

			foreach (var letter in adapter.Letters)
			{
				// Letters without a positive news id, or whose news is absent from storage, are
				// skipped.
				if (letter.NewsId <= 0 || !_storage.News.ContainsKey(letter.NewsId))
				{
					continue;
				}

				switch (_storage.News[letter.NewsId].ShowOnLaunch)
				{
					case News.ShowOnLaunchE.None:
						continue;
					// Once letters are skipped when PlayerPrefs already has MailShown_ plus the
					// letter id; this class only reads that key.
					case News.ShowOnLaunchE.Once:
						if (PlayerPrefs.HasKey(PREFS_LETTER_SHOWN + letter.Id))
						{
							continue;
						}
						break;
					case News.ShowOnLaunchE.Always:
						break;
					// Any ShowOnLaunch value not listed above throws.
					default:
						throw new ArgumentOutOfRangeException();
				}

				UIManager.FlowScreen(TargetScreenType, Utils.WrapToContext(letter));
			}

			yield return null;
		}

		/// <summary>
		/// Never skipped as a whole; the choice is made per letter in FlowScreens.
		/// </summary>
		protected override bool ShouldSkipScreen(UserInfo userInfo)
		{
			return false;
		}

		protected override void OnScreenClosed()
		{
		}
	}
}
