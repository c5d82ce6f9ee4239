// Stand-in for Unity's physics components: colliders (sphere triggers are checked by StandIn.Frame) and a Rigidbody that only records.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;

		public virtual Bounds bounds => new Bounds(transform.position, Vector3.one);
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal Vector3 worldCenter => transform.TransformPoint(center);

		internal float worldRadius
		{
			get
			{
				var s = transform.lossyScale;
				return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}

		public override Bounds bounds => new Bounds(worldCenter, Vector3.one * (2f * worldRadius));
	}

	public class MeshCollider : Collider
	{
		// The mesh's bounds placed and scaled by the transform, or a unit box at the transform.
		public override Bounds bounds
		{
			get
			{
				var filter = GetComponent<MeshFilter>();
				if (filter == null || filter.mesh == null) return base.bounds;
				var b = filter.mesh.bounds;
				var size = Vector3.Scale(b.size, transform.lossyScale);
				return new Bounds(transform.TransformPoint(b.center), new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
			}
		}
	}

	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	// No simulation: keeps its flags and the forces given to it, in order.
	public class Rigidbody : Component
	{
		public bool useGravity = true;
		public bool isKinematic;
		public List<Vector3> forces = new List<Vector3>();

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { forces.Add(force); }
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
	}
}
