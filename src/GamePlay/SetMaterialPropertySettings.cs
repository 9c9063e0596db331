/*
 * Serializable, inspector-edited description of one material property change. It names the
 * triggering event, the target object and material index, the property name, and a value type
 * chosen by PropertyType. All four value fields are stored side by side whatever the type, and the
 * read-only properties expose each of them, so a consumer can read the one that fits PropertyType.
 */
using System;
using UnityEngine;

namespace GamePlay
{
    [Serializable]
    public class SetMaterialPropertySettings
    {
        #region Constants

        public enum MaterialPropertyType : byte
        {
            Int,
            Float,
            Curve,
            Vector4
        }

        #endregion

        #region Inspector fields

        [SerializeField]
        private string _eventTrigger;

        [SerializeField]
        private string _propertyName;

        [SerializeField]
        private MaterialPropertyType _propertyType;

        /// <summary>
        /// Index into the target's materials; no range check is made here.
        /// </summary>
        [SerializeField]
        private int _materialIndex;

        [SerializeField]
        private GameObject _gameObject;

        [SerializeField]
        private int _intValue;

        [SerializeField]
        private float _floatValue;

        [SerializeField]
        private AnimationCurve _curveValue;

        [SerializeField]
        private Vector4 _vector4Value;

        #endregion

        #region Properties

        public string PropertyName
        {
            get { return _propertyName; }
        }

        public MaterialPropertyType PropertyType
        {
            get { return _propertyType; }
        }

        public AnimationCurve Curve
        {
            get { return _curveValue; }
        }

        public int IntValue
        {
            get { return _intValue; }
        }

        public Vector4 Vector4Value
        {
            get { return _vector4Value; }
        }

        public float FloatValue
        {
            get { return _floatValue; }
        }

        public int MaterialIndex
        {
            get { return _materialIndex; }
        }

        public GameObject GameObject
        {
            get { return _gameObject; }
        }

        public string EventTrigger
        {
            get { return _eventTrigger; }
        }

        #endregion
    }
}
