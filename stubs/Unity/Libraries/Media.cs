// Stand-ins for the media libraries: TriLib (3D model import), AVPro Video v1 (video playback), Paroxe PDF renderer,
// ReadyPlayerMe v1 (avatar loader) and the SFB file dialog. Each reads the file or URL it is given through
// UnityWebRequest, reports a failure as the library does and hands back placeholder objects: a model's root with its
// glTF animation names as clips, a video's duration from its MP4 header, a PDF's page count counted from the file,
// an avatar's gender from its metadata JSON. Nothing is decoded or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityStandIn;

namespace UnityStandIn
{
    internal static class Download
    {
        /// <summary>Fetches a URL or a local path through UnityWebRequest and calls back on the main thread with the bytes or the error.</summary>
        public static IEnumerator Fetch(UnityWebRequest request, Action<byte[]> onData, Action<string> onError)
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success) onData(request.downloadHandler.data);
            else onError(request.error);
        }

        public static UnityWebRequest Request(string urlOrPath) =>
            UnityWebRequest.Get(File.Exists(urlOrPath) ? new Uri(Path.GetFullPath(urlOrPath)).AbsoluteUri : urlOrPath);

        public static void Start(IEnumerator routine) => Numba.Awaiting.Engine.RoutineHelper.Instance.StartCoroutine(routine);
    }
}

namespace TriLibCore
{
    using TriLibCore.Interfaces;

    public class AssetLoaderOptions
    {
        public bool ImportMeshes = true;
        public bool ImportMaterials = true;
        public bool ImportAnimations = true;
    }

    public class AssetLoaderContext
    {
        public GameObject RootGameObject { get; internal set; }
        public AssetLoaderOptions Options { get; internal set; }
        public string Filename { get; internal set; }
        public object CustomData { get; internal set; }
    }

    public sealed class ContextualizedError : Exception, IContextualizedError
    {
        public ContextualizedError(string message, AssetLoaderContext context) : base(message) { Context = context; }
        public AssetLoaderContext Context { get; }
        public Exception GetInnerException() => this;
    }

    public static class AssetLoader
    {
        public static AssetLoaderOptions CreateDefaultLoaderOptions(bool generateAssets = false) => new AssetLoaderOptions();

        public static AssetLoaderContext LoadModelFromFile(string path, Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad,
            Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError, GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null, object customContextData = null)
        {
            var context = new AssetLoaderContext { Filename = path, Options = assetLoaderOptions ?? new AssetLoaderOptions(), CustomData = customContextData };
            Download.Start(Import(Download.Request(path), path, context, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject));
            return context;
        }

        internal static IEnumerator Import(UnityWebRequest request, string name, AssetLoaderContext context, Action<AssetLoaderContext> onLoad,
            Action<AssetLoaderContext> onMaterialsLoad, Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError, GameObject wrapper)
        {
            byte[] data = null;
            string error = null;
            yield return Download.Fetch(request, d => data = d, e => error = e);
            if (error == null && !Model.LooksLikeModel(data)) error = "TriLib: could not find a suitable reader for the model";
            if (error != null)
            {
                onError?.Invoke(new ContextualizedError(error, context));
                yield break;
            }
            // Progress is reported once, at 1; TriLib reports it in steps while loading, and loads
            // materials after onLoad rather than at once.
            onProgress?.Invoke(context, 1f);
            context.RootGameObject = Model.Build(Path.GetFileNameWithoutExtension(new Uri(request.url).LocalPath), data, wrapper);
            onLoad?.Invoke(context);
            onMaterialsLoad?.Invoke(context);
        }
    }

    public static class AssetDownloader
    {
        /// <summary>
        /// Only a GET is built: method, data and timeout are ignored, whereas TriLib applies them
        /// to the request.
        /// </summary>
        public static UnityWebRequest CreateWebRequest(string uri, string method = "GET", string data = null, int timeout = 2000) => UnityWebRequest.Get(uri);

