namespace Network
{
    public static class BasePoint
    {
        /// <summary>
        /// Map point id of a unit that stands on no point.
        /// </summary>
        public const int InValid = -1;
    }
}
