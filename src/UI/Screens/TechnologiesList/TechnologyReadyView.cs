/*
 * Shows a technology that has just been learned. InitWithContext takes a storage technology from
 * the context and fills in the title, the main icon, the optional extra icon and the profit list.
 * The extra icon is hidden when there is no additional picture. The profit container is cleared
 * before it is refilled, so rows from an earlier opening do not remain.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.TechnologiesList
{
    [UiScreen (Type = ScreenType.TechnologyReady)]
    public class TechnologyReadyView : MonoBehaviour, IInitWithContext
    {
        [SerializeField]
        private ContainerManager _profitsContainer;
        [SerializeField]
        private Text _techTitle;
        [SerializeField]
        private Image _techIcon;
        [SerializeField]
        private Image _additionalIcon;

        public void InitWithContext(object context)
        {
            ServerData.Technology technology = context.GetFromContext<ServerData.Technology>();

            _techTitle.text = technology.Title;
            _techIcon.sprite = AtlasManager.Load(technology.Picture);
            _additionalIcon.enabled = !string.IsNullOrEmpty(technology.AdditionalPicture);
            _additionalIcon.sprite = Resources.Load<Sprite>(technology.AdditionalPicture);
            _profitsContainer.Clear();
            _profitsContainer.FillWithItems(technology.Profits, (profit, go) =>
            {
                var benefit = go.GetComponent<TechnologyBenefit>();
                benefit.Initialize(profit.Description, profit.Type, null);
            });
        }
    }
}
