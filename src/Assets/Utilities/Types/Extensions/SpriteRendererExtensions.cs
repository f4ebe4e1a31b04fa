using UnityEngine;

namespace Assets.Utilities.Types.Extensions {
    public static class SpriteRendererExtensions {
        /// <summary>
        /// Sorts the renderer by its depth, offset included, in hundredths: the lower the depth,
        /// the higher the sorting order, so lower cells draw in front. E.g. depth -0.85 gives 85.
        /// </summary>
        public static void SortWithOffset (this SpriteRenderer spriteRenderer, float zOffset) {
            spriteRenderer.sortingOrder = -Mathf.RoundToInt (zOffset * 100f);
        }
    }
}
