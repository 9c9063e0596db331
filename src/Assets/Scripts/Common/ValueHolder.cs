/*
 * Wraps one public, mutable value of any type in a shareable reference.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Common {
  internal class ValueHolder<T> {
    public T Value;
  }
}
