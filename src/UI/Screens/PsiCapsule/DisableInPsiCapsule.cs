/*
 * Marker component with no behaviour; only its presence on an object matters.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.PsiCapsule
{
    public class DisableInPsiCapsule : MonoBehaviour
    {
    }
}
