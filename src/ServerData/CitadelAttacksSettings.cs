/*
 * Links an event to a citadel attack by storing both ids from a JSON dictionary; the EventId and
 * ObjectId properties look up the actual objects in Storage on every read rather than caching
 * them.
 */
using System.Collections.Generic;


// ReSharper disable once CheckNamespace
namespace ServerData
{
    public class CitadelAttacksSettings: ContentEntity
    {
        public Storage Storage; public readonly int Id; private readonly int _EventId; private readonly int _ObjectId;
        public CitadelAttacksSettings(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
            getValues.Get(out Id, "id", 0);
            getValues.Get(out _EventId, "eventId", 0);
            getValues.Get(out _ObjectId, "objectId", 0);
        }
    
        public Events EventId { get { return this.GetFrom(Storage.Events, _EventId, "EventId"); } }
        public CitadelAttacks ObjectId { get { return this.GetFrom(Storage.CitadelAttacks, _ObjectId, "ObjectId"); } }
    }
}
