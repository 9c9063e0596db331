/*
 * Handles a click on the technologies entry by picking one outcome in priority order. A technology
 * being learned opens its info screen; failing that, one ready for receiving is collected. Failing
 * that, when there is a tracked technology, no unvisited discount and every technology has been
 * visited, the laboratory opens with the tracked technology's info screen. Otherwise the
 * laboratory opens alone and the open-technologies sound event is sent.
 */
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using UnityEngine;

namespace UI.Screens.TechnologiesList
{
    public class TechnologyHandler : OpenScreenOnClick
    {
        protected override void PerformClickAction()
        {
	        var userInfo = AuthServer.Get().UserInfo.CurrentValue;
	        var technologies = userInfo.Technologies;
	        // Find returns the first match or null, so only the first learning or ready technology
	        // counts.
	        var learningTechnology = technologies.Find(item => item.State.CurrentValue == UserInfo.Technology.StateE.Learning);
	        var readyTechnology = technologies.Find(item => item.State.CurrentValue == UserInfo.Technology.StateE.ReadyForReceive);
            var trackingTechnology = TechnologyTrackingHelper.GetCurrentTrackingTechnology(userInfo);

            // If player have learning technology (as always one)
	        if (learningTechnology != null)
	        {
		        var context = Utils.WrapToContext(learningTechnology, true);
		        UIManager.OpenScreen(ScreenType.TechnologyInfo, context);
	            return;
	        }

            // If player have technology for receive opens (as always one)
	        if (readyTechnology != null)
	        {
	            TakeTechnology(readyTechnology);
	            return;
	        }

			// Check if player haven`t see any technology with discount 
			if (!userInfo.HasTechUnvisitedDiscount() && trackingTechnology != null)
			{
				// Holds when no technology is in the Unvisited learning state; an empty list also
				// passes.
				var hasUnvisitedTechnology = technologies.All(t => t.StorageTech.LearningState.CurrentValue != Technology.LearningStateE.Unvisited);
				if (hasUnvisitedTechnology)
				{
					var technologyContext = Utils.WrapToContext(trackingTechnology, true);
					// Both screens open in this order, and the sound event at the end of the
					// method is not sent on this path.
					UIManager.OpenScreen(ScreenType.Laboratory, Utils.WrapToContext(true), true);
					UIManager.OpenScreen(ScreenType.TechnologyInfo, technologyContext);
					return;
				}
			}

            // Otherwise open laboratory
            UIManager.OpenScreen(ScreenType.Laboratory, Utils.WrapToContext(true), true);
            CommandsStreams.Main.OnNext<BaseScene.SoundManager.ActionE>("SoundManager.EventSoundAction", BaseScene.SoundManager.ActionE.OpenTechnologies);
        }

        /// <summary>
        /// Does nothing unless the technology is ReadyForReceive. Otherwise it opens the ready
        /// screen with the storage technology, then sends TechCompleteCommand on the main command
        /// stream; success does nothing here and errors are logged.
        /// </summary>
        public static void TakeTechnology(UserInfo.Technology technology)
        {
            if (technology.State.CurrentValue != UserInfo.Technology.StateE.ReadyForReceive)
            {
                return;
            }
            var storageTechnology = technology.StorageTech;
	        var context = Utils.WrapToContext(storageTechnology);
            UIManager.OpenScreen(ScreenType.TechnologyReady, context);
	        var cmd = new TechCompleteCommand(storageTechnology.Id) {
			    OnSuccess = data => { },
			    OnError = Debug.LogError
		    };
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", cmd);
        }
    }
}
