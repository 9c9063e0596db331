// Stand-in for the engine's UnityEngine.Rendering.CommandBuffer: records the names of the commands added; runs none.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class CommandBuffer : IDisposable
    {
        private readonly List<string> _commands = new List<string>();

        public CommandBuffer()
        {
            name = string.Empty;
        }

        public string name { get; set; }
        /// <summary>
        /// Dispose only empties the list of recorded names, while Unity releases the buffer's
        /// native memory.
        /// </summary>
        public void Dispose() { _commands.Clear(); }
        public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) { _commands.Add("SetRenderTarget"); }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { _commands.Add("ClearRenderTarget"); }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass) { _commands.Add("DrawRenderer"); }
        public void SetGlobalFloat(string name, float value) { _commands.Add("SetGlobalFloat"); }
        public void SetGlobalVector(string name, Vector4 value) { _commands.Add("SetGlobalVector"); }
        public void SetGlobalColor(string name, Color value) { _commands.Add("SetGlobalColor"); }
        public void SetGlobalMatrix(string name, Matrix4x4 value) { _commands.Add("SetGlobalMatrix"); }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { _commands.Add("SetGlobalTexture"); }
    }
}
