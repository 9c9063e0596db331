/*
 * Lists technologies as pooled TechnologyInList items, sorted by open time and id, placed among
 * the container's children from a configured sibling index.
 */
using System.Collections.Generic;
using ServerData;
using UI.Screens.Common;
using UI.Screens.TechnologiesList;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Reactor
{
  public class TechnologyContainer : MonoBehaviour
  {
    [SerializeField]
    TechnologyInList _technologyItem;

    [SerializeField]
    LayoutGroup _layoutGroup;

    [UnityEngine.Serialization.FormerlySerializedAs("_firstElementsiblingIndex")]
    [SerializeField]
    int _firstElementSiblingIndex;

    MonoBehaviourPool<TechnologyInList> _itemsPool;


    void Awake()
    {
      _itemsPool = new MonoBehaviourPool<TechnologyInList>(_technologyItem, transform, 4);
    }

    public void Show(List<Technology> technologies)
    {
      // Every item goes back to the pool first, so repeated Show calls reuse instances.
      _itemsPool.ReleaseAll();
      // Sorts the caller's list in place.
      technologies.Sort(Technology.CompareTechnologyByOpenTimeAndId);
      for (int i = 0; i < technologies.Count; ++i)
      {
        var technology = technologies[i];
        var technologyItem = _itemsPool.Take();
        technologyItem.ShowTechnologyInformation(technology, true);
        technologyItem.SetState(TechnologyInListAnimatorState.VisitedWithoutDiscount);
        // With _firstElementSiblingIndex 2, the third technology lands at sibling index 4, after
        // the fixed children before it.
        technologyItem.transform.SetSiblingIndex(_firstElementSiblingIndex + i);
      }

      // Re-runs vertical layout after the reordering.
      _layoutGroup.SetLayoutVertical();
    }
  }
}
