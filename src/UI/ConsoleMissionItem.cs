/*
 * Fills a console row with a title and one button per fight of a mission, mine or terror entry;
 * each button reports the chosen fight through the callback passed to Init.
 */
using System;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class ConsoleMissionItem : MonoBehaviour
	{
		[SerializeField] private Text MissionTitleLabel;
		[SerializeField] private Button FightButtonPrefab;
		
		[SerializeField] private Transform FightButtonsLayout;

		public void Init(Mission mission, Action<int, int> onClickCallback)
		{
			MissionTitleLabel.text = mission.Title;

			// Mission fights are numbered from 1, so the callback receives mission.Id and 1 for
			// the first fight.
			for (var i = 1; i <= mission.Fights.Count; i++)
			{
			 	// Copied on each iteration so each click handler captures its own number rather
			 	// than the shared loop variable.
			 	var fightNumber = i;
				var button = Instantiate(FightButtonPrefab, FightButtonsLayout, false);
				button.onClick.AddListener(() => onClickCallback.Invoke(mission.Id, fightNumber));

				var text = button.GetComponentInChildren<Text>();
				if (text != null)
					text.text = fightNumber.ToString();
			}
		}

		public void Init(MineFights mission, Action<int, int> onClickCallback)
		{
			MissionTitleLabel.text = mission.LeaderUnit.Title;

			for (var i = 1; i <= mission.Fights.Count; i++)
			{
				var fightNumber = i;
				var button = Instantiate(FightButtonPrefab, FightButtonsLayout, false);
				button.onClick.AddListener(() => onClickCallback.Invoke(mission.Id, fightNumber));

				var text = button.GetComponentInChildren<Text>();
				if (text != null)
					text.text = fightNumber.ToString();
			}
		}
		
		public void Init(Terror terror, Action<Terror, int> onClickCallback)
		{
			MissionTitleLabel.text = terror.GetTitle();

			// Unlike the other overloads, the callback gets a zero-based index and the terror
			// itself; only the label adds 1, so fight 0 shows as 1.
			for (var i = 0; i < terror.Fights.Count; i++)
			{
				var fightNumber = i;
				var button = Instantiate(FightButtonPrefab, FightButtonsLayout, false);
				button.onClick.AddListener(() => onClickCallback.Invoke(terror, fightNumber));

				var text = button.GetComponentInChildren<Text>();
				if (text != null)
					text.text = (fightNumber + 1).ToString();
			}
		}
	}
}
