// Stand-in for the MRGS SDK's MRGSMetrics: records every metric it is handed and sends none.
using System.Collections.Generic;

namespace MRGS
{
    public class MRGSMetrics
    {
        public struct Metric
        {
            public int MetricId;
            public int Value;
            public int Level;
            public int ObjectId;
        }

        private static MRGSMetrics _instance;

        public static MRGSMetrics getInstance()
        {
            return _instance ?? (_instance = new MRGSMetrics());
        }

        public readonly List<Metric> AddedMetrics = new List<Metric>();

        public void AddMetric(int metricId, int value, int level, int objectId = 0)
        {
            AddedMetrics.Add(new Metric { MetricId = metricId, Value = value, Level = level, ObjectId = objectId });
        }
    }
}
