/*
 * Supplies the 24 hours of the day as HH:00 labels to a round virtual list such as TimeScroll.
 * GetItem wraps any index into range so the list can scroll endlessly, and GetIndex turns a label
 * back into its hour.
 */
namespace UI.LocalNotifications
{
    using System.Collections.Generic;

    public class TimeAdapter : UIExtension.Controllers.IAdapter
    {
        private readonly List<TimeAdapterItem> _times = new List<TimeAdapterItem>();

        public TimeAdapter()
        {
            const int differentTimesCount = 24;
            for (int i = 0; i < differentTimesCount; i++)
            {
                this._times.Add(new TimeAdapterItem(i));
            }
        }

        public class TimeAdapterItem
        {
            public TimeAdapterItem(int hour)
            {
                this.Hour = hour;
                // D2 pads to two digits, so hour 7 becomes "07:00".
                this.TimeString = hour.ToString("D2") + ":00";
            }

            public int Hour { get; private set; }

            public string TimeString { get; private set; }
        }

        public int GetCount()
        {
            return this._times.Count;
        }

        public object GetItem(int index)
        {
            // Adding the count to the remainder keeps negative indexes in range. Example: -1 maps to
            // 23 and 25 maps to 1.
            int itemIndex = ((index % this.GetCount()) + this.GetCount()) % this.GetCount();
            return this._times[itemIndex];
        }

        public int GetIndex(object item)
        {
            // Reads the hour from the first two characters of a label; for example, "07:00" gives
            // 7.
            int hour = int.Parse(((string)item).Substring(0, 2));
            return hour;
        }
    }   
}
