// Stand-in for Unity's 2D physics queries (UnityEngine.Physics2DModule): box colliders, layers
// and RaycastAll computed against the enabled boxes of active objects. No bodies are simulated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
    }

    public static class LayerMask
    {
        private static readonly string[] BuiltIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string layerName) => System.Array.IndexOf(BuiltIn, layerName);

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
    }

    public static class Physics2D
    {
        /// <summary>Every box in the mask that the ray crosses, nearest first; a ray that starts inside a box hits it at 0.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            foreach (var box in Object.FindObjectsOfType<BoxCollider2D>())
            {
                if (!box.enabled || !box.gameObject.activeInHierarchy || (layerMask & 1 << box.gameObject.layer) == 0) continue;
                Vector3 scale = box.transform.lossyScale;
                Vector2 center = box.transform.position + Vector3.Scale(scale, box.offset);
                Vector2 half = new Vector2(Mathf.Abs(box.size.x * scale.x), Mathf.Abs(box.size.y * scale.y)) / 2f;
                if (Enter(origin.x, dir.x, center.x - half.x, center.x + half.x, out float near1, out float far1)
                    && Enter(origin.y, dir.y, center.y - half.y, center.y + half.y, out float near2, out float far2))
                {
                    float near = Mathf.Max(Mathf.Max(near1, near2), 0f), far = Mathf.Min(far1, far2);
                    if (near <= far && near <= distance)
                        hits.Add(new RaycastHit2D { collider = box, point = origin + dir * near, distance = near });
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        // The ray's entry and exit along one axis of the box.
        private static bool Enter(float start, float step, float min, float max, out float near, out float far)
        {
            near = float.NegativeInfinity;
            far = float.PositiveInfinity;
            if (Mathf.Abs(step) < 1e-8f) return start >= min && start <= max;
            float a = (min - start) / step, b = (max - start) / step;
            near = Mathf.Min(a, b);
            far = Mathf.Max(a, b);
            return true;
        }

        /// <summary>No bodies are simulated here, so there is no contact to ignore.</summary>
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) { }
    }
}
