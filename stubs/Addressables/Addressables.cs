// Stand-in for Unity's Addressables package; not its code. There is no content catalog here, so
// initialisation completes at once.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle
    {
        internal bool Valid;

        public bool IsValid() => Valid;
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public static class Addressables
    {
        public static AsyncOperationHandle InitializeAsync() => new AsyncOperationHandle { Valid = true };
    }
}
