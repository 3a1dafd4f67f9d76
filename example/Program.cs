// The host's part, and no more: BepInEx loads the plugin, a floor is laid, two players spawn on
// opposing teams, player 0 picks "Unlock Ten Shadows" and parries, and the frames run.
using System;
using MyFirstMod;
using UnboundLib.Cards;
using UnityEngine;

new GameObject("BepInEx_Manager").AddComponent<TenShadowsPlugin>();

var floor = new GameObject("Floor");
floor.transform.position = new Vector3(0f, -0.5f);
floor.AddComponent<BoxCollider2D>().size = new Vector2(400f, 1f);

Player megumi = PlayerManager.instance.Spawn(0, new Vector2(0f, 1f));
Player enemy = PlayerManager.instance.Spawn(1, new Vector2(8f, 1f));

CustomCard.BuiltCards.Find(c => c.cardName == UnlockTenShadowsCard.CardTitle)
    .GetComponent<ApplyCardStats>().Pick(megumi);
Engine.Run(0.5f);
megumi.data.block.TryBlock();
for (int second = 1; second <= 4; second++)
{
    Engine.Run(1f);
    Console.WriteLine($"after {second}s: player 1 health {enemy.data.health:F0} / {enemy.data.maxHealth:F0}");
}
