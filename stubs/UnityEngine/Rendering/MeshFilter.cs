// Stand-in for the engine's UnityEngine.MeshFilter.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh _sharedMesh;
        private bool _instanced;

        public Mesh sharedMesh
        {
            get { return _sharedMesh; }
            set
            {
                _sharedMesh = value;
                _instanced = false;
            }
        }

        // The first read makes the filter's own copy, as the engine does.
        public Mesh mesh
        {
            get
            {
                if (!_instanced && _sharedMesh != null)
                {
                    Mesh copy = _sharedMesh.Copy();
                    copy.name = _sharedMesh.name + " Instance";
                    _sharedMesh = copy;
                }
                else if (_sharedMesh == null)
                {
                    _sharedMesh = new Mesh();
                }
                _instanced = true;
                return _sharedMesh;
            }
            set
            {
                _sharedMesh = value;
                _instanced = true;
            }
        }
    }
}
