/*
 * Builds the name of a scene's logic prefab from a scene name and a logic layer name.
 */
using UnityEngine;

using Assets.Scripts.Common;

namespace Tools
{
    public class SplitSceneManager : MonoBehaviour
    {
        /// <summary>
        /// For example, "Forest" with layer "Logic" gives "Forest_Logic_World.prefab", and the
        /// default empty layer gives "Forest__World.prefab".
        /// </summary>
        public static string GetLogicFilename(string rawSceneName, string logicLayerName = "", bool withExtension = true)
        {
            rawSceneName = rawSceneName.RemoveEnds(".unity", "View");

            //extension = end of file name, like *.prefab
            return string.Format("{0}_{1}_World{2}", 
                rawSceneName, 
                logicLayerName, 
                withExtension ? ".prefab" : string.Empty);
        }
    }
}
