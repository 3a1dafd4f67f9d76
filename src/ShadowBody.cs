using UnityEngine;

namespace MyFirstMod
{
    // Each shadow gets exactly one collider on its root: a trigger, so nothing is ever
    // physically pushed or gets stuck in it, on a layer of its own (HitboxLayer) so a check
    // for "is this collider one of ours" is a single layer test.
    public static class ShadowBody
    {
        // widthFraction/heightFraction are fractions of THIS shadow's sprite bounds, not fixed
        // sizes - each shadow gets what "roughly just its body" means for its own art.
        public static void AddHitbox(GameObject shadow, Bounds spriteBounds, float widthFraction, float heightFraction)
        {
            var col = shadow.AddComponent<BoxCollider2D>();
            // For example, bounds of 5.5 × 4 with fractions 0.5 and 0.6 give a 2.75 × 2.4 box.
            col.size = new Vector2(spriteBounds.size.x * widthFraction, spriteBounds.size.y * heightFraction);
            // Centred on the sprite, then lowered by 5% of its height: 0.2 units for a sprite 4
            // units tall.
            col.offset = (Vector2)spriteBounds.center + new Vector2(0f, -spriteBounds.size.y * 0.05f); // keep legs/feet out of it
            col.isTrigger = true;
            shadow.layer = ShadowLayers.HitboxLayer;
        }
    }
}
