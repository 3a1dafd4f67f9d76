using UnboundLib;
using UnityEngine;
using UnityEngine.UI;

namespace MyFirstMod
{
    /// <summary>
    /// An arrow above the head of a target player, drawn on its own screen
    /// overlay. While the target is on screen, the arrow hovers above them.
    /// While the target is off screen, the arrow sits at the screen edge and
    /// points toward them.
    /// </summary>
    public class HuntMarker : MonoBehaviour
    {
        private const float ArrowSize = 34f;
        private const float EdgeMargin = 40f;
        // Height above the target's position, in world units.
        private const float AboveHead = 1.9f;

        private Transform target;
        private RectTransform arrow;
        private Image arrowImg;
        /// <summary>Fixed horizontal screen offset for this marker.</summary>
        private float sideOffset;

        private static Sprite arrowSprite;

        /// <summary>
        /// Creates an inactive marker with its own overlay canvas. It becomes
        /// active once a target is set.
        /// </summary>
        public static HuntMarker Create(Color color, float sideOffset)
        {
            GameObject go = new GameObject("TenShadowsHuntMarker");
            HuntMarker marker = go.AddComponent<HuntMarker>();
            marker.sideOffset = sideOffset;

            Canvas canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 490;

            GameObject arrowGo = new GameObject("Arrow", typeof(RectTransform));
            marker.arrow = arrowGo.GetComponent<RectTransform>();
            marker.arrow.SetParent(go.transform, false);
            marker.arrow.sizeDelta = new Vector2(ArrowSize, ArrowSize);
            marker.arrowImg = arrowGo.AddComponent<Image>();
            marker.arrowImg.sprite = GetArrowSprite();
            marker.arrowImg.color = color;
            // The arrow must not swallow clicks meant for UI underneath it.
            marker.arrowImg.raycastTarget = false;

            // LateUpdate does not run while the object is inactive, so the marker stays idle until
            // SetTarget gives it a target.
            go.SetActive(false);
            return marker;
        }

        public void SetTarget(Transform t)
        {
            target = t;
            gameObject.SetActive(t != null);
        }

        private void LateUpdate()
        {
            if (target == null)
            {
                // A destroyed target also compares equal to null here, so the marker hides itself.
                // It stays hidden until SetTarget is called again.
                gameObject.SetActive(false);
                return;
            }

            Camera cam = MainCam.instance != null ? MainCam.instance.cam : Camera.main;
            if (cam == null)
            {
                // With no camera, the arrow keeps its last position.
                return;
            }

            Vector3 pos = cam.WorldToScreenPoint(target.position + Vector3.up * AboveHead);
            // A small up-and-down bob
            float bob = Mathf.Sin(Time.time * 6f) * 4f;
            // A point behind the camera gets a negative z, and its x and y come out mirrored. This
            // is why dir is flipped below.
            bool behind = pos.z < 0f;

            bool onScreen = !behind
                && pos.x > EdgeMargin && pos.x < Screen.width - EdgeMargin
                && pos.y > EdgeMargin && pos.y < Screen.height - EdgeMargin;

            if (onScreen)
            {
                // sideOffset applies only on screen. Edge arrows from several markers can overlap.
                arrow.position = new Vector3(pos.x + sideOffset, pos.y + bob, 0f);
                arrow.localRotation = Quaternion.identity;
                return;
            }

            // Off screen: sit on the screen border in the direction of the target
            Vector2 centre = new Vector2(Screen.width, Screen.height) * 0.5f;
            Vector2 dir = (Vector2)pos - centre;
            if (behind)
            {
                dir = -dir;
            }
            // A zero direction would give a zero angle and no usable edge point, so it falls back
            // to pointing up.
            if (dir.sqrMagnitude < 0.01f)
            {
                dir = Vector2.up;
            }

            float halfX = centre.x - EdgeMargin;
            float halfY = centre.y - EdgeMargin;
            // Stretches dir until it meets the rectangle inset by EdgeMargin. The 0.001 floor
            // avoids dividing by zero for a purely horizontal or vertical dir. At 1920x1080 with
            // dir (1000, 100), the scale is min(920/1000, 500/100) = 0.92, giving the edge point
            // (1880, 632).
            float scale = Mathf.Min(halfX / Mathf.Max(Mathf.Abs(dir.x), 0.001f), halfY / Mathf.Max(Mathf.Abs(dir.y), 0.001f));
            Vector2 edge = centre + dir * scale;

            arrow.position = new Vector3(edge.x, edge.y, 0f);
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            // The sprite points down, which is -90 degrees, so adding 90 turns it to face along
            // dir.
            arrow.localRotation = Quaternion.Euler(0f, 0f, angle + 90f);
        }

        /// <summary>
        /// The arrow sprite. It is drawn in white, so the Image colour tints it.
        /// </summary>
        private static Sprite GetArrowSprite()
        {
            if (arrowSprite != null)
            {
                return arrowSprite;
            }
            const int size = 64;
            Texture2D t = new Texture2D(size, size, TextureFormat.RGBA32, false);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // -1..1 across, 0..1 up the canvas
                    float nx = ((x + 0.5f) / size) * 2f - 1f;
                    float ny = (y + 0.5f) / size;

                    // A triangle pointing down, with a notch cut out of its top edge
                    float head = ny * 0.9f - Mathf.Abs(nx);
                    // stem is positive in the wedge cut from the top centre. Only rows with ny
                    // above 0.62 are affected.
                    float stem = 0.32f - Mathf.Abs(nx) * 0.6f - (ny - 0.62f);

                    // The factor 18 softens the slanted edges. The second factor fades the top row
                    // to transparent.
                    float alpha = Mathf.Clamp01(head * 18f) * Mathf.Clamp01((1f - ny) * 30f);
                    if (ny > 0.62f && stem > 0f)
                    {
                        alpha *= Mathf.Clamp01(1f - (stem * 20f));
                    }
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }
            t.Apply();
            arrowSprite = Sprite.Create(t, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
            return arrowSprite;
        }
    }
}
