/*
 * Returns the total value of a skill looked up by its string id.
 */
using System
;

    namespace ServerSide {
        public interface ISkillContainer
    {
            
    float GetTotalSkillValue(string skillId);
        }

 }//namespace ServerSide
