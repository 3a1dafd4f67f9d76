// Stand-in for UnboundLib, the ROUNDS modding library: custom cards, RPCs and game-mode hooks.
// Offline: an RPC runs its [UnboundRPC] handler on this machine; there are no other machines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnboundLib
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnboundRPC : Attribute { }
}

namespace UnboundLib.Networking
{
    public static class NetworkingManager
    {
        public static void RPC(Type targetType, string methodName, params object[] data)
        {
            var handler = targetType.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == methodName && m.GetCustomAttribute<UnboundRPC>() != null)
                ?? throw new MissingMethodException(targetType.Name, methodName);
            handler.Invoke(null, data);
        }

        /// <summary>To every other machine: there is none.</summary>
        public static void RPC_Others(Type targetType, string methodName, params object[] data) { }

        public static void RPC_Others_Unreliable(Type targetType, string methodName, params object[] data) { }
    }
}

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
        /// <summary>Every card built so far, for the host to find by title.</summary>
        public static readonly List<CardInfo> BuiltCards = new List<CardInfo>();

        public virtual void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) { }

        public abstract void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats);

        protected abstract string GetTitle();
        protected abstract string GetDescription();
        protected abstract GameObject GetCardArt();
        protected abstract CardInfo.Rarity GetRarity();
        protected abstract CardInfoStat[] GetStats();
        protected abstract CardThemeColor.CardThemeColorType GetTheme();
        public virtual string GetModName() => "Modded";

        /// <summary>Builds the card's object, inactive and kept across scenes, and fills its CardInfo.</summary>
        public static void BuildCard<T>() where T : CustomCard
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            DontDestroyOnLoad(go);
            var info = go.AddComponent<CardInfo>();
            var gun = go.AddComponent<Gun>();
            var stats = go.AddComponent<CharacterStatModifiers>();
            var block = go.AddComponent<Block>();
            var cardStats = go.AddComponent<ApplyCardStats>();
            var card = go.AddComponent<T>();
            card.SetupCard(info, gun, cardStats, stats, block);
            info.cardName = card.GetTitle();
            info.cardDestription = card.GetDescription();
            info.rarity = card.GetRarity();
            info.cardStats = card.GetStats();
            info.colorTheme = card.GetTheme();
            info.cardArt = card.GetCardArt();
            BuiltCards.Add(info);
        }
    }
}

namespace UnboundLib.GameModes
{
    public interface IGameModeHandler { }

    public static class GameModeHooks
    {
        public const string HookGameStart = "GameStart";
        public const string HookRoundEnd = "RoundEnd";
    }

    public static class GameModeManager
    {
        private static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> hooks =
            new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>();

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (!hooks.TryGetValue(key, out var list)) hooks[key] = list = new List<Func<IGameModeHandler, IEnumerator>>();
            list.Add(action);
        }

        /// <summary>The host's part: the game reaches this point; each hook runs to its end.</summary>
        public static void TriggerHook(string key)
        {
            if (!hooks.TryGetValue(key, out var list)) return;
            foreach (var hook in list)
            {
                // Hooks get null for the handler and are drained at once, so any wait they yield
                // takes no time; UnboundLib passes the current game mode's handler and runs hooks
                // as coroutines.
                var run = hook(null);
                while (run.MoveNext()) { }
            }
        }
    }
}
