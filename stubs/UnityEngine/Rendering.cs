// Stand-in for Unity's renderers, Material, Shader, Light and Canvas: nothing is drawn, each holds the values the game sets.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool ownMaterial;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }

		public string sortingLayerName
		{
			get { return SortingLayer.IDToName(sortingLayerID) ?? "Default"; }
			set { sortingLayerID = SortingLayer.NameToID(value); }
		}

		/// <summary>
		/// True whenever the renderer is enabled and its object is active; Unity's isVisible is
		/// true only while some camera sees the renderer.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }

		// A unit square around the transform, scaled by it.
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

		public Material sharedMaterial { get; set; }

		// The renderer's own copy of its shared material, made on first use.
		public Material material
		{
			get
			{
				if (!ownMaterial || sharedMaterial == null)
				{
					sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null);
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				ownMaterial = true;
			}
		}

		public Material[] materials
		{
			get { return new[] { material }; }
			set { material = value.Length > 0 ? value[0] : null; }
		}

		public Material[] sharedMaterials
		{
			get { return sharedMaterial != null ? new[] { sharedMaterial } : new Material[0]; }
			set { sharedMaterial = value.Length > 0 ? value[0] : null; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
	}

	public class ParticleSystemRenderer : Renderer { }

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		// Every name finds a shader; the same name answers the same one.
		public static Shader Find(string name)
		{
			// Unity returns null for a shader name it does not know.
			if (!shaders.TryGetValue(name, out Shader s))
			{
				s = new Shader { name = name };
				shaders[name] = s;
			}
			return s;
		}

		public bool isSupported { get { return true; } }
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "Material";
		}

		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			foreach (var kv in source.colors)
				colors[kv.Key] = kv.Value;
			foreach (var kv in source.floats)
				floats[kv.Key] = kv.Value;
			foreach (var kv in source.textures)
				textures[kv.Key] = kv.Value;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string prop, Color c) { colors[prop] = c; }
		public Color GetColor(string prop) { return colors.TryGetValue(prop, out Color c) ? c : Color.white; }
		public void SetFloat(string prop, float f) { floats[prop] = f; }
		public float GetFloat(string prop) { return floats.TryGetValue(prop, out float f) ? f : 0f; }
		public void SetTexture(string prop, Texture t) { textures[prop] = t; }
		public Texture GetTexture(string prop) { return textures.TryGetValue(prop, out Texture t) ? t : null; }
		/// <summary>
		/// True only for properties set on this material or copied from its source; Unity answers
		/// by whether the shader declares the property.
		/// </summary>
		public bool HasProperty(string prop) { return colors.ContainsKey(prop) || floats.ContainsKey(prop) || textures.ContainsKey(prop); }
	}

	public class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay,
		ScreenSpaceCamera,
		WorldSpace
	}

	public class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public float planeDistance { get; set; } = 100f;
	}
}
