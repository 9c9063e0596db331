#region Usings

using UnityEngine;

#endregion

namespace UI
{
    /// <summary>
    /// Настройки положения , поворота и масштаба 3D объекта на экрана
    /// </summary>
    public partial class ScreenModelViewSettings : MonoBehaviour
    {
        #region HideInInspector

        /// <summary>
        /// Настройка камеры
        /// </summary>
        [HideInInspector]
        public CameraSettings CameraSettings = new CameraSettings();

        /// <summary>
        /// Поворот модели в пространстве
        /// </summary>
        [HideInInspector]
        public Quaternion WorldRotation;

        /// <summary>
        /// Включить или нет анимацию у модели
        /// </summary>
        [HideInInspector]
        public bool EnableAnimator = true;

        #endregion

        #region Settings

        public string PrefabPath;

        #endregion

        #region PublicMethods

        /// <summary>
        /// CameraSettings is copied by reference, so both instances share one settings object
        /// afterwards. PrefabPath is not copied.
        /// </summary>
        public void CopyFrom(ScreenModelViewSettings source)
        {
            CameraSettings = source.CameraSettings;
            WorldPosition = source.WorldPosition;
            WorldRotation = source.WorldRotation;
            Scale = source.Scale;
            ParentLocalPosition = source.ParentLocalPosition;
            EnableAnimator = source.EnableAnimator;
        }

        /// <summary>
        /// Применяя сеттинги
        /// </summary>
        public void Apply()
        {
            // The values are applied in world space, except Scale, which is written to localScale.
            transform.position = WorldPosition;
            transform.rotation = WorldRotation;
            transform.localScale = Scale;

            // Only an Animator on this same object is toggled, not one on a child.
            var animator = transform.GetComponent<Animator>();
            if (animator != null)
            {
                animator.enabled = EnableAnimator;
            }
        }

        #endregion
    }
}
