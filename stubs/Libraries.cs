// Stand-ins for the smaller libraries the mod names: Photon PUN (PhotonView), InControl (devices
// and actions), BepInEx (the plugin base) and RarityLib (extra rarities).
using System;
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView
    {
        /// <summary>Whether this machine controls the object.</summary>
        public bool IsMine { get; internal set; }
    }
}

namespace InControl
{
    /// <summary>A button; pressed now, it counts as pressed down on the next frame.</summary>
    public class InputControl
    {
        private bool pressed;
        private int pressedOnFrame;

        public bool IsPressed
        {
            get => pressed;
            set
            {
                if (value && !pressed) pressedOnFrame = Time.frameCount + 1;
                pressed = value;
            }
        }

        public bool WasPressed => pressed && pressedOnFrame == Time.frameCount;
    }

    public class PlayerAction : InputControl { }

    public class PlayerTwoAxisAction
    {
        public Vector2 Value { get; set; }
    }

    public class InputDevice
    {
        public InputControl Action4 = new InputControl();
        public InputControl DPadUp = new InputControl();
        public InputControl DPadLeft = new InputControl();
        public InputControl DPadRight = new InputControl();
    }
}

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }
}

namespace RarityLib.Utils
{
    public static class RarityUtils
    {
        /// <summary>The rarity registered under that name; none are registered here, so 0.</summary>
        public static CardInfo.Rarity GetRarity(string name) => 0;
    }
}
