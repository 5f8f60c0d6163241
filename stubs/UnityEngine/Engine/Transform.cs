// Stand-in for the Unity engine (UnityEngine): Transform (hierarchy, local/world position, rotation, scale)
// and RectTransform (anchors, pivot, size; rect computed from the parent's rect, a root spans the Screen).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _localPosition;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;

		internal Transform[] ChildrenSnapshot() { lock (Engine.Sync) return _children.ToArray(); }

		public Transform parent { get { return _parent; } set { SetParent(value, true); } }
		/// <summary>
		/// This is internal here, while Unity's Transform.root is public; it follows _parent up to
		/// the transform that has none.
		/// </summary>
		internal Transform root { get { Transform t = this; while (t._parent != null) t = t._parent; return t; } }
		public int childCount { get { lock (Engine.Sync) return _children.Count; } }
		public Transform GetChild(int index) { lock (Engine.Sync) return _children[index]; }
		public IEnumerator GetEnumerator() { return ChildrenSnapshot().GetEnumerator(); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if ((object)p == (object)_parent) return;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			Engine.Reparent(this, p, -1);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = _parent != null ? _parent.lossyScale : Vector3.one;
				_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (wasActive != gameObject.activeInHierarchy) Engine.ActivationChanged(gameObject);
		}
		static float Div(float a, float b) { return b == 0 ? a : a / b; }

		/// Finds a child by name or path ("a/b"), inactive ones too.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.ChildrenSnapshot()) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public int GetSiblingIndex() { lock (Engine.Sync) return _parent != null ? _parent._children.IndexOf(this) : Engine.Roots.IndexOf(gameObject); }
		public void SetSiblingIndex(int index) { Engine.Reparent(this, _parent, index); }
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public Vector3 localPosition
		{
			get { return _localPosition; }
			set { RectTransform rt = this as RectTransform; if (rt != null) rt._anchoredPosition += (Vector2)(value - _localPosition); _localPosition = value; }
		}
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
		/// <summary>
		/// This multiplies local scales up the chain and ignores rotation, and it is internal here;
		/// Unity's public lossyScale also takes parent rotations into account.
		/// </summary>
		internal Vector3 lossyScale
		{
			get { Vector3 s = _localScale; for (Transform t = _parent; t != null; t = t._parent) s = Vector3.Scale(s, t._localScale); return s; }
		}
		public Quaternion rotation
		{
			get { return _parent != null ? _parent.rotation * _localRotation : _localRotation; }
			set { _localRotation = _parent != null ? Quaternion.Inverse(_parent.rotation) * value : value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 position
		{
			get { return _parent != null ? _parent.TransformPoint(_localPosition) : _localPosition; }
			set { localPosition = _parent != null ? _parent.InverseTransformPoint(value) : value; }
		}
		internal Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale, v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
		}
		public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }
	}

	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }

		internal Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f);
		internal Vector2 _anchoredPosition, _sizeDelta = new Vector2(100, 100), _pivot = new Vector2(0.5f, 0.5f);

		/// <summary>
		/// Setting the anchors leaves _localPosition unchanged, unlike Unity, where localPosition
		/// follows the anchors' reference point so that anchoredPosition keeps its value.
		/// </summary>
		public Vector2 anchorMin { get { return _anchorMin; } set { _anchorMin = value; } }
		public Vector2 anchorMax { get { return _anchorMax; } set { _anchorMax = value; } }
		public Vector2 pivot { get { return _pivot; } set { _pivot = value; } }
		public Vector2 sizeDelta { get { return _sizeDelta; } set { _sizeDelta = value; } }
		public Vector2 anchoredPosition
		{
			get { return _anchoredPosition; }
			set { _localPosition += (Vector3)(value - _anchoredPosition); _anchoredPosition = value; m_Placed = true; }
		}
		/// Set once the code places it (anchoredPosition), so the host's tree shows where, zero too.
		internal bool m_Placed;
		public Vector2 offsetMin
		{
			get { return _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot); }
			set { Vector2 d = value - offsetMin; _sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - _pivot); }
		}
		public Vector2 offsetMax
		{
			get { return _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot); }
			set { Vector2 d = value - offsetMax; _sizeDelta += d; anchoredPosition += Vector2.Scale(d, _pivot); }
		}

		Vector2 ParentSize()
		{
			RectTransform p = _parent as RectTransform;
			if (p != null) return p.rect.size;
			return Vector2.zero;
		}
		public Rect rect
		{
			get
			{
				Vector2 size;
				if (_parent == null) size = new Vector2(Screen.width, Screen.height);
				else size = Vector2.Scale(ParentSize(), _anchorMax - _anchorMin) + _sizeDelta;
				return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
			}
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			Vector2 sd = _sizeDelta;
			sd[i] = size - ParentSize()[i] * (_anchorMax[i] - _anchorMin[i]);
			_sizeDelta = sd;
		}
	}
}
