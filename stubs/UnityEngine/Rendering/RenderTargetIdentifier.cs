// Stand-in for the engine's UnityEngine.Rendering.RenderTargetIdentifier.
namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        private readonly BuiltinRenderTextureType _type;
        private readonly int _nameID;
        private readonly Texture _texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            _type = type;
            _nameID = -1;
            _texture = null;
        }

        public RenderTargetIdentifier(string name)
        {
            _type = BuiltinRenderTextureType.None;
            _nameID = Shader.PropertyToID(name);
            _texture = null;
        }

        public RenderTargetIdentifier(int nameID)
        {
            _type = BuiltinRenderTextureType.None;
            _nameID = nameID;
            _texture = null;
        }

        public RenderTargetIdentifier(Texture tex)
        {
            _type = BuiltinRenderTextureType.None;
            _nameID = -1;
            _texture = tex;
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type); }
        public static implicit operator RenderTargetIdentifier(string name) { return new RenderTargetIdentifier(name); }
        public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(nameID); }
        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }

        public override string ToString()
        {
            return string.Format("Type {0} NameID {1} Texture {2}", _type, _nameID, _texture);
        }
    }
}
