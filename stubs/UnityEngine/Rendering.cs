// Stand-in for the Unity engine: renderers, materials, particles, TextMesh, Animator and Canvas; they hold what is set and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Dictionary<string, float> mFloats = new Dictionary<string, float>();
		public Material() { }
		public Material(Material source) { mFloats = new Dictionary<string, float>(source.mFloats); color = source.color; }
		public Color color { get; set; } = Color.white;
		public void SetFloat(string name, float value) { mFloats[name] = value; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		/// <summary>
		/// Returns the stored object as is; Unity's getter hands back a per-renderer copy of the
		/// shared material.
		/// </summary>
		public Material material { get; set; } = new Material();
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class MeshRenderer : Renderer { }

	public class ParticleSystemRenderer : Renderer { }

	public class ParticleSystem : Component
	{
		public struct MainModule
		{
			internal ParticleSystem mOwner;
			public float duration => mOwner.mDuration;
		}
		internal float mDuration = 5f;
		public MainModule main => new MainModule { mOwner = this };
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
	}

	// Records parameters and triggers; no state machine runs.
	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> mBools = new Dictionary<string, bool>();
		readonly HashSet<string> mTriggers = new HashSet<string>();
		public float speed { get; set; } = 1f;
		public void SetBool(string name, bool value) { mBools[name] = value; }
		public void SetTrigger(string name) { mTriggers.Add(name); }
		/// <summary>
		/// Does nothing here; Unity switches to the named state.
		/// </summary>
		public void Play(string stateName) { }
	}

	public class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
	}
}
