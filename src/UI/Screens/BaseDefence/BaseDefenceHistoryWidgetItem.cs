/*
 * Compact history row that uses the short date form (time only for today, the yesterday phrase, or
 * day.month) and opens the full history screen when clicked.
 */
using System;
using JetBrains.Annotations;
using ServerData;
using UnityEngine;

namespace UI.Screens.BaseDefence
{
    public class BaseDefenceHistoryWidgetItem : BaseDefenceHistoryItemViewBase
    {
        protected override string FormatDate(Storage storage, DateTime time)
        {
            return GetFormattedDate(storage, time, true);
        }

        [UsedImplicitly]
        public void OnClick()
        {
            UIManager.OpenScreen(ScreenType.BaseDefenceHistory, null, true);
        }
    }
}
