// Stand-in for Unity's TextMeshPro package, written from what this game calls; it is not its code.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
        public Color color { get; set; } = Color.white;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public int value { get; set; }
    }
}
