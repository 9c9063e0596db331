/*
 * Stores a lightmap index and a Vector4 scale-offset on a GameObject as serialized fields behind
 * plain get/set properties.
 */
using UnityEngine;

namespace Common
{
  public class LightmapIndex: MonoBehaviour
  {
    public int Index
    {
      get { return _index; }
      set { _index = value; }
    }
    
    public Vector4 ScaleOffset
    {
      get { return _scaleOffset; }
      set { _scaleOffset = value; }
    }

    [SerializeField]
    private Vector4 _scaleOffset;

    /// <summary>
    /// Stays -1 until assigned.
    /// </summary>
    [SerializeField]
    private int _index = -1;
  }
}
