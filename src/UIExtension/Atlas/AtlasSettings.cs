/*
 * Component exposing only a Texture2D field set in the inspector.
 */
using UnityEngine;

namespace UIExtension.Atlas
{
  public class AtlasSettings : MonoBehaviour
  {
    [SerializeField]
    public Texture2D Texture;
  }
}
