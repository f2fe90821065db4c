// Stand-in for Unity's UnityEngine.Transform / RectTransform (no Unity here): the hierarchy and local/world
// position, rotation and scale. RectTransform keeps its rect as plain data (no layout engine).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		[SerializeField] Vector3 _localPosition;
		[SerializeField] Quaternion _localRotation = Quaternion.identity;
		[SerializeField] Vector3 _localScale = Vector3.one;

		internal Transform() { }

		internal virtual void CopyFrom(Transform t)
		{
			_localPosition = t._localPosition;
			_localRotation = t._localRotation;
			_localScale = t._localScale;
			_parent = t._parent;
			_children.AddRange(t._children);
			foreach (var c in _children)
				c._parent = this;
			if (_parent != null)
				_parent._children[_parent._children.IndexOf(t)] = this;
		}

		public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
		public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
		public Vector3 localScale { get => _localScale; set => _localScale = value; }

		public Vector3 position
		{
			get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
			set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
			set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}

		public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 p)
		{
			for (var t = this; t != null; t = t._parent)
				p = t._localPosition + t._localRotation * Vector3.Scale(t._localScale, p);
			return p;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (_parent != null)
				p = _parent.InverseTransformPoint(p);
			p = Quaternion.Inverse(_localRotation) * (p - _localPosition);
			return new Vector3(Div(p.x, _localScale.x), Div(p.y, _localScale.y), Div(p.z, _localScale.z));
		}

		static float Div(float a, float b) => b == 0 ? 0 : a / b;

		public Transform parent { get => _parent; set => SetParent(value); }

		public Transform root
		{
			get
			{
				var t = this;
				while (t._parent != null)
					t = t._parent;
				return t;
			}
		}

		public Transform GetChild(int index) => _children[index];

		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			if (p == _parent)
				return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool was = _go.activeInHierarchy;
			if (_parent == null)
				_go._scene = null;
			else
			{
				_parent._children.Remove(this);
				_go._scene = _parent.root._go._scene;
			}
			_parent = p;
			p?._children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				_localScale = p == null ? scale : new Vector3(Div(scale.x, p.lossyScale.x), Div(scale.y, p.lossyScale.y), Div(scale.z, p.lossyScale.z));
			}
			if (was != _go.activeInHierarchy)
				World.HierarchyActivation(_go, !was);
		}
	}

	public sealed class RectTransform : Transform
	{
		public enum Edge { Left, Right, Top, Bottom }

		[SerializeField] Rect _rect = new Rect(-50, -50, 100, 100);

		public Rect rect => _rect;

		internal override void CopyFrom(Transform t)
		{
			base.CopyFrom(t);
			if (t is RectTransform r)
				_rect = r._rect;
		}

		/// <summary>
		/// Only the width or the height changes in this stub, and the inset is ignored. The edge
		/// only picks which one. Unity also anchors the rect to that parent edge and places it at
		/// the inset.
		/// </summary>
		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			if (edge == Edge.Left || edge == Edge.Right)
				_rect.width = size;
			else
				_rect.height = size;
		}
	}
}
