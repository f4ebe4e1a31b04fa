using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Game.Scripts.Utilities
{
    /// <summary>
    /// The screen's resolutions, smallest first, and applying one by its index in that order.
    /// </summary>
    public static class VideoSettings
    {
        public static IReadOnlyList<Resolution> Resolutions => Screen.resolutions.OrderBy(r => r.width).ThenBy(r => r.height).ToArray();

        public static void SetResolution(int index)
        {
            Resolution resolution = Resolutions[index];
            Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
        }

        /// <summary>
        /// -1 when the screen offers no such resolution.
        /// </summary>
        public static int FindIndex(int width, int height)
        {
            IReadOnlyList<Resolution> resolutions = Resolutions;
            for (int i = 0; i < resolutions.Count; i++)
            {
                if (resolutions[i].width == width && resolutions[i].height == height)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
