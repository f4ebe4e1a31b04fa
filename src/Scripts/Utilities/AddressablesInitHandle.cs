using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Assets.Game.Scripts.Utilities
{
    /// <summary>
    /// Initialises Addressables once, however many times it is asked.
    /// </summary>
    public static class AddressablesInitHandle
    {
        private static AsyncOperationHandle _handle;

        public static void Init()
        {
            if (_handle.IsValid())
            {
                return;
            }

            _handle = Addressables.InitializeAsync();
        }
    }
}
