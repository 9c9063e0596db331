/*
 * Builds the "armorSlotsGenerate" request; the single constructor argument is stored as ItemId and
 * sent under the "itemId" key.
 */
namespace ServerSide.Commands
{
    public class ArmorSlotsGenerateCommand : GameCommandBase
    {
        public const string EVENT = "armorSlotsGenerate";

        public ArmorSlotsGenerateCommand(int mineId) : base(EVENT)
        {
            ItemId = mineId;
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("itemId")]
        public int ItemId { get; private set; }
    }
}