        public static Coroutine LoadModelFromUri(UnityWebRequest unityWebRequest, Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad,
            Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null, object customContextData = null, string fileExtension = null, bool? isZipFile = null)
        {
            var context = new AssetLoaderContext { Filename = unityWebRequest.url, Options = assetLoaderOptions ?? new AssetLoaderOptions(), CustomData = customContextData };
            return Numba.Awaiting.Engine.RoutineHelper.Instance.StartCoroutine(
                AssetLoader.Import(unityWebRequest, unityWebRequest.url, context, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject));
        }
    }

    /// <summary>What the stand-in reads of a model file: glTF's JSON (binary .glb or text .gltf) gives the animation names.</summary>
    internal static class Model
    {
        /// <summary>
        /// Any non-empty bytes pass, so a file TriLib could not read still loads here as a
        /// placeholder.
        /// </summary>
        public static bool LooksLikeModel(byte[] data) => data != null && data.Length > 0;

        public static GameObject Build(string name, byte[] data, GameObject wrapper)
        {
            var root = new GameObject(name);
            if (wrapper != null) root.transform.SetParent(wrapper.transform, false);
            var body = new GameObject("Mesh");
            body.transform.SetParent(root.transform, false);
            body.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, bounds = new Bounds(Vector3.zero, Vector3.one) };
            body.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = name };
            List<string> animations = AnimationNames(data);
            if (animations.Count > 0)
            {
                var animation = root.AddComponent<Animation>();
                foreach (string clip in animations) animation.AddClip(new AnimationClip { name = clip }, clip);
                animation.clip = new AnimationClip { name = animations[0] };
            }
            return root;
        }

        static List<string> AnimationNames(byte[] data)
        {
            try
            {
                string json = null;
                if (data.Length > 20 && Encoding.ASCII.GetString(data, 0, 4) == "glTF")
                {
                    int chunkLength = BitConverter.ToInt32(data, 12);
                    json = Encoding.UTF8.GetString(data, 20, chunkLength);
                }
                else if (data.Length > 0 && data[0] == '{') json = Encoding.UTF8.GetString(data);
                if (json == null) return new List<string>();
                var animations = JObject.Parse(json)["animations"] as JArray;
                return animations?.Select((a, i) => (string)a["name"] ?? $"Animation{i}").ToList() ?? new List<string>();
            }
            catch (Exception) { return new List<string>(); }
        }
    }
}

namespace TriLibCore.Interfaces
{
    public interface IContextualizedError
    {
        Exception GetInnerException();
    }
}

