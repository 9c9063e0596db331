/*
 * Inline prefab component that looks up a damage type by the code passed in args[0] and shows that
 * type's icon sprite.
 */
using System.Linq;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.TextWithInlinedObjects
{
    public class TextDamageIcon : MonoBehaviour, IInlinedTextObject
    {
        [SerializeField] private Image _damageTypeIcon;

        public void Initialize(params object[] args)
        {
            string damageTypeCode = (string)args[0];

            Storage storage = Storage.GetStorage();

            // With no storage the icon keeps its current sprite.
            if (storage == null)
            {
                return;
            }

            // Uses the first type whose Code equals the argument; an unknown code leaves the icon
            // unchanged.
            DamageTypes damageType = storage.DamageTypes.Values.FirstOrDefault(type => type.Code == damageTypeCode);

            if(damageType != null)
            {
                Sprite sprite = damageType.LoadIconSprite();
                _damageTypeIcon.sprite = sprite;
            }
        }
    }
}
