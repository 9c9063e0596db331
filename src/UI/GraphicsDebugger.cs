using System.Collections.Generic;

namespace UI
{
    /// <summary>
    /// Blits logged for the debug console during the frame after ShouldLogNextFrame is set.
    /// </summary>
    public static class GraphicsDebugger
    {
        public static readonly List<BlitDebugInformation> LastLoggedBlits = new List<BlitDebugInformation>();

        public static bool ShouldLogNextFrame;

        public static void Clear()
        {
            ShouldLogNextFrame = false;
            LastLoggedBlits.Clear();
        }
    }
}
