/*
 * Marks a unit part as a candidate for aim assist. While enabled, it is announced on
 * CommandsStreams.Main through register and unregister events and answers get-target queries. The
 * payload of a query is a callback, which it calls with itself only when its unit is alive, not
 * immortal and in a different group from the player's.
 */
using System;
using UnityEngine;

namespace GamePlay.Aiming {
  public class AimAssistTarget : MonoBehaviour {
    public const string EVENT_GET_ASSIST_TARGET = "AimAssistTarget.EventGetAssistTarget";
    public const string EVENT_REGISTER = "AimAssistTarget.EventRegister";
    public const string EVENT_UNREGISTER = "AimAssistTarget.EventUnregister";

    [SerializeField] float _radius;

    public float AimSettingsScale = 1f;

    IDisposable _getInstanceSubscription;

    public float Radius {
      get { return _radius; }
    }

    public Unit Unit { get; private set; }

    void OnValidate() {
      // Keeps the inspector radius non-negative; the gizmo draws the same sphere.
      _radius = Mathf.Max( 0, _radius );
    }

    void OnDrawGizmosSelected() {
      Gizmos.color = Color.red;
      Gizmos.DrawWireSphere( transform.position, _radius );
    }

    void Awake() {
      Unit = GetComponentInParent< Unit >();
      if ( Unit == null ) {
        Debug.LogError( "AimAssistTarget is set on non-Unit child object.", gameObject );
      }
    }

    void OnEnable() {
      _getInstanceSubscription
        = CommandsStreams.Main.Subscribe< Action< AimAssistTarget > >( EVENT_GET_ASSIST_TARGET, OnGetInstance );

      CommandsStreams.Main.OnNext( EVENT_REGISTER, this );
    }

    void OnDisable() {
      // Disposing before announcing unregister stops a disabled target from answering queries.
      Assets.Scripts.Common.Utils.DisposeAndSetNull( ref _getInstanceSubscription );

      CommandsStreams.Main.OnNext( EVENT_UNREGISTER, this );
    }

    void OnGetInstance( Action< AimAssistTarget > callback ) {
      Unit playerUnit = global::Unit.GetPlayerUnit();

      if ( Unit != null &&
           Unit.IsAlive &&
           Unit.IsImmortal == false &&
           playerUnit.GroupId != Unit.GroupId ) {
        callback( this );
      }
    }

  }
}
