// Plain stand-in of the Unity engine (not Unity's code): 2D bodies, circle and axis-aligned box
// colliders that scale with their transform, contacts with their messages, and overlap queries.
namespace UnityEngine
{
    using System.Collections.Generic;

    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public struct LayerMask
    {
        private static readonly string[] _names = new string[32];

        static LayerMask()
        {
            string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
            builtIn.CopyTo(_names, 0);
        }

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        /// <summary>-1 for a name no layer has.</summary>
        public static int NameToLayer(string layerName) => System.Array.IndexOf(_names, layerName);

        /// <summary>The project's own layer names, as the project's settings would give them.</summary>
        public static void SetLayerName(int layer, string layerName)
        {
            _names[layer] = layerName;
        }
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }

        public bool isKinematic { get; set; }

        public float mass { get; set; } = 1f;

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        internal Vector2 Center
        {
            get
            {
                Vector3 p = transform.position;
                Vector3 s = transform.lossyScale;
                // The transform's rotation is ignored, so boxes stay axis-aligned; Unity's
                // colliders turn with their transform.
                return new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y);
            }
        }

        internal bool Live => enabled && !destroyed && gameObject.activeInHierarchy;

        internal Rigidbody2D Body
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.GetComponent<Rigidbody2D>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            }
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);

        internal Vector2 HalfSize
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)) * 0.5f;
            }
        }
    }

    public struct ContactPoint2D
    {
        /// <summary>Points from the other collider toward this one.</summary>
        public Vector2 normal { get; internal set; }
    }

    public class Collision2D
    {
        internal Collision2D(GameObject other, Vector2 normal)
        {
            gameObject = other;
            contacts = new[] { new ContactPoint2D { normal = normal } };
        }

        /// <summary>The other object.</summary>
        public GameObject gameObject { get; }

        public ContactPoint2D[] contacts { get; }
    }

    public static class Physics2D
    {
        private static HashSet<(Collider2D, Collider2D)> _contacts = new HashSet<(Collider2D, Collider2D)>();

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = -1)
        {
            Collider2D[] results = new Collider2D[1];
            return OverlapCircleNonAlloc(point, radius, results, layerMask) > 0 ? results[0] : null;
        }

        /// <summary>
        /// The default mask of -1 takes in every layer. Unity's default,
        /// Physics2D.DefaultRaycastLayers, leaves out the Ignore Raycast layer.
        /// </summary>
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = -1)
        {
            int count = 0;
            foreach (Collider2D c in PlayerLoop.colliders)
            {
                if (count < results.Length && c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && CircleTouches(point, radius, c, out _, out _))
                {
                    results[count++] = c;
                }
            }
            return count;
        }

        internal static void ClearContacts()
        {
            _contacts.Clear();
        }

        /// <summary>
        /// Moves non-kinematic bodies by their velocity, then handles each overlapping pair of
        /// colliders that has a non-kinematic body: pushes the bodies apart, reflects the part of
        /// their velocity into each other, and sends OnCollisionEnter2D or OnCollisionStay2D.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody2D body in PlayerLoop.bodies.ToArray())
            {
                if (!body.isKinematic && !body.destroyed && body.gameObject.activeInHierarchy)
                {
                    // Only the velocity moves a body here, with no gravity or drag. In Unity, a
                    // dynamic Rigidbody2D with the default gravity scale also falls under
                    // Physics2D.gravity.
                    body.position += body.velocity * dt;
                }
            }
            List<Collider2D> live = PlayerLoop.colliders.FindAll(c => c.Live);
            List<Rigidbody2D> liveBodies = live.ConvertAll(c => c.Body);
            HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i];
                    Collider2D b = live[j];
                    if (!a.Live || !b.Live)
                    {
                        continue;
                    }
                    Rigidbody2D bodyA = liveBodies[i];
                    Rigidbody2D bodyB = liveBodies[j];
                    bool movesA = bodyA != null && !bodyA.isKinematic;
                    bool movesB = bodyB != null && !bodyB.isKinematic;
                    if ((bodyA != null && bodyA == bodyB) || !(movesA || movesB) || !Touches(a, b, out Vector2 normal, out float depth))
                    {
                        continue;
                    }
                    float share = movesA && movesB ? 0.5f : 1f;
                    if (movesA)
                    {
                        PushOut(bodyA, normal, depth * share);
                    }
                    if (movesB)
                    {
                        PushOut(bodyB, -normal, depth * share);
                    }
                    touching.Add((a, b));
                    string message = _contacts.Contains((a, b)) ? "OnCollisionStay2D" : "OnCollisionEnter2D";
                    PlayerLoop.SendCollision(a.gameObject, message, new Collision2D(b.gameObject, normal));
                    PlayerLoop.SendCollision(b.gameObject, message, new Collision2D(a.gameObject, -normal));
                }
            }
            // Pairs that stop touching simply drop out of the set and get no message; Unity sends
            // OnCollisionExit2D for them.
            _contacts = touching;
        }

        private static void PushOut(Rigidbody2D body, Vector2 normal, float depth)
        {
            body.position += normal * depth;
            float into = Vector2.Dot(body.velocity, normal);
            if (into < 0f)
            {
                // The velocity into the contact is reversed, a full bounce. In Unity, without a
                // physics material, bounciness is zero, so that part of the velocity is removed
                // instead.
                body.velocity -= 2f * into * normal;
            }
        }

        /// <summary>Whether a overlaps b, with the normal from b toward a and the depth.</summary>
        private static bool Touches(Collider2D a, Collider2D b, out Vector2 normal, out float depth)
        {
            if (a is CircleCollider2D circleA)
            {
                return CircleTouches(a.Center, circleA.WorldRadius, b, out normal, out depth);
            }
            if (b is CircleCollider2D circleB)
            {
                bool touches = CircleTouches(b.Center, circleB.WorldRadius, a, out normal, out depth);
                normal = -normal;
                return touches;
            }
            Vector2 da = a.Center - b.Center;
            Vector2 reach = ((BoxCollider2D)a).HalfSize + ((BoxCollider2D)b).HalfSize;
            float overlapX = reach.x - Mathf.Abs(da.x);
            float overlapY = reach.y - Mathf.Abs(da.y);
            bool alongX = overlapX < overlapY;
            normal = alongX ? new Vector2(da.x < 0 ? -1 : 1, 0) : new Vector2(0, da.y < 0 ? -1 : 1);
            depth = alongX ? overlapX : overlapY;
            return overlapX > 0f && overlapY > 0f;
        }

        /// <summary>Whether a circle overlaps the collider, with the normal from it toward the circle.</summary>
        private static bool CircleTouches(Vector2 center, float radius, Collider2D other, out Vector2 normal, out float depth)
        {
            Vector2 closest = other.Center;
            float otherRadius = 0f;
            if (other is CircleCollider2D circle)
            {
                otherRadius = circle.WorldRadius;
            }
            else
            {
                Vector2 half = ((BoxCollider2D)other).HalfSize;
                Vector2 local = center - other.Center;
                if (Mathf.Abs(local.x) < half.x && Mathf.Abs(local.y) < half.y)
                {
                    // The centre is inside the box: out through the nearest side.
                    float toSideX = half.x - Mathf.Abs(local.x);
                    float toSideY = half.y - Mathf.Abs(local.y);
                    bool alongX = toSideX < toSideY;
                    normal = alongX ? new Vector2(local.x < 0 ? -1 : 1, 0) : new Vector2(0, local.y < 0 ? -1 : 1);
                    depth = (alongX ? toSideX : toSideY) + radius;
                    return true;
                }
                closest = other.Center + new Vector2(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y));
            }
            Vector2 d = center - closest;
            float distance = d.magnitude;
            normal = distance > 1e-6f ? d / distance : Vector2.up;
            depth = radius + otherRadius - distance;
            return depth > 0f;
        }
    }
}
