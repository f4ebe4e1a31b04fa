/*
 * Chooses the logo sprite each time the object is enabled. When Steam is running it uses Steam's
 * game language; otherwise it uses the operating system language. Each path picks a simplified
 * Chinese, traditional Chinese or default logo.
 */
using Assets.Game.Scripts.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Game.Scripts.Visual
{
    [RequireComponent(typeof(Image))]
    public class LocalizedLogoImage : MonoBehaviour
    {
        [SerializeField] private Sprite _defaultLogo;
        [SerializeField] private Sprite _sChineseLogo;
        [SerializeField] private Sprite _tChineseLogo;

        private void OnEnable()
        {
            GetComponent<Image>().sprite = GetLogoSprite();
        }
        
        private Sprite GetLogoSprite()
        {
            try
            {
                // Any exception from the Steam query is swallowed, and the system language is used
                // instead. When Steam is running, any language other than the three Chinese codes
                // returns the default logo without checking the system language.
                if (SteamHandler.Running)
                {
                    switch (SteamHandler.Instance.GameLanguage)
                    {
                        // Both "chinese" and "schinese" give the simplified logo.
                        case "chinese":
                            return _sChineseLogo;
                        case "schinese":
                            return _sChineseLogo;
                        case "tchinese":
                            return _tChineseLogo;
                        default:
                            return _defaultLogo;
                    }
                }
            }
            catch 
            {
            }
            
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Chinese:
                    return _sChineseLogo;
                case SystemLanguage.ChineseSimplified:
                    return _sChineseLogo;
                case SystemLanguage.ChineseTraditional:
                    return _tChineseLogo;
                default:
                    return _defaultLogo;
            }
        }
    }
}
