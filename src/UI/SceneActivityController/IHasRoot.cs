/*
 * Anything that exposes a root game object.
 */
using UnityEngine;

namespace UI.SceneActivityController
{
    public interface IHasRoot
    {
        GameObject Root { get; }
    }
}
