// Stand-in for the Unity engine's UI (namespace UnityEngine.UI, not the engine itself): the texts
// that the host prints and the field that it types into.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
        public Color color;
    }

    public class InputField : MonoBehaviour
    {
        public string text = "";
    }
}
