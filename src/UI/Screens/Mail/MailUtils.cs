/*
 * Maps a letter to a display state. Three letter types map straight to their own states. Any other
 * letter is classed by content: rewards first, then a link, else plain text.
 */
using Assets.Scripts.Common;
using ServerSide.UserInfoComponents;



namespace UI.Screens.Mail
{
	public static class MailUtils
	{
		public enum MailStateE
		{
			TextOnly,
			Reward,
			RewardTaken,
			Link,
			NoLetters,
			MineExhaused,
			MineAlmostExhaused,
			ChestEvent
		}

		public static MailStateE GetMailState(Letter letter)
		{
			switch (letter.Type)
			{
				case Letter.TypeE.ChestEvent:
					return MailStateE.ChestEvent;

				case Letter.TypeE.MineAlmostExhaused:
					return MailStateE.MineAlmostExhaused;

				case Letter.TypeE.MineExhaused:
					return MailStateE.MineExhaused;

				default:
					// Bonuses win over a link, so a letter with both shows as Reward, or as
					// RewardTaken once IsBonusGiven is set.
					if (letter.Bonuses.Count > 0)
					{
						return letter.IsBonusGiven.CurrentValue ?
							MailStateE.RewardTaken :
							MailStateE.Reward;
					}
					if (Utils.IsNonEmpty(letter.Link))
					{
						return MailStateE.Link;
					}

					return MailStateE.TextOnly;
			}
		}
	}
}
