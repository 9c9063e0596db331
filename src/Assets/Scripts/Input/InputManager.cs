/*
 * Touch and pinch events are carried as immutable records through two static subjects that any
 * code can subscribe to or publish on. The subjects, the float buffers and the cached instance are
 * all static, so every InputManager shares them and they survive scene loads. Instance resolves
 * one component on first access and reuses it after that.
 */
using System;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace Assets.Scripts.Input
{
    public sealed class InputManager : MonoBehaviour 
    {
        void Update()
        {
        }
#region Public API
        /// <summary>
        /// Immutable snapshot of one touch: the phase and the x, y position given at construction.
        /// The fields are readonly, so a subscriber can keep the object without it changing later.
        /// </summary>
        public class TouchData
        {
            public TouchData(TouchPhase phase, float x, float y)
            {
                Phase = phase;
                this.x = x;
                this.y = y;
            }
            public readonly TouchPhase Phase;
            public readonly float x;
            public readonly float y;
        }

        /// <summary>
        /// Same shape as TouchData but with a PinchPhase, so pinch subscribers get a Begin, Change
        /// or End stage plus a position.
        /// </summary>
        public class PinchData
        {
            public PinchData(PinchPhase phase, float x, float y)
            {
                Phase = phase;
                this.x = x;
                this.y = y;
            }
            public readonly PinchPhase Phase;
            public readonly float x;
            public readonly float y;
        }
        
    	public enum PinchPhase
        {
            Begin,
            Change,
			End
        }
        
        public enum TouchPhase
	    {
            Begin,
			Move,
			End
        }

        /// <summary>
        /// Created once for the whole program, so subscriptions stay attached no matter which
        /// InputManager instance is alive.
        /// </summary>
        public static readonly UnitySubject<TouchData> Touches = new UnitySubject<TouchData>();
		
        public static readonly UnitySubject<PinchData> Pinches = new UnitySubject<PinchData>();
		 
        /// <summary>
        /// Holds 96 floats laid out as 32 groups of three; the pinch buffer holds 32 floats.
        /// </summary>
        private static float[] _touches = new float[32*3];
        private static float[] _pinches = new float[32];

        private static InputManager _instance;
        private Boolean _enabled = true;
        
        

        public bool MouseDown
        {
            get;
            private set;
        }
        public Vector2 MousePosition
        {
            get;
            private set;
        }

        public bool Enabled
        {
            get
            {
                return _enabled;   
            }
            set
            {
                _enabled = value;
            }
        }
        
        public static InputManager Instance
        {
            get
            {
                // Lookup order is the cached static field, then any InputManager already in the
                // loaded scenes, and only then a new GameObject named "_InputManager".
                // FindObjectOfType scans the scene, so the result is cached.
                if (_instance == null)
                {
                    _instance = FindObjectOfType(typeof(InputManager)) as InputManager;

                    if (_instance == null)
                    {
                        GameObject instanceObj = new GameObject("_InputManager");
                        _instance = instanceObj.AddComponent<InputManager>();
                        // DontDestroyOnLoad applies only to the object created here, not to one
                        // found in the scene. If a cached object is destroyed, Unity's overloaded
                        // null comparison makes the getter search again.
                        DontDestroyOnLoad(instanceObj);
                    }
                }

                return _instance;
            }
        }
        
#endregion
    }
}
