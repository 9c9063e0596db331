// Stand-in for the engine's UnityEngine.EventSystems.EventTriggerType.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The numbers match the engine's enum, which also has members such as PointerEnter, Drop and
    /// Submit that this stub lacks.
    /// </summary>
    public enum EventTriggerType
    {
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        Scroll = 7,
        Select = 9,
        Deselect = 10,
        InitializePotentialDrag = 12,
        BeginDrag = 13,
        EndDrag = 14
    }
}
