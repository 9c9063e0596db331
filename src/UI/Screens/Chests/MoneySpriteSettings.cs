/*
 * Serializable inspector settings for one money type's reward icon: a rotation, an outline alpha
 * curve and a money code that defaults to Bio. The interface exposes only the code and the
 * rotation.
 */
using ServerSide;
using UnityEngine;

namespace UI.Screens.Chests
{
    [System.Serializable]
    public class MoneySpriteSettings : IResourceItemRotationInfo
    {
        public float Rotation;
        public AnimationCurve OutlineAlphaAnimation;
        public AdminInfo.MoneyCodes Code = AdminInfo.MoneyCodes.MoneyCodeBio;

        AdminInfo.MoneyCodes IResourceItemRotationInfo.Code
        {
            get { return Code; }
        }

        float IResourceItemRotationInfo.Rotation
        {
            get { return Rotation; }
        }
    }
}
