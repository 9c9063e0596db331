/*
 * Places the cone's right and left parts at -width/2 and +width/2 on local z, so width 4 puts them
 * 2 units either side.
 */
using UnityEngine;

namespace GamePlay.Aiming {
    public class PsiAimingCone : MonoBehaviour {
        [SerializeField]
        private GameObject _leftPart;
        [SerializeField]
        private GameObject _rightPart;

        public void Init(float width) {
            _rightPart.transform.localPosition = new Vector3(0, 0, -width / 2.0f);
            _leftPart.transform.localPosition = new Vector3(0, 0, width / 2.0f);
        }
    }
}
