/*
 * Reward tile with a selected state mirrored to the animator's isActive flag; every Init starts it
 * unselected.
 */
using UnityEngine;
using Yarx;

namespace UI.Screens.MissionRewards {
	public class TerrorRewardItem : RewardItemBase
	{
	    public bool Selected;

	    public override void Init(RewardData reward)
	    {
	        base.Init(reward);
	        MarkAsActive(false);
	    }

	    public void MarkAsActive(bool selected)
	    {
	        _animator.SetBool("isActive", selected);
	        Selected = selected;
	    }
    }
}
