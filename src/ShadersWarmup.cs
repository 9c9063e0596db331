/*
 * Warms shader variant collections at startup according to the current local mission. One mission
 * id gets its own collection. Any other mission gets the base collection plus, unless it is the
 * base defense mission, the collection for its faction id.
 */
using ServerData;
using UI;
using UnityEngine;

public class ShadersWarmup : MonoBehaviour {
    public const int BASE_DEFENSE_MISSION = 1512;
    public const int ANNA_MISSION = 1773;
	public const int BANDITS = 1217;
    public const int XSI = 1218;
    public const int LEGION = 2767;
    
    [SerializeField] private ShaderVariantCollection _baseDefenseMission;
	[SerializeField] private ShaderVariantCollection _annaMission;
    [SerializeField] private ShaderVariantCollection _bandits;
    [SerializeField] private ShaderVariantCollection _xsi;
	[SerializeField] private ShaderVariantCollection _legion;

    private void Start() {
		ILocalGame localGame = null;
		CommandsStreams.Main.OnNext<System.Action<ILocalGame>>("Server.getLocalMission", game => localGame = game);
		// localGame is set only if the callback ran before OnNext returned; otherwise nothing is
		// warmed.
		if (localGame == null) {
			return;
		}
	    if (localGame.GetId() == ANNA_MISSION) {
		    WarmUp(_annaMission);
	    } else {
			WarmUp(_baseDefenseMission);
			if (localGame.GetId() == BASE_DEFENSE_MISSION) {
				return;
			}
			var fraction = localGame.GetFraction();
			if (fraction.Id == BANDITS) {
				WarmUp(_bandits);
			} else if (fraction.Id == XSI) {
				WarmUp(_xsi);
			} else if (fraction.Id == LEGION) {
				WarmUp(_legion);
			}
	    }
    }

    void WarmUp(ShaderVariantCollection variantCollection) {
        // Unassigned slots and collections already warmed are skipped, so repeated calls do no
        // extra work.
        if (variantCollection != null && !variantCollection.isWarmedUp) {
            variantCollection.WarmUp();
        }
    }
}
