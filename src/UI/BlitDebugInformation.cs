using UnityEngine;

namespace UI
{
    /// <summary>
    /// One logged blit: where it went and a copy of what it produced.
    /// </summary>
    public class BlitDebugInformation
    {
        public BlitDebugInformation(string targetName, RenderTexture resultTexture)
        {
            TargetName = targetName;
            ResultTexture = resultTexture;
        }

        public string TargetName { get; private set; }

        public RenderTexture ResultTexture { get; private set; }

        public override string ToString()
        {
            return TargetName;
        }
    }
}
