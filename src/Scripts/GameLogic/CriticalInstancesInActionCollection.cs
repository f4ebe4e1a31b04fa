using System.Collections.Generic;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// The objects that are busy in a critical action, such as a loading screen or a popup.
    /// </summary>
    public static class CriticalInstancesInActionCollection
    {
        private static readonly HashSet<object> Instances = new HashSet<object>();

        public static void Add(object instance)
        {
            Instances.Add(instance);
        }

        public static void Remove(object instance)
        {
            Instances.Remove(instance);
        }
    }
}
