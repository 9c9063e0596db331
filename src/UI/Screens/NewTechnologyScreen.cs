/*
 * A popup that shows a technology's title (also copied into every Text under the title object),
 * description and atlas picture. It fills one benefit row per profit with the profit's text and an
 * animator "Type" state, and Close sends "UIManager.back".
 */
using System.Collections.Generic;
using ServerData;
using Tools;
using UI.Screens.TechnologiesList;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common;

namespace UI.Screens
{
	[UiScreen(Type = ScreenType.NewTechnologyPopup)]
	public class NewTechnologyScreen : MonoBehaviour, IInitWithContext
	{
		public const int MAX_VISIBLE_BENEFITS = 4;

		[SerializeField]
		Text _title;
		[SerializeField]
		Text _description;
		[SerializeField]
		Image _image;
		[SerializeField]
		List<GameObject> _benefits;
			
		public virtual void InitWithContext(object context)
		{
			var technology = context.GetFromContext<Technology>();
			
			_title.text = technology.Title;
			foreach (var extraTitle in _title.GetComponentsInChildren<Text>())
			{
				extraTitle.text = technology.Title;
			}
			_description.text = technology.Description;
			_image.sprite = AtlasManager.Load(technology.Picture);
			
			// All rows are hidden first so that rows left from an earlier technology with more
			// profits do not stay visible.
			_benefits.ForEach(benefit => { benefit.SetActive(false); });
			for (int i = 0; i < technology.Profits.Count; i++)
			{
				var profit = technology.Profits[i];
				var benefit = _benefits[i];
				benefit.SetActive(true);
				benefit.GetComponent<Text>().text = profit.Description;
				var state = TechnologyBenefit.BenefitAnimatorStateByType[profit.Type];
				benefit.GetComponent<Animator>().SetInteger("Type", state);
				
				// The limit is checked after the row is filled, so the loop stops once index 4 has
				// been filled, and _benefits needs a row for every index reached.
				if (i >= MAX_VISIBLE_BENEFITS)
					break;
			}
		}

		public void Close()
		{
			CommandsStreams.Main.OnNext("UIManager.back");
		}
	}
}
