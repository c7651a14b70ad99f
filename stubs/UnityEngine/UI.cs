// Stand-in for the Unity engine: a UI Text holds the text it shows.
namespace UnityEngine.UI
{
    public class Text
    {
        public string text;
    }
}
