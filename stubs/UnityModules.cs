//Stand-in for Unity's rendering, scene and Addressables modules
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}

namespace UnityEngine.SceneManagement
{
    //Only here so that the namespace the plugin names exists
    public struct Scene { }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<object, Object> assets = new Dictionary<object, Object>();

        //The game's side
        public static void AddAsset(object key, Object asset) => assets[key] = asset;

        /// <summary>
        /// An unknown key gives a null result here; Addressables fails the operation.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object => new AsyncOperationHandle<T>(assets.GetValueOrDefault(key) as T);
    }

    public record struct AsyncOperationHandle<T>(T Result)
    {
        public T WaitForCompletion() => Result;
    }
}
