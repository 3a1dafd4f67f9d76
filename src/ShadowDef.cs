using System;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// One item of the Ten Shadows wheel: a shadow or ability to summon, or a card that toggles
    /// (Toggle set, Summon left empty). Everything that depends on the player is asked per player.
    /// </summary>
    public class ShadowDef
    {
        public Func<Player, string> Name;
        public string CardTitle;                  // the card that grants it
        public float Cooldown;
        public float Cost;                        // cursed energy
        public Func<Player, int> MaxActive;
        public Func<Player, Sprite> Icon;
        /// <summary>
        /// ActiveCount and MaxActive show on the wheel as "n/m out", but only for items without
        /// Toggle.
        /// </summary>
        public Func<Player, int> ActiveCount;
        public Action<Player, int, Vector2> Summon; // owner, summon id, where
        /// <summary>
        /// This is set only on toggle cards, and Summon stays null for those.
        /// </summary>
        public Action<Player> Toggle;
    }
}
