using System;
using System.IO;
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
        private static readonly TextWriter Console0 = Console.Out;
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
            _ = Plugin;
            Engine.Reset();
            PlayerManager.instance.players.Clear();
            GameModeManager.TriggerHook(GameModeHooks.HookGameStart);
            GameModeManager.TriggerHook(GameModeHooks.HookRoundEnd);
            foreach (var key in new[] { KeyCode.H, KeyCode.J, KeyCode.K }) Input.SetKey(key, false);
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f);
            var floor = new GameObject("Floor");
            floor.transform.position = new Vector3(0f, -0.5f);
            floor.AddComponent<BoxCollider2D>().size = new Vector2(400f, 1f);
            Console.SetOut(log);
        }

        public void Dispose() => Console.SetOut(Console0);

        protected string Log => log.ToString();

        protected static Player Spawn(int team, float x, float y = 1f, bool local = true) =>
            PlayerManager.instance.Spawn(team, new Vector2(x, y), local);

        protected static CardInfo Card(string title) => CustomCard.BuiltCards.Find(c => c.cardName == title);

        protected static void Pick(Player player, string title) => Card(title).GetComponent<ApplyCardStats>().Pick(player);

        protected static void Run(float seconds) => Engine.Run(seconds);
    }
}
