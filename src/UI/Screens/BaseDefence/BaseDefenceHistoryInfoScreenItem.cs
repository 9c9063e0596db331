/*
 * Formats history entry dates by passing the storage and time straight to the base class's
 * GetFormattedDate.
 */
using System;
using ServerData;
namespace UI.Screens.BaseDefence
{
	public class BaseDefenceHistoryInfoScreenItem : BaseDefenceHistoryItemViewBase
	{
		protected override string FormatDate(Storage storage, DateTime time)
		{
			return GetFormattedDate(storage, time);
		}
	}
}
