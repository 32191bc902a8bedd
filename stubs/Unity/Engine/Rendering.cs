// Stand-in for Unity's rendering, audio, animation and particle components: plain holders of what the code sets
// (nothing is drawn or played). Texture2D.LoadImage reads width and height from the PNG or JPEG header.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public int cullingMask = -1;
        public Color backgroundColor = Color.black;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public static Camera main => UnityEngine.Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        /// <summary>A ray from the camera through a screen point (pixels), with the field of view and the screen's aspect.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float aspect = (float)Screen.width / Screen.height;
            float tan = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float x = (2f * pos.x / Screen.width - 1f) * tan * aspect;
            float y = (2f * pos.y / Screen.height - 1f) * tan;
            // Unlike Unity, whose ray starts on the near clip plane, this stub starts the ray at
            // the camera's position.
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f), aspect = (float)Screen.width / Screen.height;
            // A point at or behind the camera gives (-1, -1, z) here, while Unity still projects x
            // and y and leaves z negative.
            if (local.z <= 0f) return new Vector3(-1, -1, local.z);
            return new Vector3((local.x / (local.z * tan * aspect) + 1f) * Screen.width / 2f, (local.y / (local.z * tan) + 1f) * Screen.height / 2f, local.z);
        }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public class Light : Behaviour
    {
        public float intensity = 1f;
        public float range = 10f;
        public Color color = Color.white;
        public LightType type = LightType.Point;
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(_bytes);
        public byte[] bytes => _bytes;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name yields a new shader here, while Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        /// <summary>
        /// This stub uses the string's hash, so two names can share an id, while Unity gives each
        /// name its own.
        /// </summary>
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        public Material() { }
        public Material(Material source) { if (source != null) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; foreach (var p in source._properties) _properties[p.Key] = p.Value; } }
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader;
        /// <summary>
        /// This is kept apart from the property store here, so GetColor("_Color") does not see it,
        /// unlike Unity, where color is that property.
        /// </summary>
        public Color color = Color.white;
        public Texture mainTexture;
        public void SetFloat(string name, float value) => _properties[name] = value;
        public float GetFloat(string name) => _properties.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetColor(string name, Color value) => _properties[name] = value;
        public Color GetColor(string name) => _properties.TryGetValue(name, out object v) && v is Color c ? c : Color.black;
        public void SetTexture(string name, Texture value) => _properties[name] = value;
        public Texture GetTexture(string name) => _properties.TryGetValue(name, out object v) ? v as Texture : null;
        public bool HasProperty(string name) => _properties.ContainsKey(name);
    }

    public class Mesh : Object
    {
        public Bounds bounds;
        public Vector3[] vertices = Array.Empty<Vector3>();
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) return;
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// This returns the shared mesh itself here, while Unity's getter makes a copy on first
        /// use.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        [NonSerialized] bool _enabled = true;
        public bool enabled { get => _enabled; set => _enabled = value; }
        public Material sharedMaterial;
        public Material[] sharedMaterials = Array.Empty<Material>();
        /// <summary>
        /// This gives the shared material itself (a new empty one when none is set), not a
        /// per-renderer copy as in Unity.
        /// </summary>
        public Material material { get => sharedMaterial ??= new Material(); set => sharedMaterial = value; }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
        public int sortingOrder;
        public bool isVisible => _enabled;
        /// <summary>The renderer's box in world space: its mesh's bounds (a unit box when it has none) moved by its transform.</summary>
        public virtual Bounds bounds
        {
            get
            {
                Mesh mesh = LocalMesh;
                Bounds local = mesh != null && mesh.bounds.size != Vector3.zero ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
                // The size is scaled but not rotated, so a rotated renderer's box differs from
                // Unity's, which encloses the rotated mesh.
                return new Bounds(transform.TransformPoint(local.center), Vector3.Scale(local.size, transform.lossyScale));
            }
        }
        internal virtual Mesh LocalMesh => GetComponent<MeshFilter>()?.sharedMesh;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public bool updateWhenOffscreen;
        public Transform rootBone;
        public Transform[] bones = Array.Empty<Transform>();
        internal override Mesh LocalMesh => sharedMesh;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }

    public class Texture2D : Texture
    {
        public byte[] RawData { get; private set; } = Array.Empty<byte>();
        public TextureFormat format { get; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; format = textureFormat; }
        public static Texture2D whiteTexture => new Texture2D(4, 4);
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        /// <summary>
        /// This returns the bytes LoadImage was given (JPEG too) or an empty array, while Unity
        /// encodes the texture's pixels.
        /// </summary>
        public byte[] EncodeToPNG() => RawData;
        public byte[] GetRawTextureData() => RawData;

        /// <summary>Takes the size from a PNG or JPEG header; anything else is not an image (false, as Unity answers).</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// Only the header is read: the size is set, no pixels are decoded, and format and
        /// markNonReadable are left alone.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16);
                height = BigEndian(data, 20);
                RawData = data;
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte marker = data[i + 1];
                    int length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (data[i + 5] << 8) | data[i + 6];
                        width = (data[i + 7] << 8) | data[i + 8];
                        RawData = data;
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
        static int BigEndian(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };
    }

    public class RuntimeAnimatorController : Object { }

    public class Avatar : Object { }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        public RuntimeAnimatorController runtimeAnimatorController;
        public Avatar avatar;
        public bool applyRootMotion;
        public float speed = 1f;
        public void SetFloat(string name, float value) => _parameters[name] = value;
        public float GetFloat(string name) => _parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetBool(string name, bool value) => _parameters[name] = value;
        public bool GetBool(string name) => _parameters.TryGetValue(name, out object v) && v is bool b && b;
        public void SetInteger(string name, int value) => _parameters[name] = value;
        public int GetInteger(string name) => _parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
        public void SetTrigger(string name) => _parameters[name] = "trigger";
        public void ResetTrigger(string name) => _parameters.Remove(name);
        public bool IsTriggerSet(string name) => _parameters.TryGetValue(name, out object v) && v as string == "trigger";
        public void Play(string stateName) => _parameters["state"] = stateName;
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode;
        public bool legacy = true;
    }

    public class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length => clip?.length ?? 0f;
        public float normalizedTime { get => length > 0 ? time / length : 0f; set => time = value * length; }
        public WrapMode wrapMode { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
    }

    /// <summary>Legacy animation: the clips it holds, which one plays (no pose is computed).</summary>
    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        [NonSerialized] List<AnimationState> _states = new List<AnimationState>();
        public bool isPlaying => _states.Any(s => s.enabled);
        public AnimationState this[string name] => _states.FirstOrDefault(s => s.name == name);
        public void AddClip(AnimationClip clip, string newName) => _states.Add(new AnimationState { clip = clip, name = newName });
        public void RemoveClip(string name) => _states.RemoveAll(s => s.name == name);
        public int GetClipCount() => _states.Count;
        public bool Play() => clip != null && Play(clip.name);
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        /// <summary>
        /// The mode is ignored and time never advances, so a started clip stays playing until Stop.
        /// </summary>
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState state = this[animation];
            if (state == null) return false;
            foreach (AnimationState s in _states) s.enabled = false;
            state.enabled = true;
            state.time = 0f;
            return true;
        }
        public bool IsPlaying(string name) => this[name]?.enabled ?? false;
        public void Stop() { foreach (AnimationState s in _states) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
        public void Rewind() { foreach (AnimationState s in _states) s.time = 0f; }
        public IEnumerator GetEnumerator() => _states.ToList().GetEnumerator();
    }

    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
        public int samples { get; internal set; }
        public int frequency { get; internal set; } = 44100;
        public int channels { get; internal set; } = 2;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float time;
        public bool isPlaying { get; private set; }
        public AudioClip LastOneShot { get; private set; }
        /// <summary>
        /// With no time passing, isPlaying stays true until Stop or Pause, even for a clip that
        /// does not loop.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void PlayOneShot(AudioClip shot) => LastOneShot = shot;
        public void PlayOneShot(AudioClip shot, float volumeScale) => LastOneShot = shot;
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// No paused state exists here, while Unity also has one in which isPlaying and isStopped
        /// are both false.
        /// </summary>
        public bool isStopped => !isPlaying;
        public void Play() => Play(true);
        public void Play(bool withChildren) => isPlaying = true;
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => isPlaying = false;
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;
        public void Clear() { }
        public void Emit(int count) { }
    }

    public class ParticleSystemRenderer : Renderer { }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public bool overrideSorting;
        public int sortingOrder;
        public Camera worldCamera;
        public float scaleFactor = 1f;
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() != null) root = t.GetComponent<Canvas>();
                return root;
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }
}
