/*
 * On every enable, resets each Animator, Rigidbody, Light and Renderer under _viewRoot for base
 * display: isAtBase is set to true, physics becomes kinematic, and lights and renderers are
 * switched on. Inactive children are skipped by GetComponentsInChildren's default.
 */
using System.Linq;

using UnityEngine;

using Yarx;

namespace UI.Screens.FightPrepare {
    public class FightPrepareModelView : MonoBehaviour {
        [SerializeField]
        private GameObject _viewRoot;

        private void OnEnable() {
            _viewRoot.GetComponentsInChildren<Animator>().ToList().ForEach(item => item.SetBool("isAtBase", true));
            _viewRoot.GetComponentsInChildren<Rigidbody>().ToList().ForEach(item => item.isKinematic = true);
            _viewRoot.GetComponentsInChildren<Light>().ToList().ForEach(item => item.enabled = true);
            _viewRoot.GetComponentsInChildren<Renderer>().ToList().ForEach(item => item.enabled = true);
        }
    }
}
