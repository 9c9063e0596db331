/*
 * Shared constants: an infinity sign and item count, sentinel IDs, and a frame-rate cap.
 */
using UnityEngine;

namespace Common
{
    public class GlobalConstants
    {
		public const string INFINITY_SIGN = "∞";
        public const int UNKNOWN_ID = -1;
        public const int DUMMY_ID = -2;
        public const int MAX_ALLOWED_FPS = 30;

        public const int INFINITY_ITEMS_COUNT = 999999;
    }
}
