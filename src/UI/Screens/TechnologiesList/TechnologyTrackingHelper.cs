/*
 * Picks and reports which technology is tracked, considering only technologies in the Available or
 * Learning state. CanBeTracked filters the user's technologies. UpdateCurrentTrackingTech keeps
 * any tracked candidate; if there is none, it sends a track command for the candidate with the
 * highest priority. When the server confirms the command, EVENT_TECH_TRACKING_SET is raised on the
 * main stream with the tech id.
 */
using System.Collections.Generic;
using System.Linq;
using ServerSide;
using ServerSide.Commands;
using UI.Screens.Common;
using UnityEngine.Assertions;

namespace UI.Screens.TechnologiesList
{
	public static class TechnologyTrackingHelper
	{
		public const string EVENT_TECH_TRACKING_SET = "TechnologyTrackingHelper.EventTechTrackingSet";
		private static readonly List<UserInfo.Technology.StateE> _targetSates = new List<UserInfo.Technology.StateE>
		{
			UserInfo.Technology.StateE.Available,
			UserInfo.Technology.StateE.Learning
		};

		public static void UpdateCurrentTrackingTech(ServerSide.UserInfo userInfo)
		{
			var techs = GetAvailableToTrackTechs(userInfo);

			// Returns early so an existing tracked candidate is never replaced. A tracked tech in
			// any other state does not count here.
			if (techs.Any(t => t.Tracking.CurrentValue))
			{
				return; //we have valid tracking tech already
			}

			// Highest TrackingPriority wins, and ties keep list order because OrderByDescending is
			// stable. With no candidates, no command is sent.
			var firstOkTech = techs.OrderByDescending(t => t.StorageTech.TrackingPriority).FirstOrDefault();
			if (firstOkTech != null)
			{
				TrackTechnology(firstOkTech.Id);
			}
		}

		public static bool HasTrackingTechnology(UserInfo userInfo)
		{
			return GetCurrentTrackingTechnology(userInfo) != null;
		}

		public static UserInfo.Technology GetCurrentTrackingTechnology(UserInfo userInfo)
		{
			return GetAvailableToTrackTechs(userInfo)
				.FirstOrDefault(t => t.Tracking.CurrentValue);
		}

		public static void TrackTechnology(int techId)
		{
			var command = new TrackTechnologyCommand(techId)
			{
				OnSuccess = _ =>
				{
					// Listeners receive the tech id only after the server reports success. Errors
					// are only logged.
					CommandsStreams.Main.OnNext(EVENT_TECH_TRACKING_SET, techId);
				},
				OnError = UnityEngine.Debug.LogError
			};
			CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
		}

		public static bool CanBeTracked(UserInfo.Technology technology)
		{
			return _targetSates.Contains(technology.State.CurrentValue);
		}

		private static IEnumerable<UserInfo.Technology> GetAvailableToTrackTechs(UserInfo userInfo)
		{
			return userInfo.Technologies.Where(CanBeTracked);
		}
	}
}
