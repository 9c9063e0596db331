/*
 * Relays drag and scroll pointer events received by this UI element to the Handler object. Each
 * method passes the same event data to ExecuteEvents.ExecuteHierarchy. That call walks from
 * Handler up through its parents and runs the first object that implements the matching handler
 * interface. The element catching the input can therefore sit outside the hierarchy that reacts to
 * it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UIExtension.Controllers
{
  public class EventHandler : UIBehaviour,
      IInitializePotentialDragHandler,
      IBeginDragHandler,
      IEndDragHandler,
      IDragHandler,
      IScrollHandler
  {
    public GameObject Handler;

    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
      ExecuteEvents.ExecuteHierarchy(Handler, eventData, ExecuteEvents.initializePotentialDrag);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
      ExecuteEvents.ExecuteHierarchy(Handler, eventData, ExecuteEvents.beginDragHandler);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
      ExecuteEvents.ExecuteHierarchy(Handler, eventData, ExecuteEvents.endDragHandler);
    }

    public void OnDrag(PointerEventData eventData)
    {
      ExecuteEvents.ExecuteHierarchy(Handler, eventData, ExecuteEvents.dragHandler);
    }

    public void OnScroll(PointerEventData eventData)
    {
      ExecuteEvents.ExecuteHierarchy(Handler, eventData, ExecuteEvents.scrollHandler);
    }
  }
}
