/*
 * Rotates one bone by a stored rotation, dropping the Euler axes its constraint flags do not
 * allow. SetRotation stores the rotation and optionally applies it. UpdateRotation applies it
 * absolutely against a captured default rotation once InitDefaultRotation has run, and otherwise
 * as an extra turn on top of the bone's current pose.
 */
using System;
using Assets.Scripts.Common;
using UnityEngine;

namespace GamePlay.Aiming {
  [Serializable]
  public class AimingBone {
    [SerializeField] Transform _bone;
    [SerializeField] RotationConstraints _constraints;

    Quaternion _rotation;
    bool _useDefaultRotation;
    Quaternion _defaultRotation;

    public AimingBone() { }

    public AimingBone( Transform bone, RotationConstraints constraints ) {
      _bone = bone;
      _constraints = constraints;
    }

    public Transform Bone {
      get { return _bone; }
    }

    public RotationConstraints Constraints {
      get { return _constraints; }
    }

    public void InitDefaultRotation() {
      _defaultRotation = _bone.rotation;
      _useDefaultRotation = true;
    }

    public void SetRotation( Quaternion rotation, bool needUpdate ) {
      _rotation = rotation;
      if ( needUpdate ) {
        UpdateRotation();
      }
    }

    public Quaternion GetRotation() {
      return _rotation;
    }

    public void UpdateRotation() {
      Quaternion constraintsRotation = GetConstraintsRotation();
      if ( _useDefaultRotation ) {
        _bone.rotation = constraintsRotation * _defaultRotation;
      }
      else {
        // Rotate adds to the current pose, so without something resetting the bone between calls,
        // each call turns it further.
        _bone.Rotate( _rotation * Vector3.right, constraintsRotation.eulerAngles.x );
        _bone.Rotate( _rotation * Vector3.up, constraintsRotation.eulerAngles.y );
        _bone.Rotate( _rotation * Vector3.forward, constraintsRotation.eulerAngles.z );
      }
    }

    Quaternion GetConstraintsRotation() {
      // Example: with only RotateY allowed, Euler angles (10, 30, 5) give Euler(0, 30, 0).
      Vector3 eulerAngles = _rotation.eulerAngles;
      if ( CantRotate( RotationConstraints.RotateX ) ) {
        eulerAngles = eulerAngles.ChangeX( 0 );
      }
      if ( CantRotate( RotationConstraints.RotateY ) ) {
        eulerAngles = eulerAngles.ChangeY( 0 );
      }
      if ( CantRotate( RotationConstraints.RotateZ ) ) {
        eulerAngles = eulerAngles.ChangeZ( 0 );
      }
      return Quaternion.Euler( eulerAngles );
    }

    bool CantRotate( RotationConstraints constraints ) {
      // An axis is blocked when its flag is absent from Constraints.
      return ( Constraints & constraints ) == 0;
    }
  }
}
