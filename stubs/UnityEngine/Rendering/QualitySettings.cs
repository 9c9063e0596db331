// Stand-in for the engine's UnityEngine.QualitySettings: the project's quality levels, named as the game's tiers.
namespace UnityEngine
{
    public sealed class QualitySettings : Object
    {
        private static int s_level = 2;

        private QualitySettings()
        {
        }

        public static string[] names { get; } = { "Fastest", "Fast", "Good", "Ultra" };

        public static int GetQualityLevel()
        {
            return s_level;
        }

        public static void SetQualityLevel(int index)
        {
            SetQualityLevel(index, true);
        }

        /// <summary>
        /// applyExpensiveChanges is ignored and only the stored index changes, unlike Unity, which
        /// also applies that level's settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_level = Mathf.Clamp(index, 0, names.Length - 1);
        }

        public static int asyncUploadTimeSlice { get; set; } = 2;

        public static int asyncUploadBufferSize { get; set; } = 4;
    }
}
