// Stand-in for Unity's UnityEngine rendering components: Renderer, MeshRenderer, SpriteRenderer, MeshFilter,
// MaterialPropertyBlock, Light, ParticleSystem. They keep their data and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class MaterialPropertyBlock
	{
		internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public void SetFloat(string name, float value) => values[name] = value;
		public void SetVector(string name, Vector4 value) => values[name] = value;
		public void Clear() => values.Clear();
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material;
		Dictionary<string, object> block; // replaced, never changed in place: Instantiate's copies share it

		public void GetPropertyBlock(MaterialPropertyBlock properties)
		{
			properties.Clear();
			if (block != null)
				foreach (var kv in block) properties.values[kv.Key] = kv.Value;
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties) => block = new Dictionary<string, object>(properties.values);
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
		public void Clear() { }
	}
}
