// Stand-in for the MRGS SDK's MRGS.JSON.Json: the SDK's copy of the MiniJSON reader and writer.
namespace MRGS.JSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            return MiniJSON.Json.Deserialize(json);
        }
    }
}