namespace TriLibCore.Extensions
{
    public static class AnimationExtensions
    {
        public static List<AnimationClip> GetAllAnimationClips(this Animation animation) =>
            animation.Cast<AnimationState>().Select(s => s.clip).ToList();
    }
}

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode { None = 0, LoadFailed = 100, DecodeFailed = 200 }

    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, Closing, Error, SubtitleChange, Stalled, Unstalled, ResolutionChanged }
    }

    public interface IMediaControl
    {
        void CloseVideo();
        void SetVolume(float volume);
        bool IsPlaying();
        bool IsPaused();
        bool IsFinished();
        float GetCurrentTimeMs();
        void Seek(float timeMs);
        void SeekFast(float timeMs);
    }

    public interface IMediaInfo
    {
        float GetDurationMs();
        int GetVideoWidth();
        int GetVideoHeight();
    }

    /// <summary>A player of what it opened: its clock runs while playing, it stops at the end; no frames are decoded.</summary>
    public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo
    {
        public enum FileLocation { AbsolutePathOrURL, RelativeToDataFolder, RelativeToStreamingAssetsFolder, RelativeToPersistentDataFolder }

        MediaPlayerEvent _events;
        public MediaPlayerEvent Events => _events ??= new MediaPlayerEvent();
        public string m_VideoPath = "";
        public bool m_AutoStart;
        public bool m_Loop;
        public IMediaControl Control => this;
        public IMediaInfo Info => this;
        public bool VideoOpened { get; private set; }
        float _durationMs, _timeMs, _volume = 1f;
        bool _playing, _finished, _loaded;
        int _openCount;

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            // location is ignored, and path is fetched as given (a local file, else a URL); AVPro
            // resolves it against the chosen folder, such as StreamingAssets.
            if (string.IsNullOrEmpty(path)) return false;
            CloseVideo();
            m_VideoPath = path;
            VideoOpened = true;
            int open = ++_openCount;
            Download.Start(Download.Fetch(Download.Request(path), data =>
            {
                if (open != _openCount) return;
                _durationMs = Mp4DurationMs(data);
                _loaded = true;
                // The three readiness events fire together in one callback; AVPro raises them as
                // decoding reaches each stage.
                Raise(MediaPlayerEvent.EventType.MetaDataReady);
                Raise(MediaPlayerEvent.EventType.ReadyToPlay);
                Raise(MediaPlayerEvent.EventType.FirstFrameReady);
                if (autoPlay) Play();
            }, error =>
            {
                if (open != _openCount) return;
                Debug.LogError($"[AVProVideo] Error: Loading failed. File not found, codec not supported, video resolution too high or insufficient system resources. {error}");
                Raise(MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
            }));
            return true;
        }

        void Raise(MediaPlayerEvent.EventType type, ErrorCode code = ErrorCode.None) => Events.Invoke(this, type, code);

        public void Play()
        {
            if (!_loaded) return;
            if (_finished) { _timeMs = 0; _finished = false; }
            bool was = _playing;
            _playing = true;
            if (!was) Raise(MediaPlayerEvent.EventType.Started);
        }
        public void Pause() => _playing = false;
        public void Stop() { _playing = false; }
        public void Rewind(bool pause) { _timeMs = 0; if (pause) _playing = false; }

        void Update()
        {
            if (!_playing) return;
            _timeMs += Time.deltaTime * 1000f;
            if (_durationMs > 0 && _timeMs >= _durationMs)
            {
                if (m_Loop) { _timeMs = 0; return; }
                _timeMs = _durationMs;
                _playing = false;
                _finished = true;
                Raise(MediaPlayerEvent.EventType.FinishedPlaying);
            }
        }

        public void CloseVideo()
        {
            if (!VideoOpened) return;
            Raise(MediaPlayerEvent.EventType.Closing);
            VideoOpened = false;
            _loaded = false;
            _playing = false;
            _finished = false;
            _timeMs = 0;
            _openCount++;
        }
        /// <summary>
        /// The volume is only stored; no audio is played.
        /// </summary>
        public void SetVolume(float volume) => _volume = volume;
        public bool IsPlaying() => _playing;
        public bool IsPaused() => _loaded && !_playing;
        public bool IsFinished() => _finished;
        public float GetCurrentTimeMs() => _timeMs;
        public void Seek(float timeMs) { _timeMs = Mathf.Clamp(timeMs, 0f, _durationMs > 0 ? _durationMs : timeMs); _finished = false; }
        public void SeekFast(float timeMs) => Seek(timeMs);
        public float GetDurationMs() => _durationMs;
        /// <summary>
        /// The size is fixed at 1920×1080 whatever the file holds; AVPro reports the video's real
        /// resolution.
        /// </summary>
        public int GetVideoWidth() => 1920;
        public int GetVideoHeight() => 1080;

        /// <summary>The duration from the MP4 'mvhd' box (0 when the file has none).</summary>
        static float Mp4DurationMs(byte[] data)
        {
            for (int i = 4; i + 28 < data.Length; i++)
            {
                if (data[i] != 'm' || data[i + 1] != 'v' || data[i + 2] != 'h' || data[i + 3] != 'd') continue;
                int version = data[i + 4];
                int p = i + 8 + (version == 1 ? 16 : 8);
                uint timescale = BigEndian32(data, p);
                double duration = version == 1 ? ((double)BigEndian32(data, p + 4) * 4294967296.0 + BigEndian32(data, p + 8)) : BigEndian32(data, p + 4);
                return timescale == 0 ? 0f : (float)(duration * 1000.0 / timescale);
            }
            return 0f;
        }
        static uint BigEndian32(byte[] d, int i) => (uint)((d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3]);
    }

    public class DisplayUGUI : UnityEngine.UI.MaskableGraphic
    {
        public MediaPlayer _mediaPlayer;
        /// <summary>
        /// A plain white texture is shown while a video is open; AVPro shows the current decoded
        /// frame.
        /// </summary>
        public override Texture mainTexture => _mediaPlayer != null && _mediaPlayer.VideoOpened ? Texture2D.whiteTexture : null;
    }
}

