/*
 * Pairs a consumable id, fixed at construction, with a count that callers may change.
 */
namespace Network.Client
{
    public class SpawnableConsumable
    {
        public SpawnableConsumable(int id, int count)
        {
            Id = id;
            Count = count;
        }

        public int Id { get; private set; }

        public int Count { get; set; }
    }
}
