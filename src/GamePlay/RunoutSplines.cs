/*
 * A serializable pair of Bezier splines, one for the player and one for the ally, set in the
 * inspector and exposed read-only. IsValid reports whether both are assigned.
 */
using GamePlay.Bezier;
using System;
using UnityEngine;

namespace GamePlay
{
    [Serializable]
    public class RunoutSplines
    {
        [SerializeField] private BezierSpline _playerSpline;
        [SerializeField] private BezierSpline _allySpline;

        public BezierSpline PlayerSpline { get { return _playerSpline; } }

        public BezierSpline AllySpline { get { return _allySpline; } }

        public bool IsValid()
        {
            return _playerSpline != null && _allySpline != null;
        }

    }
}