namespace Paroxe.PdfRenderer
{
    public sealed class PDFDocument
    {
        readonly int _pages;
        internal PDFDocument(byte[] data)
        {
            string text = Encoding.Latin1.GetString(data);
            _pages = Regex.Matches(text, @"/Type\s*/Page(?![a-zA-Z])").Count;
        }
        public int GetPageCount() => _pages;
        public bool IsValid => _pages > 0;
    }

    public class PDFViewer : MonoBehaviour
    {
        public delegate void DocumentLoadedEventHandler(PDFViewer sender, PDFDocument document);
        public delegate void LoadFailedEventHandler(PDFViewer sender);
        public event DocumentLoadedEventHandler OnDocumentLoaded;
        public event LoadFailedEventHandler OnDocumentLoadFailed;
        public event Action<PDFViewer> OnDocumentUnloaded;

        public PDFDocument Document { get; private set; }
        public bool IsLoaded => Document != null;
        public int CurrentPageIndex { get; private set; }
        public float ZoomFactor { get; set; } = 1f;
        int _loadCount;

        public void LoadDocumentFromWeb(string url, int pageIndex) => LoadDocumentFromWeb(url, "", pageIndex);
        /// <summary>
        /// The password is ignored; Paroxe's renderer uses it to open an encrypted document.
        /// </summary>
        public void LoadDocumentFromWeb(string url, string password, int pageIndex)
        {
            UnloadDocument();
            int load = ++_loadCount;
            Download.Start(Download.Fetch(Download.Request(url), data =>
            {
                if (load != _loadCount) return;
                var document = new PDFDocument(data);
                if (!document.IsValid) { OnDocumentLoadFailed?.Invoke(this); return; }
                Document = document;
                CurrentPageIndex = Mathf.Clamp(pageIndex, 0, document.GetPageCount() - 1);
                OnDocumentLoaded?.Invoke(this, document);
            }, error =>
            {
                if (load != _loadCount) return;
                Debug.LogError($"PDFViewer: unable to load {url}: {error}");
                OnDocumentLoadFailed?.Invoke(this);
            }));
        }

        public void GoToPage(int pageIndex)
        {
            if (Document != null) CurrentPageIndex = Mathf.Clamp(pageIndex, 0, Document.GetPageCount() - 1);
        }

        public void UnloadDocument()
        {
            _loadCount++;
            if (Document == null) return;
            Document = null;
            CurrentPageIndex = 0;
            OnDocumentUnloaded?.Invoke(this);
        }
    }
}

namespace Paroxe.PdfRenderer.Internal.Viewer
{
    public class PDFViewerInternal : MonoBehaviour
    {
        public PDFViewer Viewer;
        public void OnZoomInButtonClicked() { if (Viewer != null) Viewer.ZoomFactor *= 1.25f; }
        public void OnZoomOutButtonClicked() { if (Viewer != null) Viewer.ZoomFactor /= 1.25f; }
    }
}

namespace ReadyPlayerMe
{
    public enum OutfitGender { None, Masculine, Feminine }
    public enum BodyType { None, FullBody, HalfBody }
    public enum FailureType { None, UrlProcessError, MetadataDownloadError, MetadataParseError, ModelDownloadError, ModelImportError }

    public class AvatarMetadata
    {
        public OutfitGender OutfitGender;
        public BodyType BodyType;
    }

    public class CompletionEventArgs : EventArgs
    {
        public GameObject Avatar { get; set; }
        public string Url { get; set; }
        public AvatarMetadata Metadata { get; set; }
    }

    public class FailureEventArgs : EventArgs
    {
        public string Url { get; set; }
        public FailureType Type { get; set; }
        public string Message { get; set; }
    }

