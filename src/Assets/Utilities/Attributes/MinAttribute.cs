/*
 * Inspector attribute that carries a lower bound; the int constructor widens its argument, so both
 * overloads store MinValue as a float.
 */
using System;
using UnityEngine;

namespace Assets.Utilities.Attributes {
    [Serializable]
    public class MinAttribute : PropertyAttribute {
        public readonly float MinValue;

        public MinAttribute (int minValue) { MinValue = minValue; }

        public MinAttribute (float minValue) { MinValue = minValue; }
    }
}
