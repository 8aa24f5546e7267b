// Stand-in for the Unity engine: Transform and RectTransform, composed through the parents.
// It is not the engine.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
		}

		public void SetParent(Transform _parent, bool _worldPositionStays)
		{
			Reparent(_parent, _worldPositionStays);
			gameObject.Sync();
		}

		internal void Reparent(Transform _parent, bool _worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			Detach();
			parentTransform = _parent;
			if (_parent != null)
				_parent.children.Add(this);
			if (_worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 p = _parent != null ? _parent.lossyScale : Vector3.one;
				localScale = new Vector3(scale.x / p.x, scale.y / p.y, scale.z / p.z);
			}
		}

		internal void Detach()
		{
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = null;
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int _index)
		{
			return children[_index];
		}

		public void SetSiblingIndex(int _index)
		{
			// An object without a parent keeps its place here, whereas Unity reorders it among the
			// scene's root objects.
			if (parentTransform == null)
				return;
			List<Transform> list = parentTransform.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(_index, 0, list.Count), this);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public Vector3 TransformPoint(Vector3 _point)
		{
			Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, _point);
			return parentTransform != null ? parentTransform.TransformPoint(p) : p;
		}

		public Vector3 InverseTransformPoint(Vector3 _point)
		{
			Vector3 p = (parentTransform != null ? parentTransform.InverseTransformPoint(_point) : _point) - localPosition;
			p = Quaternion.Inverse(localRotation) * p;
			return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
		}

		public Vector3 position
		{
			get { return parentTransform != null ? parentTransform.TransformPoint(localPosition) : localPosition; }
			set { localPosition = parentTransform != null ? parentTransform.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return parentTransform != null ? parentTransform.rotation * localRotation : localRotation; }
			set { localRotation = parentTransform != null ? Quaternion.Inverse(parentTransform.rotation) * value : value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return parentTransform != null ? Vector3.Scale(parentTransform.lossyScale, localScale) : localScale; }
		}

		internal virtual void CopyFrom(Transform _other)
		{
			localPosition = _other.localPosition;
			localRotation = _other.localRotation;
			localScale = _other.localScale;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta;
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		public Rect rect
		{
			// The size is sizeDelta alone. Unity adds the parent's size times the span from
			// anchorMin to anchorMax, so stretched rects read smaller here.
			get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
		}

		internal override void CopyFrom(Transform _other)
		{
			base.CopyFrom(_other);
			var other = (RectTransform)_other;
			anchoredPosition = other.anchoredPosition;
			sizeDelta = other.sizeDelta;
			anchorMin = other.anchorMin;
			anchorMax = other.anchorMax;
			pivot = other.pivot;
		}
	}
}
