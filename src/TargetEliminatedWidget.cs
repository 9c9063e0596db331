/*
 * Exposes a widget game object reference for assignment in the editor.
 */
using UnityEngine;

using Yarx;

public class TargetEliminatedWidget : MonoBehaviour
{
    private CompositeDisposable _subscriptions;

    public GameObject Widget;
}
