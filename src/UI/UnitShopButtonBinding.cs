/*
 * Inspector wiring for one shop entry: the unit offered, its button, and optional label, icon and
 * picture override.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KingReborn.UI
{
    [System.Serializable]
    public struct UnitShopButtonBinding
    {
        public UnitData Unit;
        public Button ShopButton;
        
        public TMP_Text NameText;
        public Image IconImage;
        
        /// <summary>
        /// When set, DorvitecSceneUI uses this sprite instead of the unit portrait for shop and
        /// party icons.
        /// </summary>
        [Tooltip("Перетащи сюда .png картинку (Sprite) изAssets (если не хочешь брать её из UnitData)")]
        public Sprite CustomPng;
    }
}
