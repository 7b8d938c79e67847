// Stand-in for Unity's Resources and TextAsset: Load hands out what the host registered under the
// path (EngineLoop.RegisterResource), or null.
namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path)
        {
            return EngineLoop.LoadResource(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }
}
