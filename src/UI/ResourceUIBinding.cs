/*
 * Pairs a resource type with the text element for its number, as a serialized inspector entry.
 */
using TMPro;
using UnityEngine;

namespace KingReborn.UI
{
    [System.Serializable]
    public struct ResourceUIBinding
    {
        [Tooltip("Какой ресурс выводить")]
        public ResourceType Type;
        
        [Tooltip("Текстовый компонент для цифры")]
        public TMP_Text TextElement;
    }
}
