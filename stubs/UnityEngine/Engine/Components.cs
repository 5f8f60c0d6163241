// Stand-in for the Unity engine (UnityEngine): built-in components (Camera, CanvasGroup, Renderer, Rigidbody,
// Animator, AudioSource) and rendering / physics helpers. They keep what is set; rendering, physics, audio and
// animation do nothing visible and return neutral values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RenderTextureFormat { ARGB32 = 0 }
	public enum RenderTextureReadWrite { Default }

	public sealed class Camera : Behaviour
	{
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderTexture targetTexture { get; set; }
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		/// The first enabled camera tagged (or named) "MainCamera", else the first enabled camera.
		public static Camera main
		{
			get
			{
				Camera[] all = allCameras;
				foreach (Camera c in all) if (c.gameObject.tag == "MainCamera") return c;
				foreach (Camera c in all) if (c.name == "MainCamera" || c.name == "Main Camera") return c;
				return all.Length > 0 ? all[0] : null;
			}
		}
		/// The enabled cameras on active objects.
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> l = new List<Camera>();
				foreach (GameObject go in Engine.AllSceneObjects(false))
					foreach (Component c in go.ComponentsSnapshot())
						if (c is Camera && ((Camera)c).enabled) l.Add((Camera)c);
				return l.ToArray();
			}
		}
		public void Render() { }
		public void ResetAspect() { }
		/// Neutral projection: screen centre plus the offset from the camera in its own axes (1 unit = 100 px).
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			return new Vector3(pixelWidth / 2f + local.x * 100f, pixelHeight / 2f + local.y * 100f, local.z);
		}
		internal Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 local = new Vector3((p.x - pixelWidth / 2f) / 100f, (p.y - pixelHeight / 2f) / 100f, p.z);
			return transform.position + transform.rotation * local;
		}
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0)), transform.rotation * Vector3.forward); }
	}

	public sealed class CanvasGroup : Component
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public sealed class MaterialPropertyBlock { }

	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		bool m_Instanced;
		public bool enabled { get; set; } = true;
		/// Reading gives the renderer's own copies of its materials (made on the first read, as Unity does).
		public Material[] materials
		{
			get
			{
				lock (this)
				{
					if (!m_Instanced)
					{
						for (int i = 0; i < m_Materials.Length; i++)
							if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
						m_Instanced = true;
					}
					return (Material[])m_Materials.Clone();
				}
			}
			set { lock (this) { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_Instanced = false; } }
		}
		/// A unit box at the object's position, scaled by its scale.
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
		public void SetPropertyBlock(MaterialPropertyBlock block) { }
	}

	public class MeshRenderer : Renderer { }

	public sealed class Rigidbody : Component
	{
		public bool freezeRotation { get; set; }
	}

	public sealed class Animator : Behaviour
	{
		readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
		public void SetBool(string name, bool value) { lock (m_Bools) m_Bools[name] = value; }
		public bool GetBool(string name) { bool v; lock (m_Bools) return m_Bools.TryGetValue(name, out v) && v; }
	}

	/// Plays nothing aloud: a sound that starts unmuted is printed ("sound: <clip>"), and a looping source (the
	/// music; loop is set in its prefab) shows in the host's tree as playing until it is stopped.
	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool mute { get; set; }
		public bool loop;
		internal bool m_Playing;
		public void Play()
		{
			if (clip == null) return;
			m_Playing = loop;
			if (!mute) Debug.Log("sound: " + clip.name);
		}
		public void Stop() { m_Playing = false; }
	}

	public sealed class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			m_Width = width; m_Height = height;
		}
		public static RenderTexture active { get; set; }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			return new RenderTexture(width, height, depthBuffer, format, readWrite);
		}
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public struct Ray
	{
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 origin { get; set; }
		public Vector3 direction { get; set; }
	}

	public struct RaycastHit
	{
		public Transform transform { get { return null; } }
	}

	/// No physics: nothing is hit.
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = default(RaycastHit); return false; }
	}

	public static class RectTransformUtility
	{
		/// The point in the rect's local space; with no camera, the screen's centre is the root's pivot.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 world = cam != null ? cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0))
				: rect.root.position + new Vector3(screenPoint.x - Screen.width / 2f, screenPoint.y - Screen.height / 2f, 0);
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
		}
	}
}
