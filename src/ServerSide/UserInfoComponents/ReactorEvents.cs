/*
 * Event names for the reactor on the main command stream.
 */
namespace ServerSide.UserInfoComponents
{
    public class ReactorEvents
    {
        public const string EVENT_COLLECT_RESOURCES = "ReactorEvents.CollectResources";
        public const string EVENT_RESOURCES_COLLECTED = "ReactorEvents.ResourcesCollected";
    }
}
