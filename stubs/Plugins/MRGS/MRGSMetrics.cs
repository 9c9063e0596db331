// Stand-in for the MRGS SDK's MRGSMetrics: sends no metric.
namespace MRGS
{
    public class MRGSMetrics
    {
        private static MRGSMetrics _instance;

        public static MRGSMetrics getInstance()
        {
            return _instance ?? (_instance = new MRGSMetrics());
        }

        public void AddMetric(int metricId, int value, int level, int objectId = 0)
        {
        }
    }
}
