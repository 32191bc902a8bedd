// Stand-in for UnityEngine.SceneManagement and the Addressables package: scenes are the builders the host registered
// (by name, index or Addressables key); a Single load destroys the previous scenes' objects except DontDestroyOnLoad ones.
// Addressables' catalog calls complete at once with a download size of 0; an unknown key fails as Addressables does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly SceneData _data;
        internal Scene(SceneData data) { _data = data; }
        public string name => _data?.name;
        public int buildIndex => _data?.buildIndex ?? -1;
        public int handle => _data?.handle ?? 0;
        public bool isLoaded => _data != null && _data.isLoaded;
        public bool IsValid() => _data != null && _data.isLoaded;
        public int rootCount => _data?.Roots.Count ?? 0;
        public GameObject[] GetRootGameObjects() => _data?.Roots.Where(r => r != null).ToArray() ?? Array.Empty<GameObject>();
        internal SceneData Data => _data;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCount => Host.Scenes.Count;
        public static Scene GetActiveScene() => new Scene(Host.ActiveSceneData);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid()) return false;
            Host.ActiveScene = scene.Data;
            return true;
        }
        public static Scene GetSceneByName(string name) => new Scene(Host.Scenes.LastOrDefault(s => s.name == name));
        public static Scene GetSceneAt(int index) => new Scene(Host.Scenes[index]);
        /// <summary>
        /// The scene is built and sceneLoaded is raised before this returns; Unity's LoadScene
        /// finishes the load in the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Loaded(Host.LoadScene(sceneName, -1, mode == LoadSceneMode.Additive), mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Loaded(Host.LoadScene(null, sceneBuildIndex, mode == LoadSceneMode.Additive), mode);
        /// <summary>
        /// Progress stays 0 until the load, then reads 1, and allowSceneActivation is ignored;
        /// Unity reports progress as it goes and waits at 0.9 while activation is off.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadLater(() => LoadScene(sceneName, mode));
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadLater(() => LoadScene(sceneBuildIndex, mode));

        /// <summary>As in Unity, an asynchronous load happens in a later frame (after this frame's destroys).</summary>
        static AsyncOperation LoadLater(Action load)
        {
            var operation = new AsyncOperation();
            int frame = Time.frameCount;
            void Load(object _)
            {
                if (Time.frameCount == frame)
                {
                    Host.Context.Post(Load, null);
                    return;
                }
                load();
                operation.Complete();
            }
            Host.Context.Post(Load, null);
            return operation;
        }

        internal static void Loaded(SceneData scene, LoadSceneMode mode) => sceneLoaded?.Invoke(new Scene(scene), mode);
    }
}

namespace UnityEngine.ResourceManagement
{
    public class ResourceManagerException : Exception
    {
        public ResourceManagerException(string message) : base(message) { }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None = 0, Succeeded = 1, Failed = 2 }

    public struct AsyncOperationHandle<TObject>
    {
        readonly Operation<TObject> _operation;
        internal AsyncOperationHandle(Operation<TObject> operation) { _operation = operation; }
        public bool IsDone => _operation.Done;
        public AsyncOperationStatus Status => _operation.Status;
        public TObject Result => _operation.Result;
        public float PercentComplete => _operation.Done ? 1f : 0f;
        public Exception OperationException => _operation.Exception;
        public Task<TObject> Task => _operation.Completion.Task;
        public bool IsValid() => _operation != null;
    }

    public struct AsyncOperationHandle
    {
        public bool IsDone => true;
    }

    internal sealed class Operation<TObject>
    {
        public bool Done;
        public AsyncOperationStatus Status;
        public TObject Result;
        public Exception Exception;
        public readonly TaskCompletionSource<TObject> Completion = new TaskCompletionSource<TObject>();

        public static AsyncOperationHandle<TObject> Succeeded(TObject result)
        {
            var op = new Operation<TObject> { Done = true, Status = AsyncOperationStatus.Succeeded, Result = result };
            op.Completion.SetResult(result);
            return new AsyncOperationHandle<TObject>(op);
        }

        public static AsyncOperationHandle<TObject> Failed(Exception exception)
        {
            var op = new Operation<TObject> { Done = true, Status = AsyncOperationStatus.Failed, Exception = exception };
            op.Completion.SetResult(default);
            return new AsyncOperationHandle<TObject>(op);
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        public Scene Scene { get; internal set; }
        public AsyncOperation ActivateAsync() => new AsyncOperation(true);
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocator { }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.ResourceLocations;

    public static class Addressables
    {
        /// <summary>
        /// The catalog calls load nothing: the locator is null, the updated list is empty and the
        /// download size is 0.
        /// </summary>
        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath, bool autoReleaseHandle = true) =>
            Operation<IResourceLocator>.Succeeded(null);
        public static AsyncOperationHandle<List<IResourceLocator>> UpdateCatalogs(bool autoReleaseHandle, IEnumerable<string> catalogs = null, bool autoCleanBundleCache = false) =>
            Operation<List<IResourceLocator>>.Succeeded(new List<IResourceLocator>());
        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key) => Operation<long>.Succeeded(0L);

        /// <summary>Loads the scene the host registered under the key.</summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            string name = key?.ToString();
            if (name == null || !Host.HasScene(name))
                return Operation<SceneInstance>.Failed(new ResourceManagement.ResourceManagerException($"InvalidKeyException: No Location found for Key={name}"));
            // The scene is loaded and sceneLoaded is raised before the handle is returned, with
            // activateOnLoad and priority ignored; real Addressables completes the load in a later
            // frame.
            SceneData scene = Host.LoadScene(name, -1, loadMode == LoadSceneMode.Additive);
            SceneManager.Loaded(scene, loadMode);
            return Operation<SceneInstance>.Succeeded(new SceneInstance { Scene = new Scene(scene) });
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { }
        public static void Release(AsyncOperationHandle handle) { }
    }
}
