// Stand-in for Unity's Addressables: the game's vanilla prefabs by key, built by RoR2.VanillaPrefabs.
namespace UnityEngine.AddressableAssets
{
    public struct AsyncOperationHandle<T>
    {
        internal T result;
        public T WaitForCompletion() => result;
    }

    public static class Addressables
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) =>
            new AsyncOperationHandle<T> { result = RoR2.VanillaPrefabs.Load(key as string) is T asset ? asset : default };
    }
}
