// Stand-in for the engine's UnityEngine.ShaderVariantCollection.
namespace UnityEngine
{
    public sealed class ShaderVariantCollection : Object
    {
        public ShaderVariantCollection()
        {
        }

        public bool isWarmedUp { get; private set; }

        /// <summary>
        /// Sets the flag only and compiles no variants.
        /// </summary>
        public void WarmUp()
        {
            isWarmedUp = true;
        }
    }
}
