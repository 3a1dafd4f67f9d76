using System.Collections;
using BepInEx;
using HarmonyLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;

namespace MyFirstMod
{
    /// <summary>
    /// The start: BepInEx adds this to a GameObject. It applies every Harmony patch, builds the
    /// cards, and hooks the resets: adaptations at the end of a round, Totality at a game's start.
    /// </summary>
    [BepInPlugin(ModId, ModName, Version)]
    public class TenShadowsPlugin : BaseUnityPlugin
    {
        private const string ModId = "com.myfirstmod.rounds.tenshadows";
        private const string ModName = "JJK Ten Shadows";
        private const string Version = "1.0.0";

        private void Awake()
        {
            new Harmony(ModId).PatchAll();

            CustomCard.BuildCard<UnlockTenShadowsCard>();
            CustomCard.BuildCard<NueCard>();
            CustomCard.BuildCard<ToadCard>();
            CustomCard.BuildCard<SerpentCard>();
            CustomCard.BuildCard<ElephantCard>();
            CustomCard.BuildCard<RabbitCard>();
            CustomCard.BuildCard<OxCard>();
            CustomCard.BuildCard<DeerCard>();
            CustomCard.BuildCard<TigerCard>();
            CustomCard.BuildCard<MahoragaCard>();
            CustomCard.BuildCard<SwordCard>();
            CustomCard.BuildCard<DomainCard>();
            CustomCard.BuildCard<ShadowSwimCard>();
            CustomCard.BuildCard<ShadowClonesCard>();
            CustomCard.BuildCard<WolfCard>();

            GameModeManager.AddHook(GameModeHooks.HookRoundEnd, RoundEnd);
            GameModeManager.AddHook(GameModeHooks.HookGameStart, GameStart);
        }

        // Adaptations stack until the round ends.
        private static IEnumerator RoundEnd(IGameModeHandler gm)
        {
            Adaptation.ResetAll();
            yield break;
        }

        // Totality is formed and lost per game.
        private static IEnumerator GameStart(IGameModeHandler gm)
        {
            DivineDogs.Reset();
            yield break;
        }
    }
}
