/*
 * Once activated with a Rigidbody, waits until the body sleeps and then freezes it: kinematic, no
 * gravity, and every collider on its object disabled. This happens once per Activate call. With a
 * positive timer, this component's own GameObject is deactivated that many seconds later.
 */
using System.Collections;
using UnityEngine;

public class RigidDisabler : MonoBehaviour
{
    private Rigidbody _rigid;
    private float _timer;
    private bool _enable;

    public void Activate(Rigidbody rigid, float timer)
    {
        _rigid = rigid;
        _timer = timer;
        _enable = true;
    }

    void Update()
    {
        if (_enable && _rigid != null && _rigid.IsSleeping())
        {
            _rigid.isKinematic = true;
            _rigid.useGravity = false;
            var colls = _rigid.gameObject.GetComponents<Collider>();
            foreach (var coll in colls)
            {
                coll.enabled = false;
            }
            _enable = false;
            if (_timer > 0)
            {
                // A timer of zero or less leaves the object active.
                StartCoroutine(Stop(_timer));
            }
        }
    }

    IEnumerator Stop(float timer)
    {
        yield return new WaitForSeconds(timer);
        gameObject.SetActive(false);
    }
}
