using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using MyFirstMod;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TenShadows.Tests
{
    /// <summary>
    /// The host's part for each test: the plugin loaded once, as BepInEx loads it; a new game on a
    /// floor; players spawned; cards picked; keys and frames. What the mod logs is kept in Log.
    /// </summary>
    public abstract class Game : IDisposable
    {
        /// <summary>
        /// The real console, put back in Dispose once the test is over.
        /// </summary>
        private static readonly TextWriter Console0 = Console.Out;
        /// <summary>
        /// Static, so the plugin is loaded only once for the whole run. Parallel runs are off, so
        /// tests share it one at a time.
        /// </summary>
        private static readonly GameObject Plugin = Load();
        private readonly StringWriter log = new StringWriter();

        private static GameObject Load()
        {
            var go = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<TenShadowsPlugin>();
            return go;
        }

        protected Game()
        {
            // Touching Plugin makes sure it is loaded before the engine is reset.
            _ = Plugin;
            Engine.Reset();
            PlayerManager.instance.players.Clear();
            // Firing the game-start and round-end hooks lets the mod drop state left over from the
            // previous test.
            GameModeManager.TriggerHook(GameModeHooks.HookGameStart);
            GameModeManager.TriggerHook(GameModeHooks.HookRoundEnd);
            // Releases any key a previous test left held.
            foreach (var key in new[] { KeyCode.H, KeyCode.J, KeyCode.K }) Input.SetKey(key, false);
            // Centre of the screen. Choose and the tests aim at wheel items by their angle around
            // this point.
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f);
            var floor = new GameObject("Floor");
            // The floor's top is at y = 0: centre -0.5, height 1.
            floor.transform.position = new Vector3(0f, -0.5f);
            floor.AddComponent<BoxCollider2D>().size = new Vector2(400f, 1f);
            // Output is captured only after setup, so Log holds just what the test itself caused.
            Console.SetOut(log);
        }

        // A script that threw during the test fails it, though the frames went on as in Unity.
        public void Dispose()
        {
            Console.SetOut(Console0);
            Assert.DoesNotContain("Exception in ", Log);
        }

        protected string Log => log.ToString();

        protected static Player Spawn(int team, float x, float y = 1f, bool local = true) =>
            PlayerManager.instance.Spawn(team, new Vector2(x, y), local);

        /// <summary>Megumi: a player of team 0 at the origin with Unlock Ten Shadows and the given cards.</summary>
        protected static Player Megumi(params string[] cards)
        {
            var megumi = Spawn(0, 0f);
            Pick(megumi, UnlockTenShadowsCard.CardTitle);
            foreach (var card in cards) Pick(megumi, card);
            // Lets the components added by the picked cards run their first frames.
            Run(0.1f);
            return megumi;
        }

        protected static CardInfo Card(string title) => CustomCard.BuiltCards.Find(c => c.cardName == title);

        /// <summary>
        /// The title must match a built card, or Card returns null and this throws.
        /// </summary>
        protected static void Pick(Player player, string title) => Card(title).GetComponent<ApplyCardStats>().Pick(player);

        protected static void Run(float seconds) => Engine.Run(seconds);

        /// <summary>Holds J, turns the page with K `turns` times, aims at the index-th of count items, releases J.</summary>
        protected static void Choose(int turns, int index, int count)
        {
            Input.SetKey(KeyCode.J, true);
            Engine.Frame(0.02f);
            for (int i = 0; i < turns; i++)
            {
                Input.SetKey(KeyCode.K, true);
                Engine.Frame(0.02f);
                Input.SetKey(KeyCode.K, false);
            }
            // Index 0 is straight up and items go clockwise. For example, the 2nd of 2 is 90 - 180
            // = -90 degrees, straight down, 300 px from the centre.
            float angle = (90f - index * 360f / count) * Mathf.Deg2Rad;
            Input.mousePosition = new Vector3(Screen.width / 2f + Mathf.Cos(angle) * 300f, Screen.height / 2f + Mathf.Sin(angle) * 300f);
            Engine.Frame(0.02f);
            Input.SetKey(KeyCode.J, false);
            Engine.Frame(0.02f);
        }

        /// <summary>
        /// Every shadow WolfNet tracks, including copies owned by remote players.
        /// </summary>
        protected static List<T> Out<T>() where T : ShadowMinion => WolfNet.Wolves.Values.OfType<T>().ToList();

        protected static Transform[] Named(string name) =>
            UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == name).ToArray();

        private static readonly AccessTools.FieldRef<PlayerVelocity, Vector2> Velocity =
            AccessTools.FieldRefAccess<PlayerVelocity, Vector2>("velocity");

        /// <summary>The host's part: the player comes to rest (the stand-in has no drag).</summary>
        protected static void Stop(Player player) => Velocity(player.data.playerVel) = Vector2.zero;
    }
}
