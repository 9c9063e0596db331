/*
 * A named animator parameter whose Animator can be set.
 */
using UnityEngine;


namespace UI.Screens.AnotherPlayerProfile
{
    public interface IAnimatorParameter
    {
        string Name { get; } 
        Animator Animator { get; set; }
    }
}
