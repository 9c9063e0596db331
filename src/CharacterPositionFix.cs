/*
 * Aligns this character's animation in response to Mecanim events that arrive on the main command
 * stream. Events are subscribed in OnEnable and released in OnDisable. An event is acted on only
 * when its source name matches this object's name. "LoopRandom" picks a random loop variant, and
 * "MatchTargetN" snaps the root onto the Nth configured transform over a normalized time window.
 */
using UnityEngine;
using System.Collections.Generic;

using Yarx;

public class CharacterPositionFix : MonoBehaviour
{
	public GameObject objReceiver;

    [System.Serializable]
    public class charWalkPos {
        public Transform obj;
        /// <summary>
        /// matchStart and matchEnd are the normalized animation times passed to
        /// Animator.MatchTarget, so the alignment is spread over that part of the clip.
        /// </summary>
        public float matchStart = 0;
        public float matchEnd;
    }

    public List<charWalkPos> positions;

    Animator animator;

	private CompositeDisposable _subscriptions;

    void OnEnable()
    {
        animator = gameObject.GetComponent<Animator>();
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEventReceived));
    }

    void OnDisable()
    {
		_subscriptions.Dispose();
    }

	void OnMecanimEventReceived(string mecanimEvent, GameObject source)
	{
		// Names are compared rather than object references, so any object with the same name as
		// this one also passes this filter.
		if (gameObject.name.CompareTo(source.name) != 0)
			return;

		if (mecanimEvent == "LoopRandom")
			OnLoopRandom(source);
		else if (mecanimEvent.Contains("MatchTarget"))
			OnMatchTarget(mecanimEvent, source);
	}

    void OnLoopRandom(GameObject source)
    {
        // The integer Range excludes its upper bound, so loopRandom gets a value from 0 to 4.
        int loopRand = UnityEngine.Random.Range(0, 5);
        animator.SetInteger("loopRandom", loopRand);
    }

    void OnMatchTarget(string mecanimEvent, GameObject source)
    {
        // Event suffixes are 1-based. For example, "MatchTarget2" matches when i is 2 and aligns
        // to positions[1], which is why the loop runs up to and including Count.
        for (int i=0;i<=positions.Count;i++)
        {
            string Matchtarget = "MatchTarget" + i;

            if (mecanimEvent == Matchtarget)
            {
                animator.MatchTarget(positions[i - 1].obj.position,
                    positions[i - 1].obj.rotation,
                    AvatarTarget.Root,
                    new MatchTargetWeightMask(Vector3.one, 1.0f),
                    positions[i - 1].matchStart,
                    positions[i - 1].matchEnd);
            }
        }

    }
}
