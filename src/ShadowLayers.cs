using UnityEngine;

namespace MyFirstMod
{
    // The shadows' layers: their hitboxes sit on a layer of their own (see ShadowBody), and their
    // ground and wall casts see only the level's geometry.
    public static class ShadowLayers
    {
        /// <summary>
        /// Layer 31 is the last of Unity's 32 layers.
        /// </summary>
        public const int HitboxLayer = 31;
        public static readonly int MapMask = LayerMask.GetMask("Default");
    }
}
