/*
 * Maps the strings "1" to "7" to WeekDays Monday through Sunday, so the week starts on Monday. Any
 * other string, including null, gives None.
 */
namespace ServerData
{
    public class WeekDaysConstructor
    {
        public static WeekDays Create(string value)
        {
            switch (value)
            {
                case "1": return WeekDays.Monday;
                case "2": return WeekDays.Tuesday;
                case "3": return WeekDays.Wednesday;
                case "4": return WeekDays.Thursday;
                case "5": return WeekDays.Friday;
                case "6": return WeekDays.Saturday;
                case "7": return WeekDays.Sunday;
                default: return WeekDays.None;
            }
        }
    }

}
