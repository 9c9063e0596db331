/*
 * A virtual list screen of craft rows for one skill. InitWithContext takes the skill code and an
 * optional title phrase from the context, then Initialize builds a CraftItemsAdapter; UpdateItem
 * binds each row to its recipe and RepaintItem sets its transparency. While the screen is enabled,
 * it answers each EVENT_ANIMATION_ENDED by publishing EVENT_BLINK for the following recipe in
 * grade order. OnDisable unlocks scrolling, resets the list position and releases the camera
 * target and the subscription.
 */
using Assets.Scripts.Common;
using UI.Screens.Common;
using UI.Screens.PlayerProfile;
using UIExtension.Controllers;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.Helicopters
{
	[UiScreen(Type = ScreenType.CraftScreen)]
	public class CraftScreen : VirtualList, IInitWithContext
	{
		[SerializeField]
		private Text			_text;
		[SerializeField]
		private RawImage		_background;
		
		private CompositeDisposable	_subscriptions;
		private string				_skillCode;
		
		public void OnEnable()
		{
			ScreenModelView.SetCameraTarget(_background, ScreenType.CraftScreen);
			CommandsStreams.Main.OnNext<ServerData.Helicopter>("HelicopterScreenBase.OnSelected", null);
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<CraftRow>(CraftRow.EVENT_ANIMATION_ENDED, OnCraftAnimationEnded)
			};
		}
		
		protected override void OnDisable() 
		{
			// A row turns off its parent ScrollRect during a craft, so scrolling is switched back
			// on before the screen goes away.
			EnableScrollRect();
			SetPosition(0);
			base.OnDisable();
			ScreenModelView.UnsetCameraTarget(ScreenType.CraftScreen);
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		public void EnableScrollRect()
		{
			var scrollRect			= ScrollRect.GetComponent<ScrollRect>();
			scrollRect.enabled		= true;
		}
		protected override void UpdateItem(GameObject go, object data) 
		{
			go.GetComponent<CraftRow>().Initialize(data as ServerData.ItemRecipes, _skillCode);
		}

		protected override void RepaintItem(GameObject item, float value) 
		{
			item.GetComponent<CraftRow>().UpdateTransparency(value);
		}

		private void OnCraftAnimationEnded(CraftRow craftRow)
		{
			// The adapter is always a CraftItemsAdapter here, as Initialize sets; a null result
			// means the crafted recipe was last, and nothing blinks.
			var nextRecipe				= (_adapter as CraftItemsAdapter).GetNext(craftRow.Recipe);
			if (nextRecipe != null)
			{
				CommandsStreams.Main.OnNext(CraftRow.EVENT_BLINK, nextRecipe);
			}
		}

		public void InitWithContext(object context)
		{
			var skillName 			= Utils.GetFromContext<string>(context);
			var title				= Utils.GetFromContext<ServerData.Phrases>(context);
			if (title != null)
			{
				_text.text = title.Text;
			}
	
			Initialize(skillName);
		}
		
		public void Initialize(string skillCode) 
		{
			// _skillCode is set before the adapter, so UpdateItem passes the new code to the rows
			// it binds.
			SetAdapter(new CraftItemsAdapter(_skillCode = skillCode));
		}
	}
}
