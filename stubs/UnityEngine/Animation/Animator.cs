// Stand-in for the engine's UnityEngine.Animator: keeps parameter values and the state each layer plays; animates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private const float DefaultStateLength = 1f;

        private class Parameter
        {
            public AnimatorControllerParameterType Type;
            public float Float;
            public int Int;
            public bool Bool;
        }

        private class LayerState
        {
            public int FullPathHash;
            public int ShortNameHash;
            public float Length = DefaultStateLength;
            public float Time;
        }

        private static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();

        private readonly Dictionary<int, Parameter> _parameters = new Dictionary<int, Parameter>();
        private readonly Dictionary<int, LayerState> _layers = new Dictionary<int, LayerState>();
        private readonly Dictionary<int, Vector3> _ikPositions = new Dictionary<int, Vector3>();
        private readonly Dictionary<int, Quaternion> _ikRotations = new Dictionary<int, Quaternion>();
        private readonly Dictionary<int, float> _ikPositionWeights = new Dictionary<int, float>();
        private readonly Dictionary<int, float> _ikRotationWeights = new Dictionary<int, float>();
        private readonly Dictionary<int, Vector3> _ikHintPositions = new Dictionary<int, Vector3>();
        private readonly Dictionary<int, float> _ikHintWeights = new Dictionary<int, float>();
        private RuntimeAnimatorController _controller;
        private bool _initialized;
        private float _lastSample = -1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return _controller; }
            set
            {
                _controller = value;
                ResetParameters();
                _layers.Clear();
            }
        }

        public Avatar avatar { get; set; }

        public float speed { get; set; } = 1f;

        public AnimatorUpdateMode updateMode { get; set; }

        public bool keepAnimatorControllerStateOnDisable { get; set; }

        public bool isInitialized
        {
            get { return _initialized; }
        }

        // The engine hashes names with CRC32; the same values come out here.
        public static int StringToHash(string name)
        {
            if (name == null)
            {
                name = string.Empty;
            }
            uint crc = 0xFFFFFFFF;
            for (int i = 0; i < name.Length; i++)
            {
                int c = name[i];
                if (c < 0x80)
                {
                    crc = Crc(crc, (byte)c);
                }
                else
                {
                    foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name[i].ToString()))
                    {
                        crc = Crc(crc, b);
                    }
                }
            }
            int hash = (int)~crc;
            lock (s_names)
            {
                s_names[hash] = name;
            }
            return hash;
        }

        private static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return crc;
        }

        private static string NameOf(int id)
        {
            string name;
            lock (s_names)
            {
                return s_names.TryGetValue(id, out name) ? name : id.ToString();
            }
        }

        private void ResetParameters()
        {
            _parameters.Clear();
            if (_controller == null)
            {
                return;
            }
            foreach (AnimatorControllerParameter p in _controller._parameters)
            {
                Parameter value = new Parameter();
                value.Type = p.type;
                value.Float = p.defaultFloat;
                value.Int = p.defaultInt;
                value.Bool = p.defaultBool;
                _parameters[StringToHash(p.name)] = value;
            }
        }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                List<AnimatorControllerParameter> result = new List<AnimatorControllerParameter>();
                foreach (KeyValuePair<int, Parameter> pair in _parameters)
                {
                    AnimatorControllerParameter p = new AnimatorControllerParameter();
                    p.name = NameOf(pair.Key);
                    p.type = pair.Value.Type;
                    if (_controller != null)
                    {
                        foreach (AnimatorControllerParameter declared in _controller._parameters)
                        {
                            if (declared.name == p.name)
                            {
                                p.defaultFloat = declared.defaultFloat;
                                p.defaultInt = declared.defaultInt;
                                p.defaultBool = declared.defaultBool;
                            }
                        }
                    }
                    result.Add(p);
                }
                return result.ToArray();
            }
        }

        public int parameterCount
        {
            get { return _parameters.Count; }
        }

        /// <summary>
        /// Setting a name the controller never declared adds a new parameter of that type here, so
        /// it counts in parameterCount; Unity instead warns that the parameter does not exist and
        /// stores nothing.
        /// </summary>
        private Parameter Param(int id, AnimatorControllerParameterType type)
        {
            Parameter p;
            if (!_parameters.TryGetValue(id, out p))
            {
                p = new Parameter();
                p.Type = type;
                _parameters[id] = p;
            }
            return p;
        }

        private Parameter Find(int id)
        {
            Parameter p;
            return _parameters.TryGetValue(id, out p) ? p : null;
        }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { Param(id, AnimatorControllerParameterType.Bool).Bool = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }

        public bool GetBool(int id)
        {
            Parameter p = Find(id);
            return p != null && p.Bool;
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>
        /// A set trigger stays set until ResetTrigger, since no transition ever consumes it in this
        /// stub.
        /// </summary>
        public void SetTrigger(int id) { Param(id, AnimatorControllerParameterType.Trigger).Bool = true; }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { Param(id, AnimatorControllerParameterType.Trigger).Bool = false; }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { Param(id, AnimatorControllerParameterType.Int).Int = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }

        public int GetInteger(int id)
        {
            Parameter p = Find(id);
            return p != null ? p.Int : 0;
        }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Param(id, AnimatorControllerParameterType.Float).Float = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }

        public float GetFloat(int id)
        {
            Parameter p = Find(id);
            return p != null ? p.Float : 0f;
        }

        private float Now
        {
            get { return updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time; }
        }

        // State time runs while the animator is enabled and active, scaled by speed.
        private void Advance()
        {
            float now = Now;
            if (_lastSample >= 0f && now > _lastSample && isActiveAndEnabled)
            {
                AdvanceBy(now - _lastSample);
            }
            _lastSample = now;
        }

        private void AdvanceBy(float deltaTime)
        {
            foreach (LayerState state in _layers.Values)
            {
                state.Time += deltaTime * speed;
            }
        }

        private LayerState Layer(int layerIndex)
        {
            LayerState state;
            if (!_layers.TryGetValue(layerIndex, out state))
            {
                state = new LayerState();
                _layers[layerIndex] = state;
            }
            return state;
        }

        /// <summary>
        /// Only layer times move here; unlike Unity's Update, no transitions are evaluated and no
        /// pose is sampled.
        /// </summary>
        public void Update(float deltaTime)
        {
            Advance();
            AdvanceBy(deltaTime);
        }

        public void Rebind()
        {
            ResetParameters();
            _layers.Clear();
            _lastSample = Now;
            _initialized = true;
        }

        private static string LayerName(int layerIndex)
        {
            return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex;
        }

        private float LengthOf(string stateName)
        {
            if (_controller != null && stateName != null)
            {
                foreach (AnimationClip clip in _controller._clips)
                {
                    if (clip != null && clip.name == stateName && clip.length > 0f)
                    {
                        return clip.length;
                    }
                }
            }
            return DefaultStateLength;
        }

        public void Play(string stateName)
        {
            Play(stateName, -1, float.NegativeInfinity);
        }

        /// <summary>
        /// Any state name is entered, even one the controller lacks, where Unity warns that the
        /// state could not be found; the length comes from a clip with the short name, else one
        /// second.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            int layerIndex = layer < 0 ? 0 : layer;
            string shortName = stateName;
            string fullPath = stateName;
            int dot = stateName.LastIndexOf('.');
            if (dot >= 0)
            {
                shortName = stateName.Substring(dot + 1);
            }
            else
            {
                fullPath = LayerName(layerIndex) + "." + stateName;
            }
            Enter(layerIndex, StringToHash(fullPath), StringToHash(shortName), LengthOf(shortName), normalizedTime);
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            string name = NameOf(stateNameHash);
            int dot = name.LastIndexOf('.');
            string shortName = dot >= 0 ? name.Substring(dot + 1) : name;
            int shortHash = dot >= 0 ? StringToHash(shortName) : stateNameHash;
            Enter(layer < 0 ? 0 : layer, stateNameHash, shortHash, LengthOf(shortName), normalizedTime);
        }

        private void Enter(int layerIndex, int fullPathHash, int shortNameHash, float length, float normalizedTime)
        {
            Advance();
            LayerState state = Layer(layerIndex);
            bool same = state.FullPathHash == fullPathHash || state.ShortNameHash == shortNameHash;
            state.FullPathHash = fullPathHash;
            state.ShortNameHash = shortNameHash;
            state.Length = length;
            if (!float.IsNegativeInfinity(normalizedTime))
            {
                state.Time = normalizedTime * length;
            }
            else if (!same)
            {
                state.Time = 0f;
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance();
            LayerState state = Layer(layerIndex);
            float normalized = state.Length > 0f ? state.Time / state.Length : 0f;
            // The tag hash is always 0, speed 1 and loop false here, whatever the animator's speed
            // or the state's settings.
            return new AnimatorStateInfo(state.FullPathHash, state.ShortNameHash, 0, state.Length, normalized, 1f, false);
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            LayerState state = Layer(layerIndex);
            if (_controller != null)
            {
                foreach (AnimationClip clip in _controller._clips)
                {
                    if (clip != null && StringToHash(clip.name) == state.ShortNameHash)
                    {
                        // At most one clip is returned, always with weight 1, found by comparing
                        // the state's short-name hash with each clip name's hash.
                        return new[] { new AnimatorClipInfo(clip, 1f) };
                    }
                }
            }
            return new AnimatorClipInfo[0];
        }

        /// <summary>
        /// IK goals and hints are only stored; nothing reads them, so no pose changes.
        /// </summary>
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { _ikPositions[(int)goal] = goalPosition; }

        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { _ikRotations[(int)goal] = goalRotation; }

        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { _ikPositionWeights[(int)goal] = value; }

        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { _ikRotationWeights[(int)goal] = value; }

        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) { _ikHintPositions[(int)hint] = hintPosition; }

        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) { _ikHintWeights[(int)hint] = value; }

        // Nothing animates the root, so the match is applied at once.
        public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime)
        {
            // The body part and the start and target normalized times are ignored, and the weights
            // blend the current transform straight toward the target.
            Vector3 position = transform.position;
            Vector3 w = weightMask.positionXYZWeight;
            transform.position = new Vector3(
                Mathf.Lerp(position.x, matchPosition.x, w.x),
                Mathf.Lerp(position.y, matchPosition.y, w.y),
                Mathf.Lerp(position.z, matchPosition.z, w.z));
            transform.rotation = Quaternion.Slerp(transform.rotation, matchRotation, weightMask.rotationWeight);
        }

        internal override void OnEngineEnable()
        {
            base.OnEngineEnable();
            _initialized = true;
            _lastSample = Now;
        }

        internal override void OnEngineDisable()
        {
            Advance();
            base.OnEngineDisable();
            if (!keepAnimatorControllerStateOnDisable)
            {
                ResetParameters();
                _layers.Clear();
            }
        }
    }
}
