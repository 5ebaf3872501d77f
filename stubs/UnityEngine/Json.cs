// Stand-in for Unity's JsonUtility: reads public fields through Newtonsoft.Json.
namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
    }
}
