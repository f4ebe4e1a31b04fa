/*
 * Fills a dropdown with the resolutions from VideoSettings and passes the chosen index back to
 * VideoSettings. It also exposes full-screen state and a toggle.
 */
using System.Collections.Generic;
using Assets.Game.Scripts.Utilities;
using TMPro;
using UnityEngine;

namespace Assets.Game.Scripts.Visual
{
    [DisallowMultipleComponent]
    public class ScreenResolutionHandler : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown _dropdown;

        public bool FullScreen
        {
            get => Screen.fullScreen;
            set => Screen.fullScreen = value;
        }

        public void ToggleFullScreen()
        {
            Screen.fullScreen = !Screen.fullScreen;
        }

        private void Awake()
        {
            IReadOnlyList<Resolution> resolutions = VideoSettings.Resolutions;
            var options = new List<TMP_Dropdown.OptionData>(resolutions.Count);
            
            for (int i = 0; i < resolutions.Count; i++)
            {
                string width = resolutions[i].width.ToString();
                string height = resolutions[i].height.ToString();
                // Labels read like " 1920 x 1080", with a leading space. Options follow the
                // resolution list's order, so a dropdown index is also a list index.
                options.Add(new TMP_Dropdown.OptionData(" " + width + " x " + height));
            }
            
            _dropdown.ClearOptions();
            _dropdown.AddOptions(options);
            _dropdown.RefreshShownValue();
            _dropdown.onValueChanged.AddListener(VideoSettings.SetResolution);
            // The current selection is set without notifying listeners, so the dropdown shows the
            // current screen size without calling SetResolution.
            _dropdown.SetValueWithoutNotify(VideoSettings.FindIndex(Screen.width, Screen.height));
        }
    }
}