    /// <summary>Loads an avatar: its metadata (the .json beside the .glb: outfitGender) and, for LoadAvatar, its model.</summary>
    public class AvatarLoader
    {
        public event EventHandler<CompletionEventArgs> OnCompleted;
        public event EventHandler<FailureEventArgs> OnFailed;

        public void LoadAvatar(string url) => Download.Start(Load(url, true));
        public void LoadMetadata(string url) => Download.Start(Load(url, false));

        IEnumerator Load(string url, bool withModel)
        {
            yield return null; // the loader answers in a later frame, failures too
            if (string.IsNullOrEmpty(url) || !url.EndsWith(".glb"))
            {
                Fail(url, FailureType.UrlProcessError, "Invalid avatar URL or short code.");
                yield break;
            }
            AvatarMetadata metadata = null;
            string error = null;
            yield return Download.Fetch(UnityWebRequest.Get(url.Substring(0, url.Length - 4) + ".json"), data =>
            {
                try
                {
                    JObject json = JObject.Parse(Encoding.UTF8.GetString(data));
                    metadata = new AvatarMetadata
                    {
                        OutfitGender = (string)json["outfitGender"] == "feminine" ? OutfitGender.Feminine : (string)json["outfitGender"] == "masculine" ? OutfitGender.Masculine : OutfitGender.None,
                        BodyType = (string)json["bodyType"] == "halfbody" ? BodyType.HalfBody : BodyType.FullBody
                    };
                }
                catch (Exception e) { error = e.Message; }
            }, e => error = e);
            if (metadata == null)
            {
                Fail(url, error != null && metadata == null && !error.StartsWith("Cannot") && !error.StartsWith("HTTP") ? FailureType.MetadataParseError : FailureType.MetadataDownloadError, error);
                yield break;
            }
            GameObject avatar = null;
            if (withModel)
            {
                yield return Download.Fetch(UnityWebRequest.Get(url), data => avatar = Build(url), e => error = e);
                if (avatar == null)
                {
                    Fail(url, FailureType.ModelDownloadError, error);
                    yield break;
                }
            }
            OnCompleted?.Invoke(this, new CompletionEventArgs { Avatar = avatar, Url = url, Metadata = metadata });
        }

        void Fail(string url, FailureType type, string message) =>
            OnFailed?.Invoke(this, new FailureEventArgs { Url = url, Type = type, Message = message });

        static GameObject Build(string url)
        {
            var avatar = new GameObject(Path.GetFileNameWithoutExtension(new Uri(url).LocalPath));
            avatar.AddComponent<Animator>();
            var armature = new GameObject("Armature");
            armature.transform.SetParent(avatar.transform, false);
            var hips = new GameObject("Hips");
            hips.transform.SetParent(armature.transform, false);
            var mesh = new GameObject("Renderer_Avatar");
            mesh.transform.SetParent(avatar.transform, false);
            var renderer = mesh.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = new Mesh { name = avatar.name, bounds = new Bounds(new Vector3(0, 0.9f, 0), new Vector3(0.6f, 1.8f, 0.4f)) };
            renderer.sharedMaterial = new Material { name = avatar.name };
            return avatar;
        }
    }
}

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;
        public ExtensionFilter(string filterName, params string[] filterExtensions) { Name = filterName; Extensions = filterExtensions; }
    }

    /// <summary>The file dialog: it returns the path(s) the host was given for the user's choice, of the kinds the
    /// filters let the user pick.</summary>
    public static class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            var allowed = (extensions ?? Array.Empty<ExtensionFilter>()).Where(f => f.Extensions != null).SelectMany(f => f.Extensions).ToList();
            string[] chosen = (Host.FileDialogPaths ?? Array.Empty<string>())
                .Where(p => allowed.Count == 0 || allowed.Contains("*") || allowed.Contains(Path.GetExtension(p).TrimStart('.').ToLowerInvariant())).ToArray();
            return multiselect ? chosen : chosen.Take(1).ToArray();
        }
    }
}
