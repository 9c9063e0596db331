/*
 * Pairs a knowledge-base entry ID, fixed at construction, with a read time that callers may change
 * later.
 */
using Common;
using ServerData;

namespace ServerSide.UserInfoComponents
{
    public class KnowledgeBaseItemInfo
    {
        public KnowledgeBaseItemInfo(int id, int readTime)
        {
            ID = id;
            ReadTime = readTime;
        }

        public int ID { get; private set; }
        public int ReadTime { get; set; }
    }
}
