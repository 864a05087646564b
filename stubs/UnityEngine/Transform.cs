// Stand-in for the Unity engine's Transform and RectTransform (UnityEngine core), written from the
// game's calls: hierarchy, local and world placement; no layout or rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal List<Transform> children = new List<Transform>();
		Vector3 m_LocalPosition;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;
		public bool hasChanged;

		internal void CopyFrom(Transform other, bool withHierarchy = true)
		{
			m_LocalPosition = other.m_LocalPosition; m_LocalRotation = other.m_LocalRotation; m_LocalScale = other.m_LocalScale;
			if (withHierarchy) { m_Parent = other.m_Parent; children = other.children; }
			if (this is RectTransform rt && other is RectTransform ro) rt.CopyRect(ro);
		}

		/// <summary>Puts a fresh clone under a parent without lifecycle calls (Instantiate does those once).</summary>
		internal void AttachRaw(Transform parent)
		{
			gameObject.sceneData?.roots.Remove(gameObject);
			gameObject.sceneData = null;
			m_Parent = parent;
			parent.children.Add(this);
		}

		public Transform parent { get => m_Parent; set => SetParent(value, true); }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p is object && p.isDestroyed) p = null;
			if (ReferenceEquals(p, m_Parent)) return;
			var go = gameObject;
			bool was = go.activeInHierarchy;
			Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
			var scene = root.gameObject.sceneData;
			// No check stops p from being this transform or one of its descendants, whereas Unity
			// refuses such a parent.
			if (m_Parent is object) m_Parent.children.Remove(this);
			else go.sceneData?.roots.Remove(go);
			m_Parent = p;
			if (p is object) { p.children.Add(this); go.sceneData = null; }
			else { go.sceneData = scene; scene?.roots.Add(go); }
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				var ps = p is object ? p.lossyScale : Vector3.one;
				m_LocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			hasChanged = true;
			if (was != go.activeInHierarchy) EngineLoop.ActiveChanged(go, !was);
		}
		static float Div(float a, float b) => b == 0 ? a : a / b;

		public Transform root { get { var t = this; while (t.m_Parent is object) t = t.m_Parent; return t; } }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
		public int GetSiblingIndex() => m_Parent is object ? m_Parent.children.IndexOf(this) : Siblings().IndexOf(gameObject);
		List<GameObject> Siblings() => gameObject.sceneData?.roots ?? new List<GameObject> { gameObject };
		public void SetSiblingIndex(int index)
		{
			// A root object keeps its place here, whereas Unity reorders it among its scene's root
			// objects.
			if (m_Parent is null) return;
			var list = m_Parent.children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public bool IsChildOf(Transform p) { for (var t = this; t is object; t = t.m_Parent) if (t == p) return true; return false; }
		public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }

		/// <summary>Finds a child by name, or by a path of names joined with '/'.</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				t = t.children.FirstOrDefault(c => !c.isDestroyed && c.name == part);
				if (t is null) return null;
			}
			return t;
		}
		public Transform FindChild(string n) => Find(n);

		public Vector3 localPosition { get => m_LocalPosition; set { m_LocalPosition = value; hasChanged = true; } }
		public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = value; hasChanged = true; } }
		public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => m_Parent is null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
			set => localPosition = m_Parent is null ? value : m_Parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => m_Parent is null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
			set => localRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => m_Parent is null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 p)
		{
			var t = this; var r = p;
			for (; t is object; t = t.m_Parent) r = t.m_LocalPosition + t.m_LocalRotation * Vector3.Scale(t.m_LocalScale, r);
			return r;
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var local = m_Parent is null ? p : m_Parent.InverseTransformPoint(p);
			var v = Quaternion.Inverse(m_LocalRotation) * (local - m_LocalPosition);
			return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

		public void Translate(Vector3 translation) => Translate(translation, Space.Self);
		public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : rotation * translation;
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
		public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			var q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
		public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 axis, float angle) => localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
		public void LookAt(Transform target) => LookAt(target.position);
		public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
	}

	public class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		public enum Edge { Left, Right, Top, Bottom }

		Vector2 m_SizeDelta = new Vector2(100, 100);
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		internal void CopyRect(RectTransform o) { m_SizeDelta = o.m_SizeDelta; anchorMin = o.anchorMin; anchorMax = o.anchorMax; pivot = o.pivot; }

		public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; hasChanged = true; } }
		/// <summary>Kept equal to the local position's x and y: there is no layout here.</summary>
		public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
		public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
		public Vector2 offsetMin { get => anchoredPosition - Vector2.Scale(sizeDelta, pivot); set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); } }
		public Vector2 offsetMax { get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); } }
		public Rect rect => new Rect(-pivot.x * Width, -pivot.y * Height, Width, Height);
		float Width => m_SizeDelta.x + ((m_Parent as RectTransform) is RectTransform p ? (anchorMax.x - anchorMin.x) * p.rect.width : 0);
		float Height => m_SizeDelta.y + ((m_Parent as RectTransform) is RectTransform p ? (anchorMax.y - anchorMin.y) * p.rect.height : 0);

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			var parentSize = (m_Parent as RectTransform)?.rect.size ?? Vector2.zero;
			int i = (int)axis;
			var s = sizeDelta;
			s[i] = size - parentSize[i] * (anchorMax[i] - anchorMin[i]);
			sizeDelta = s;
		}
		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			// The inset is ignored, and the anchors and position stay as they are; Unity also pins
			// the anchors to the given edge and places the rect the inset away from it.
			SetSizeWithCurrentAnchors(edge == Edge.Left || edge == Edge.Right ? Axis.Horizontal : Axis.Vertical, size);
		}
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			var r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
		}
		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			var r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin); fourCornersArray[1] = new Vector3(r.xMin, r.yMax);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax); fourCornersArray[3] = new Vector3(r.xMax, r.yMin);
		}
		/// <summary>
		/// This stub has nothing to do here because rect is worked out afresh on each read; Unity
		/// refreshes its cached rect data.
		/// </summary>
		public void ForceUpdateRectTransforms() { }
	}
}
