// Stand-in for ProBuilder 2's pbUtil: the array helpers.
namespace ProBuilder2.Common
{
    public static class pbUtil
    {
        // Returns a new array with the value appended; the array passed in is left as it was.
        public static T[] Add<T>(this T[] arr, T val)
        {
            T[] result = new T[arr.Length + 1];
            System.Array.Copy(arr, result, arr.Length);
            result[arr.Length] = val;
            return result;
        }
    }
}
