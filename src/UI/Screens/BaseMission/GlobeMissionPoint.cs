/*
 * Sets a globe mission marker's animator to show whether its sector is a side mission and, for
 * mine sectors, which mine type. The mine found during Initialize is kept so the same values can
 * be restored on each enable.
 */
using System;
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
namespace UI.Screens.BaseMission
{
	public class GlobeMissionPoint : MonoBehaviour
	{
		[SerializeField]
		private Animator _animator;
		private GlobeSectors _sector;
		private Mines _mine;

		public void Initialize(GlobeSectors sector)
		{
			_sector = sector;
			// The ?? operator tests the plain C# reference rather than Unity's destroyed-object
			// equality, so only an unassigned field triggers the child lookup.
			_animator = _animator ?? GetComponentInChildren<Animator>();
			_animator.SetBool("SideMission", _sector.IsAddMission);

			if(_sector.IsAddMission && _sector.Type == GlobeSectors.TypeE.mine)
			{
				var mines = Storage.GetStorage().Mines;
				_mine = mines.FindValue(someMine => someMine.Sector == _sector);
				if(_mine != null)
				{
					_animator.SetInteger("SideMissionType", _mine.Type.Code);
				}
			}
		}

		private void OnEnable()
		{
			if(_sector == null)
			{
				return;
			}
			_animator.SetBool("SideMission", _sector.IsAddMission);
			if(_mine != null)
			{
				_animator.SetInteger("SideMissionType", _mine.Type.Code);
			}
		}
	}
}
