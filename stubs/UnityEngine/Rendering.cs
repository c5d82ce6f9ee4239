// Stand-in for Unity's rendering, particle, animation and audio types: nothing is drawn or heard; each
// keeps the values set on it, and Animation and AudioSource record what was played.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		// Not copied by Instantiate, so a clone gets its own copy on its first read too.
		[System.NonSerialized] private Material ownMaterial;

		public bool enabled = true;
		public Material sharedMaterial;

		// This renderer's own material, copied from sharedMaterial on first read (and then also shared).
		public Material material
		{
			get
			{
				if (ownMaterial is null)
				{
					ownMaterial = new Material(sharedMaterial);
					sharedMaterial = ownMaterial;
				}
				return ownMaterial;
			}
			set
			{
				ownMaterial = value;
				sharedMaterial = value;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class ParticleSystemRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	public class TrailRenderer : Renderer
	{
		public Color startColor = Color.white;
		public Color endColor = Color.white;
	}

	public class Material : Object
	{
		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		public Color color = Color.white;
		public Texture mainTexture;

		public Material() { }

		// A copy of source (a blank material when source is null).
		public Material(Material source)
		{
			if (source == null) return;
			name = source.name;
			color = source.color;
			mainTexture = source.mainTexture;
			floats = new Dictionary<string, float>(source.floats);
		}

		public float GetFloat(string name)
		{
			floats.TryGetValue(name, out var value);
			return value;
		}

		public void SetFloat(string name, float value) { floats[name] = value; }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public enum TextureFormat { RGBA32 }

	public class Texture2D : Texture
	{
		// The encoded image last loaded into this texture.
		public byte[] imageBytes;

		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

		// Keeps the bytes; a PNG's header gives the size. False when there is nothing to load.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0) return false;
			imageBytes = data;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
				height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
			}
			return true;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
		public Vector2 pivot;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot };
		}
	}

	public class Mesh : Object
	{
		public Bounds bounds;
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class TextMesh : Component
	{
		public string text = "";
		public int fontSize;
	}

	public class ParticleSystem : Component
	{
		public void Play() { }
	}

	public enum PlayMode { StopSameLayer, StopAll }

	public class Animation : Behaviour
	{
		// What was played, in order ("" for the default clip), and the last of it.
		public List<string> played = new List<string>();
		public string lastPlayed;

		public bool Play() { return Play(""); }

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		public bool Play(string animation, PlayMode mode)
		{
			played.Add(animation);
			lastPlayed = animation;
			return true;
		}

		public void Stop() { }
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public float pitch = 1f;
		// The clips given to PlayOneShot, in order.
		public List<AudioClip> oneShots = new List<AudioClip>();

		public void PlayOneShot(AudioClip clip) { oneShots.Add(clip); }
	}
}
