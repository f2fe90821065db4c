// Stand-in for Unity's 2D physics (no Unity here): Rigidbody2D velocity moves its object each fixed step,
// circle colliders report trigger contacts (OnTriggerEnter2D on both objects, once per contact) and answer
// overlap queries.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Rigidbody2D : Component
	{
		// Not serialized, as in Unity: a copy starts at rest.
		public Vector2 velocity { get; set; }

		internal override void Added() => Physics2D._bodies.Add(this);
		internal override void Removed() => Physics2D._bodies.Remove(this);
	}

	public class Collider2D : Behaviour
	{
		internal bool _on;
		internal Vector2 _center;
		internal float _radius;
		internal Rigidbody2D _body;

		internal Rigidbody2D attachedRigidbody
		{
			get
			{
				for (var t = transform; t != null; t = t._parent)
					if (t._go.GetComponent<Rigidbody2D>() is Rigidbody2D rb)
						return rb;
				return null;
			}
		}

		internal virtual float WorldRadius => 0.5f * MaxScale;
		internal float MaxScale
		{
			get
			{
				var s = transform.lossyScale;
				return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
			}
		}
		internal Vector2 Center => transform.position;
		internal bool Active => _enabled && _go.activeInHierarchy;

		internal override void Added() => Physics2D._colliders.Add(this);
		internal override void Removed() => Physics2D._colliders.Remove(this);
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal override float WorldRadius => radius * MaxScale;
	}

	public static class Physics2D
	{
		internal static readonly List<Rigidbody2D> _bodies = new List<Rigidbody2D>();
		internal static readonly List<Collider2D> _colliders = new List<Collider2D>();
		static readonly HashSet<(Collider2D, Collider2D)> _contacts = new HashSet<(Collider2D, Collider2D)>();

		// Uses the centres and radii taken at the start of the step's contact pass.
		static bool Touch(Collider2D a, Collider2D b)
		{
			float r = a._radius + b._radius;
			return (a._center - b._center).sqrMagnitude < r * r;
		}

		internal static void Simulate(float dt)
		{
			foreach (var b in _bodies.ToArray())
				if (b.velocity != Vector2.zero && b._go.activeInHierarchy)
					b.transform.position += (Vector3)(b.velocity * dt);

			var all = new List<Collider2D>();
			foreach (var c in _colliders)
				if (c._on = c.Active)
				{
					c._center = c.Center;
					c._radius = c.WorldRadius;
					c._body = c.attachedRigidbody;
					all.Add(c);
				}
			_contacts.RemoveWhere(p => p.Item1._destroyed || p.Item2._destroyed || !p.Item1._on || !p.Item2._on || !Touch(p.Item1, p.Item2));
			foreach (var a in all)
				if (a._body is Rigidbody2D ra)
					foreach (var b in all)
					{
						if (ra == b._body || !Touch(a, b) || !a.Active || !b.Active)
							continue;
						if (!_contacts.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a)))
							continue;
						Send(a._go, b);
						Send(b._go, a);
					}
		}

		// A deactivated object leaves its contacts, so touching again after it comes back is a new contact, as in Unity.
		internal static void EndContacts(GameObject go) => _contacts.RemoveWhere(p => p.Item1._go == go || p.Item2._go == go);

		static void Send(GameObject go, Collider2D other)
		{
			foreach (var c in go._components.ToArray())
				if (c is MonoBehaviour m && m._awoken && !m._destroyed)
					Messages.Send(m, Messages.Of(m).OnTriggerEnter2D, other);
		}

		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
		{
			int n = 0;
			foreach (var c in _colliders)
			{
				if (n == results.Length)
					break;
				if (!c.Active || (layerMask & (1 << c._go.layer)) == 0)
					continue;
				float r = radius + c.WorldRadius;
				if ((c.Center - point).sqrMagnitude < r * r)
					results[n++] = c;
			}
			return n;
		}

		internal static void Clear()
		{
			_bodies.Clear();
			_colliders.Clear();
			_contacts.Clear();
		}
	}
}
