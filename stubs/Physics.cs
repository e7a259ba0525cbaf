// Stand-in for the Unity engine's 2D physics (UnityEngine: Rigidbody2D, colliders, Physics2D,
// LayerMask): axis-aligned shapes, gravity, solid contacts, triggers, overlap and ray queries. Not
// Unity's code and not Box2D: a plain model enough for the game's scripts to run.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public enum CapsuleDirection2D { Vertical, Horizontal }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        /// <summary>
        /// Nothing in this stub reads the spin, so bodies never turn, whereas Unity turns a body by
        /// its angular velocity.
        /// </summary>
        public float angularVelocity;
        public float gravityScale = 1f;
        public bool simulated = true;
        public bool isKinematic;
        public float mass = 1f;

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            // The velocity changes at once in this stub, while Unity applies an added force when
            // the next physics step runs.
            velocity += mode == ForceMode2D.Impulse ? force / mass : force * Time.fixedDeltaTime / mass;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        protected virtual Vector2 LocalSize => Vector2.one;

        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector2 size = LocalSize;
                Vector3 center = transform.position + new Vector3(offset.x * s.x, offset.y * s.y, 0f);
                return new Bounds(center, new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0f));
            }
        }

        // The body on its object or the nearest parent's.
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D rb = t.GetComponent<Rigidbody2D>();
                    if (rb != null)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        protected override Vector2 LocalSize => size;
    }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(0.5f, 1f);
        /// <summary>
        /// The direction is kept but never read: this stub tests the capsule as its box, unlike
        /// Unity, which rounds the ends along this axis.
        /// </summary>
        public CapsuleDirection2D direction;

        protected override Vector2 LocalSize => size;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        /// <summary>
        /// The circle takes part in overlap, contact and ray tests as its bounding square in this
        /// stub, where Unity tests the round shape.
        /// </summary>
        protected override Vector2 LocalSize => new Vector2(radius * 2f, radius * 2f);
    }

    public class Collision2D
    {
        public Vector2 relativeVelocity { get; internal set; }
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    /// <summary>
    /// There is no conversion to bool here, unlike Unity's hit, which tests true when it has a
    /// collider; check collider against null instead.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector2 point { get; internal set; }
    }

    public struct LayerMask
    {
        internal static string[] names = new string[32];

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        internal static void Reset()
        {
            names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
        }

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | (1 << l));

        static LayerMask() => Reset();
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);

        private static readonly HashSet<(Collider2D, Collider2D)> ignoredPairs = new HashSet<(Collider2D, Collider2D)>();
        private static readonly bool[,] ignoredLayers = new bool[32, 32];
        private static readonly Dictionary<Collider2D, HashSet<Collider2D>> triggerContents = new Dictionary<Collider2D, HashSet<Collider2D>>();
        // Each body's solid contacts of the last step, with the move that each one stopped.
        private static Dictionary<(Rigidbody2D, Collider2D), Vector2> contacts = new Dictionary<(Rigidbody2D, Collider2D), Vector2>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignoredPairs.Add((collider1, collider2));
                ignoredPairs.Add((collider2, collider1));
            }
            else
            {
                ignoredPairs.Remove((collider1, collider2));
                ignoredPairs.Remove((collider2, collider1));
            }
        }

        /// <summary>The layer collision matrix of the project's 2D physics settings.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignoredLayers[layer1, layer2] = ignore;
            ignoredLayers[layer2, layer1] = ignore;
        }

        internal static void Reset()
        {
            ignoredPairs.Clear();
            Array.Clear(ignoredLayers, 0, ignoredLayers.Length);
            triggerContents.Clear();
            contacts.Clear();
        }

        private static Collider2D[] Enabled() => Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToArray();

        // Shapes that only touch, within rounding, don't overlap.
        private const float Skin = 1e-4f;

        private static bool Overlaps(Bounds a, Bounds b)
            => a.min.x < b.max.x - Skin && a.max.x > b.min.x + Skin && a.min.y < b.max.y - Skin && a.max.y > b.min.y + Skin;

        // Pairs on one body, ignored pairs and ignored layers never touch.
        private static bool CanTouch(Collider2D a, Collider2D b)
        {
            Rigidbody2D ra = a.attachedRigidbody;
            if (a == b || (ra != null && ra == b.attachedRigidbody))
            {
                return false;
            }
            return !ignoredPairs.Contains((a, b)) && !ignoredLayers[a.gameObject.layer, b.gameObject.layer];
        }

        internal static void Step(float dt)
        {
            Collider2D[] all = Enabled();
            var touching = new Dictionary<(Rigidbody2D, Collider2D), Vector2>();
            // Kinematic bodies are left still in this stub, whereas Unity moves them by their
            // velocity, without gravity.
            var bodies = Object.FindObjectsOfType<Rigidbody2D>().Where(rb => rb.simulated && !rb.isKinematic).ToArray();
            foreach (Rigidbody2D rb in bodies)
            {
                rb.velocity += gravity * rb.gravityScale * dt;
                Collider2D[] own = all.Where(c => !c.isTrigger && c.attachedRigidbody == rb).ToArray();
                Move(rb, own, all, new Vector2(rb.velocity.x * dt, 0f), touching);
                Move(rb, own, all, new Vector2(0f, rb.velocity.y * dt), touching);
            }
            contacts = touching;
            // Only the trigger's object gets the enter and exit messages here, and no
            // OnTriggerStay2D is sent, whereas Unity sends them to both objects and repeats the
            // stay message each step.
            foreach (Collider2D trigger in all.Where(c => c.isTrigger && !c.destroyed))
            {
                if (!triggerContents.TryGetValue(trigger, out HashSet<Collider2D> inside))
                {
                    triggerContents[trigger] = inside = new HashSet<Collider2D>();
                }
                var now = new HashSet<Collider2D>(all.Where(o => !o.destroyed && o.enabled && CanTouch(trigger, o) && Overlaps(trigger.bounds, o.bounds)));
                foreach (Collider2D left in inside.Where(o => !now.Contains(o)).ToArray())
                {
                    inside.Remove(left);
                    EngineHost.SendToObject(trigger.gameObject, "OnTriggerExit2D", left);
                }
                foreach (Collider2D entered in now.Where(o => !inside.Contains(o)).ToArray())
                {
                    inside.Add(entered);
                    EngineHost.SendToObject(trigger.gameObject, "OnTriggerEnter2D", entered);
                }
            }
            // A trigger that was turned off lets go of what it held.
            foreach (Collider2D trigger in triggerContents.Keys.Where(t => t.destroyed || !t.enabled || !t.gameObject.activeInHierarchy).ToArray())
            {
                triggerContents.Remove(trigger);
            }
        }

        // A move that would newly overlap a solid collider, overlap one deeper on its axis, or go on into
        // one that stopped the same move before and that it overlaps, is undone on that axis, its speed
        // set to 0.
        private static void Move(Rigidbody2D rb, Collider2D[] own, Collider2D[] all, Vector2 delta, Dictionary<(Rigidbody2D, Collider2D), Vector2> touching)
        {
            if (delta.x == 0f && delta.y == 0f)
            {
                return;
            }
            bool alongX = delta.x != 0f;
            Collider2D[] solids = all.Where(o => !o.isTrigger && own.Any(c => CanTouch(c, o))).ToArray();
            float[] before = solids.Select(o => Depth(own, o, alongX)).ToArray();
            rb.transform.position += (Vector3)delta;
            Collider2D[] hits = solids.Where((o, i) => Depth(own, o, alongX) > before[i] + Skin
                || (before[i] > 0f && contacts.TryGetValue((rb, o), out Vector2 stopped) && stopped.x * delta.x + stopped.y * delta.y > 0f)).ToArray();
            if (hits.Length == 0)
            {
                return;
            }
            rb.transform.position -= (Vector3)delta;
            Vector2 v = rb.velocity;
            rb.velocity = delta.x != 0f ? new Vector2(0f, v.y) : new Vector2(v.x, 0f);
            foreach (Collider2D other in hits)
            {
                touching[(rb, other)] = delta;
                if (contacts.ContainsKey((rb, other)))
                {
                    continue;
                }
                Rigidbody2D otherBody = other.attachedRigidbody;
                Vector2 relative = v - (otherBody != null ? otherBody.velocity : Vector2.zero);
                Collider2D mine = own.First(c => CanTouch(c, other));
                // Only OnCollisionEnter2D is sent and a blocked body just stops, whereas Unity
                // also sends stay and exit messages and resolves contacts with mass and material.
                EngineHost.SendToObject(rb.gameObject, "OnCollisionEnter2D", new Collision2D { collider = other, relativeVelocity = relative });
                EngineHost.SendToObject(other.gameObject, "OnCollisionEnter2D", new Collision2D { collider = mine, relativeVelocity = -relative });
            }
        }

        // How far the body's colliders reach into a solid along the axis; 0 where they don't overlap it.
        private static float Depth(Collider2D[] own, Collider2D other, bool alongX)
        {
            Bounds b = other.bounds;
            return own.Where(c => CanTouch(c, other) && Overlaps(c.bounds, b)).Select(c =>
            {
                Bounds a = c.bounds;
                return alongX ? Math.Min(a.max.x, b.max.x) - Math.Max(a.min.x, b.min.x) : Math.Min(a.max.y, b.max.y) - Math.Max(a.min.y, b.min.y);
            }).DefaultIfEmpty(0f).Max();
        }

        // A collider that goes away leaves every trigger that held it.
        internal static void Removed(Collider2D col)
        {
            triggerContents.Remove(col);
            foreach (var entry in triggerContents.Where(e => e.Value.Remove(col)).ToArray())
            {
                EngineHost.SendToObject(entry.Key.gameObject, "OnTriggerExit2D", col);
            }
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return Enabled().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0).Where(c =>
            {
                Bounds b = c.bounds;
                float dx = point.x - Mathf.Clamp(point.x, b.min.x, b.max.x);
                float dy = point.y - Mathf.Clamp(point.y, b.min.y, b.max.y);
                return dx * dx + dy * dy <= radius * radius;
            }).ToArray();
        }

        // The nearest solid collider on the mask along the ray; one holding the origin is hit at 0.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            RaycastHit2D best = new RaycastHit2D { distance = float.PositiveInfinity };
            // Trigger colliders are skipped, whereas Unity's 2D queries hit triggers unless the
            // physics settings turn that off.
            foreach (Collider2D c in Enabled().Where(c => !c.isTrigger && (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                Bounds b = c.bounds;
                float enter = 0f, exit = distance;
                if (!Slab(origin.x, d.x, b.min.x, b.max.x, ref enter, ref exit) || !Slab(origin.y, d.y, b.min.y, b.max.y, ref enter, ref exit))
                {
                    continue;
                }
                if (enter < best.distance)
                {
                    best = new RaycastHit2D { collider = c, distance = enter, point = origin + d * enter };
                }
            }
            return best.collider == null ? new RaycastHit2D() : best;
        }

        private static bool Slab(float o, float d, float min, float max, ref float enter, ref float exit)
        {
            if (Math.Abs(d) < 1e-8f)
            {
                return o >= min && o <= max;
            }
            float t1 = (min - o) / d, t2 = (max - o) / d;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }
    }
}
