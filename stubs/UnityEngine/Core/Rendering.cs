// Stand-in for Unity's rendering, audio, animation, physics and web types: they keep the values the game sets and draw or play nothing; rays meet box colliders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }
	public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	/// A texture whose pixels are kept in memory (blank white until set).
	public class Texture2D : Texture
	{
		Color[] m_pixels;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) {}
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) {}
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			this.width = width; this.height = height;
			m_pixels = new Color[width * height];
			for (int i = 0; i < m_pixels.Length; i++) m_pixels[i] = Color.white;
		}
		/// <summary>
		/// Out-of-range coordinates are always clamped, whatever wrapMode is; Unity repeats them
		/// when wrapMode is Repeat.
		/// </summary>
		public Color GetPixel(int x, int y) { return m_pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[y * width + x] = c; }
		public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }
		public void Apply() {}
	}

	public class Sprite : Object {}
	public class Shader : Object {}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = new Vector2(1, 1);
		public void SetTexture(string name, Texture t) { m_values[name] = t; if (name == "_MainTex") mainTexture = t; }
		public void SetFloat(string name, float v) { m_values[name] = v; }
		public void SetVector(string name, Vector4 v) { m_values[name] = v; }
		public void SetColor(string name, Color c) { if (name == "_Color") color = c; else m_values[name] = c; }
	}

	public class Renderer : Component
	{
		[SerializeField] Material[] m_materials = { new Material() };
		public bool enabled { get; set; } = true;
		/// <summary>
		/// Gives the stored material itself; in Unity this getter makes a copy for the renderer on
		/// first use.
		/// </summary>
		public Material material { get { return m_materials.Length > 0 ? m_materials[0] : null; } set { m_materials = new[] { value }; } }
		public Material[] materials { get { return m_materials; } set { m_materials = value; } }
	}
	public class MeshRenderer : Renderer {}

	public class Font : Object
	{
		public Material material { get; set; } = new Material();
	}
	public class TextMesh : Component
	{
		public Font font { get; set; }
		public string text { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class Camera : Behaviour
	{
		public static Camera main { get { return Array.Find(FindObjectsOfType<Camera>(), c => c.enabled && c.CompareTag("MainCamera")); } }
		public static Camera current { get { return main; } }
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		/// <summary>
		/// Always the full screen, ignoring rect, which in Unity scales it.
		/// </summary>
		public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
		/// <summary>
		/// The position is ignored: the ray always runs along the camera's forward axis, whereas
		/// Unity's passes through that screen point.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 position) { return new Ray(transform.position, transform.forward); }
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300;
		public static Color ambientLight { get; set; }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) {}
		public static void DrawWireSphere(Vector3 center, float radius) {}
		public static void DrawWireCube(Vector3 center, Vector3 size) {}
	}

	public class AudioClip : Object { public float length { get; set; } }
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip) {}
		public void PlayOneShot(AudioClip clip, float volumeScale) {}
	}
	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1;
		public float range { get; set; } = 10;
	}

	public static class AudioListener
	{
		public static float volume { get; set; } = 1;
	}

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1;
	}
	/// Keeps the name of the clip it was last told to play; plays it for the clip's length of game time only when it holds
	/// that clip (Unity plays no state it lacks); nothing moves.
	public class Animation : Behaviour, IEnumerable
	{
		float m_end;
		public AnimationClip clip { get; set; }
		public string current { get; private set; }
		public bool isPlaying { get { return Time.time < m_end; } }
		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string animation)
		{
			current = animation;
			bool held = clip != null && clip.name == animation;
			m_end = held ? Time.time + clip.length : 0;
			return held;
		}
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void Stop() { current = null; m_end = 0; }
		public IEnumerator GetEnumerator() { yield break; }
	}
	public class Animator : Behaviour
	{
		readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
		public static int StringToHash(string name) { return name.GetHashCode(); }
		public void SetBool(int id, bool value) { m_bools[id] = value; }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
	}
	public class ParticleSystem : Component
	{
		public float duration { get; set; } = 5;
		public bool enableEmission { get; set; } = true;
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}
	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_center, m_size = Vector3.one;
		public Vector3 center { get { return m_center; } set { m_center = value; } }
		public Vector3 size { get { return m_size; } set { m_size = value; } }
	}
	public class MeshCollider : Collider {}

	/// Rays against the enabled BoxColliders of active objects in the layer mask, the nearest hit first;
	/// as in Unity, a box that holds the ray's start is not hit.
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance) { return Raycast(ray, out hit, distance, ~(1 << 2)); } // all layers but Ignore Raycast
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask)
		{
			RaycastHit[] hits = RaycastAll(ray, distance, layerMask);
			hit = hits.Length > 0 ? hits[0] : default(RaycastHit);
			return hits.Length > 0;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int layerMask) { return Raycast(new Ray(origin, direction), out hit, distance, layerMask); }
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask) { return RaycastAll(new Ray(origin, direction), distance, layerMask); }
		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
			{
				if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
				// The ray in the box's local space, where the box spans center +- size / 2; distances along it stay world distances.
				Matrix4x4 toLocal = box.transform.localToWorldMatrix.inverse;
				Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyPoint3x4(ray.origin + ray.direction) - o;
				float[] from = { o.x - box.center.x, o.y - box.center.y, o.z - box.center.z }, dir = { d.x, d.y, d.z };
				float[] half = { box.size.x / 2, box.size.y / 2, box.size.z / 2 };
				float near = float.NegativeInfinity, far = float.PositiveInfinity;
				for (int i = 0; i < 3; i++)
				{
					if (Mathf.Abs(dir[i]) < 1e-6f)
					{
						if (Mathf.Abs(from[i]) > half[i]) far = float.NegativeInfinity;
						continue;
					}
					float t1 = (-half[i] - from[i]) / dir[i], t2 = (half[i] - from[i]) / dir[i];
					near = Mathf.Max(near, Mathf.Min(t1, t2));
					far = Mathf.Min(far, Mathf.Max(t1, t2));
				}
				if (near > 0 && near <= far && near <= distance)
					hits.Add(new RaycastHit { collider = box, point = ray.origin + ray.direction * near, distance = near });
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
	}

	/// A real HTTP request made with the framework's client; the fixed-step player waits for it when first asked whether it is done, so that runs repeat.
	public class WWW : IDisposable
	{
		static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly System.Threading.Tasks.Task m_task;
		public WWW(string url)
		{
			this.url = url;
			m_task = Fetch(url);
		}
		async System.Threading.Tasks.Task Fetch(string url)
		{
			try
			{
				using (var r = await s_client.GetAsync(url))
				{
					bytes = await r.Content.ReadAsByteArrayAsync();
					foreach (var h in r.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
					if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
			}
			catch (Exception e) { error = e.Message; }
		}
		public string url { get; private set; }
		public bool isDone { get { m_task.Wait(); return true; } }
		public float progress { get { return isDone ? 1 : 0; } }
		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
		/// <summary>
		/// A fresh blank 1x1 texture on each call, whatever was downloaded; Unity decodes the image
		/// bytes.
		/// </summary>
		public Texture2D texture { get { return new Texture2D(1, 1) { name = url }; } }
		public void Dispose() {}
	}
}
