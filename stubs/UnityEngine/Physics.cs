// Stand-in for Unity (not Unity's code): a simple physics step with sphere and flat terrain contacts, and raycasts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        Vector3 force;
        Vector3 torque;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => this.force += force;
        public void AddRelativeForce(Vector3 force) => AddForce(transform.TransformDirection(force));
        public void AddRelativeTorque(Vector3 torque) => this.torque += transform.TransformDirection(torque);

        public void AddForceAtPosition(Vector3 force, Vector3 position)
        {
            AddForce(force);
            torque += Vector3.Cross(position - transform.position, force);
        }

        // Inertia is taken as the mass.
        internal void Step(float dt)
        {
            if (!isKinematic)
            {
                Vector3 gravity = useGravity ? new Vector3(0, -9.81f, 0) : Vector3.zero;
                velocity = (velocity + (force / mass + gravity) * dt) * Math.Max(0, 1 - drag * dt);
                angularVelocity = (angularVelocity + torque / mass * dt) * Math.Max(0, 1 - angularDrag * dt);
                transform.position += velocity * dt;
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
            }
            force = torque = Vector3.zero;
        }
    }

    public class SphereCollider : Component
    {
        public float radius = 0.5f;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    public class Collision
    {
        public readonly GameObject gameObject;

        internal Collision(GameObject gameObject)
        {
            this.gameObject = gameObject;
        }
    }

    // A flat tile: its corner at its position, size wide and long, height above it.
    public class Terrain : Behaviour
    {
        public float detailObjectDistance;
        public float detailObjectDensity;
        public float height;
        public float size = 1000;

        public static Terrain[] activeTerrains => GameObject.InScene<Terrain>().Where(t => t.enabled).ToArray();
        public static Terrain activeTerrain => activeTerrains.FirstOrDefault();

        /// <summary>
        /// Gives the tile's one height wherever the point is, while a Unity terrain samples its
        /// heightmap.
        /// </summary>
        public float SampleHeight(Vector3 worldPosition) => height;

        // The tile under a point and the ground's height there.
        internal static Terrain Under(Vector3 point, Terrain[] tiles, out float ground)
        {
            Terrain tile = tiles.FirstOrDefault(t => t.transform.position.x <= point.x && point.x < t.transform.position.x + t.size
                && t.transform.position.z <= point.z && point.z < t.transform.position.z + t.size);
            ground = tile ? tile.transform.position.y + tile.SampleHeight(point) : float.NegativeInfinity;
            return tile;
        }
    }

    public static class Physics
    {
        internal static HashSet<(Component, Component)> contacts = new HashSet<(Component, Component)>();

        // Against the terrain and the spheres that the ray starts outside of.
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            Vector3 d = direction.normalized;
            foreach (SphereCollider c in GameObject.InScene<SphereCollider>())
            {
                Vector3 m = origin - c.transform.position;
                float b = Vector3.Dot(m, d), e = m.sqrMagnitude - c.radius * c.radius;
                if (e > 0 && b < 0 && b * b >= e && -b - Math.Sqrt(b * b - e) <= maxDistance)
                {
                    return true;
                }
            }
            Terrain[] tiles = Terrain.activeTerrains;
            // Ground is tested only at whole units along the ray, so a hit can be found up to a
            // unit past Unity's exact point. A distance under one unit tests only the origin.
            for (float s = 0; s <= maxDistance; s++)
            {
                Vector3 p = origin + d * s;
                if (Terrain.Under(p, tiles, out float ground) && p.y < ground)
                {
                    return true;
                }
            }
            return false;
        }

        static bool Moves(Rigidbody body) => body && !body.isKinematic;

        internal static void Step(float dt)
        {
            foreach (Rigidbody body in GameObject.InScene<Rigidbody>())
            {
                body.Step(dt);
            }
            var now = new HashSet<(Component, Component)>();
            SphereCollider[] colliders = GameObject.InScene<SphereCollider>();
            Terrain[] tiles = Terrain.activeTerrains;
            for (int i = 0; i < colliders.Length; i++)
            {
                SphereCollider a = colliders[i];
                Rigidbody ra = a.attachedRigidbody;
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    SphereCollider b = colliders[j];
                    Rigidbody rb = b.attachedRigidbody;
                    if (ra != rb && (Moves(ra) || Moves(rb))
                        && (a.transform.position - b.transform.position).magnitude < a.radius + b.radius)
                    {
                        // Overlapping spheres are reported but never pushed apart or slowed,
                        // unlike Unity's solver.
                        now.Add((a, b));
                    }
                }
                // A body that reaches the ground is put back on it, its fall turned into a rise.
                Terrain tile = Terrain.Under(a.transform.position, tiles, out float ground);
                float sink = ground - (a.transform.position.y - a.radius);
                if (Moves(ra) && tile && sink > 0)
                {
                    now.Add((a, tile));
                    ra.transform.position += Vector3.up * sink;
                    ra.velocity.y = Math.Abs(ra.velocity.y);
                }
            }
            foreach (var (a, b) in now.Except(contacts).ToArray())
            {
                // Only OnCollisionEnter is sent, once for each new pair; Unity also sends
                // OnCollisionStay and OnCollisionExit.
                Host.Send(a.gameObject, "OnCollisionEnter", new Collision(b.gameObject));
                Host.Send(b.gameObject, "OnCollisionEnter", new Collision(a.gameObject));
            }
            contacts = now;
        }
    }
}
