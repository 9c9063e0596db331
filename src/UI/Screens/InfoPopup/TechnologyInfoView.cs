/*
 * Fills the technology info popup from a Technology in the context. It sets the title and the
 * picture loaded through AtlasManager, and hides every benefit label. It then shows one label per
 * profit with its description, and sets the label's animator "Type" integer from
 * TechnologyBenefit's type-to-state table.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using Tools;
using UI.Screens.TechnologiesList;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.InfoPopup
{
    [UiScreen(Type = ScreenType.TechnologyInfoPopup)]
    public class TechnologyInfoView : BaseInfoPopupView
    {
        [SerializeField] private List<GameObject> _benefits;


        private Technology _tech;


        public override void InitWithContext(object context)
        {
            _tech = context.GetFromContext<Technology>();

            _title.text = _tech.Title;
            _image.sprite = AtlasManager.Load(_tech.Picture);

            _benefits.ForEach(item => item.SetActive(false));

            for (int i = 0; i < _tech.Profits.Count; i++)
            {
                Technology.Profit benefit = _tech.Profits[i];
                var label = _benefits[i];

                label.SetActive(true);
                label.GetComponent<Text>().text = benefit.Description;

                var state = TechnologyBenefit.BenefitAnimatorStateByType[benefit.Type];

                label.GetComponent<Animator>().SetInteger("Type", state);

                // The check runs after the label at index i is filled. Index 4 is shown before the
                // break, so at most five benefits appear.
                if (i > 3) break;
            }
        }
    }
}
