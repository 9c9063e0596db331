/*
 * A button showing the best crafted item for its serialized skill name, with that item's value for
 * the skill, and opening the craft screen for it. The display refreshes on enable, on each change
 * to the user's items, and on each EVENT_ANIMATION_ENDED. Only that last path passes a row, and a
 * row with the same skill code starts a short delayed blink of the shown item. OpenScreen passes
 * the title phrase and skill name to CraftScreen through the context.
 */
using System.Collections;
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using ServerSide;
using UI.Screens.Common;
using Yarx;

namespace UI.Screens.Helicopters 
{
	public class OpenCraftScreenButton : MonoBehaviour 
	{
		[SerializeField]
		private string					_screenTitlePhrase;
		[SerializeField]
		private string					_skillName;
		[SerializeField]
		private Text					_skillValue;
		[SerializeField]
		private CraftItemPart			_item;
		private CompositeDisposable		_subscriptions;
		[SerializeField]
		private float					_delayBeforeBlink	= 0.3f;
		
		public void OnEnable() 
		{
		
			_subscriptions	= new CompositeDisposable 
			{
				CommandsStreams.Main.Subscribe<CraftRow>(CraftRow.EVENT_ANIMATION_ENDED, UpdateSkillValue),
				UserInfo.GetUserInfo().Items.Subscribe((a, b) => {UpdateSkillValue();})
			};
			UpdateSkillValue();
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
		
		private void UpdateSkillValue(CraftRow row = null)
		{
			var bestItem			= CraftHelper.GetBestCraftedItem(_skillName);
			if (bestItem != null) 
			{
				_item.Initialize(bestItem);
				var skill			= bestItem.CommonSkills.FirstOrDefault(s => s.Key.Code == _skillName);
				_skillValue.text	= skill.Value.ToString();
			}
			else
			{
				_skillValue.text	= string.Empty;
			}

			// Refreshes from item changes or OnEnable pass no row and never blink.
			var shouldUseBlink		= row != null && row.SkillCode.Equals(_skillName);
			if (shouldUseBlink)
			{
				StartCoroutine(Blink());
			}
		}

		private IEnumerator Blink()
		{
			// Waits _delayBeforeBlink seconds, 0.3 by default, before the blink.
			yield return new WaitForSeconds(_delayBeforeBlink);
			_item.ShowBlink();
		}
		
		public void OpenScreen()
		{
			var storage				= Storage.GetStorage();
			var title				= storage.Phrases.FindValue(phrase => phrase.Code == _screenTitlePhrase);
			// CraftScreen.InitWithContext reads these two values back by type, a string for the
			// skill and a Phrases for the title.
			var context				= Utils.WrapToContext(title, _skillName);
			UIManager.OpenScreen(ScreenType.CraftScreen, context, true, false);
		}
	}
}
