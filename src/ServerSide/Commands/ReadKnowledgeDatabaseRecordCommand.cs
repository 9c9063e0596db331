/*
 * Marks a knowledge base record as read through knowledgeBaseRead, sending the record id under
 * knowledgeBaseId.
 */
namespace ServerSide.Commands
{
  public class ReadKnowledgeDatabaseRecordCommand : GameCommandBase
  {
    public const string EVENT = "knowledgeBaseRead";

    public ReadKnowledgeDatabaseRecordCommand(int recordID) : base(EVENT)
    {
      RecordID = recordID;
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }

    [AmfProperty("knowledgeBaseId")]
    public int RecordID { get; private set; }
  }
}
