/*
 * Weighted random choice among the items that pass a filter, used both for controllers and for
 * their animations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace UI.SceneActivityController
{
  public class WeightedItemsHelper
  {
    /// <summary>
    /// Keeps the items that pass the filter, draws a value from 0 to the sum of their weights, and
    /// returns the first item whose running total reaches it. Example: weights 1 and 3 sum to 4; a
    /// draw of 2.5 passes the first item at 1 and is reached by the second at 4. With no passing
    /// items the sum is 0 and null is returned.
    /// </summary>
    public static T GetRandomWeightedObject<T>(Func<T, bool> filter, T[] items) where T : class, IHasCooldown, IHasWeight
    {
      var realItems = new List<T>();
      foreach (T item in items)
      {
        if (filter(item))
        {
          realItems.Add(item);
        }
      }

      float weightsSum = realItems.Sum(item => item.Weight);

      float randomValue = Random.Range(0, weightsSum);
      float currentWeight = 0;
      foreach (T activitySettings in realItems)
      {
        currentWeight += activitySettings.Weight;
        if (randomValue <= currentWeight)
        {
          return activitySettings;
        }
      }

      return null;
    }
  }
}
