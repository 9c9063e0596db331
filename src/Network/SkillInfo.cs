/*
 * Serializable pair of a skill code and its float value, set through the constructor.
 */
using System;
namespace Network {
    [Serializable]
    public class SkillInfo {
        public string Code;
        public float Value;

        public SkillInfo(string code, float value) {
            Code = code;
            Value = value;
        }
    }
}
