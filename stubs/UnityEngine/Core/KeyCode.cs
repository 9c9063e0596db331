// Stand-in for the engine's UnityEngine.KeyCode.
namespace UnityEngine
{
    /// <summary>
    /// Holds only a few of Unity's key codes, with the same values.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Pause = 19,
        Escape = 27,
        Question = 63,
        A = 97,
        B = 98,
        N = 110,
        R = 114,
        T = 116,
        X = 120,
        Y = 121,
        Delete = 127
    }
}
