// Stand-in for the game ROUNDS (Assembly-CSharp.dll): players and their parts, health, damage
// over time, stun, silence, slow, block, movement, the gun, input, cards and card picking.
// Patched methods are marked NoInlining so a Harmony patch is never inlined away.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using InControl;
using Photon.Pun;
using UnboundLib.Cards;
using UnityEngine;

public class Player : MonoBehaviour
{
    public int playerID;
    public int teamID;
    public CharacterData data;
}

public class CharacterData : MonoBehaviour
{
    public PhotonView view;
    public bool dead;
    public float health = 100f;
    public float maxHealth = 100f;
    public bool isGrounded = true;
    public bool isStunned;
    public bool isSilenced;
    /// <summary>Seconds since the last jump.</summary>
    public float sinceJump = 10f;
    public Vector2 aimDirection = Vector2.right;
    public List<CardInfo> currentCards = new List<CardInfo>();
    public HealthHandler healthHandler;
    public Block block;
    public PlayerActions playerActions;
    public PlayerVelocity playerVel;
    public GeneralInput input;
    public CharacterStatModifiers stats;
    public StunHandler stunHandler;
    public WeaponHandler weaponHandler;

    private void Update() => sinceJump += Time.deltaTime;
}

public class PlayerManager
{
    private static PlayerManager current;
    public static PlayerManager instance => current ?? (current = new PlayerManager());

    public List<Player> players = new List<Player>();

    /// <summary>
    /// The host's part: a fully wired player at a position, on a team, controlled on this
    /// machine (local) or a copy of someone else's (remote).
    /// </summary>
    public Player Spawn(int teamID, Vector2 position, bool local = true)
    {
        var go = new GameObject("Player");
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>();
        var data = go.AddComponent<CharacterData>();
        data.view = new PhotonView { IsMine = local };
        data.playerActions = new PlayerActions();
        data.input = go.AddComponent<GeneralInput>();
        data.stats = go.AddComponent<CharacterStatModifiers>();
        data.stunHandler = go.AddComponent<StunHandler>();
        go.AddComponent<SilenceHandler>();
        data.block = go.AddComponent<Block>();
        data.playerVel = go.AddComponent<PlayerVelocity>();
        go.AddComponent<DamageOverTime>();
        go.AddComponent<GunAmmo>();
        go.AddComponent<Gravity>();
        var gun = new GameObject("Gun");
        gun.transform.SetParent(go.transform, false);
        gun.AddComponent<SpriteRenderer>();
        data.weaponHandler = go.AddComponent<WeaponHandler>();
        data.weaponHandler.gun = gun.AddComponent<Gun>();
        data.healthHandler = go.AddComponent<HealthHandler>();
        var player = go.AddComponent<Player>();
        player.playerID = players.Count;
        player.teamID = teamID;
        player.data = data;
        players.Add(player);
        return player;
    }
}

public abstract class Damagable : MonoBehaviour
{
    public abstract void CallTakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true);
    public abstract void TakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false);
    public abstract void TakeDamage(Vector2 damage, Vector2 damagePosition, Color dmgColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false);
}

public class HealthHandler : Damagable
{
    private CharacterData Data => GetComponent<CharacterData>();

    public override void CallTakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true) =>
        TakeDamage(damage, damagePosition, damagingWeapon, damagingPlayer, lethal);

    public override void TakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false) =>
        TakeDamage(damage, damagePosition, Color.white, damagingWeapon, damagingPlayer, lethal, ignoreBlock);

    /// <summary>A block stops the hit unless it ignores block.</summary>
    public override void TakeDamage(Vector2 damage, Vector2 damagePosition, Color dmgColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
    {
        if (!ignoreBlock && Data.block.IsBlocking) return;
        DoDamage(damage, damagePosition, dmgColor, damagingWeapon, damagingPlayer, lethal);
    }

    /// <summary>Lowers health by the damage's length; a lethal hit that reaches 0 kills.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoDamage(Vector2 damage, Vector2 position, Color blinkColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
    {
        var data = Data;
        if (data.dead) return;
        data.health -= damage.magnitude;
        if (data.health <= 0f && lethal) data.dead = true;
    }

    public void Heal(float healAmount)
    {
        var data = Data;
        data.health = Mathf.Min(data.maxHealth, data.health + healAmount);
    }

    public void TakeDamageOverTime(Vector2 damage, Vector2 position, float time, float interval, Color color, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true) =>
        GetComponent<DamageOverTime>().TakeDamageOverTime(damage, position, time, interval, color, damagingWeapon, damagingPlayer, lethal);
}

public class DamageOverTime : MonoBehaviour
{
    /// <summary>The damage is spread over time / interval ticks.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamageOverTime(Vector2 damage, Vector2 position, float time, float interval, Color color, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true) =>
        StartCoroutine(DoDamageOverTime(damage, position, time, interval, color, damagingWeapon, damagingPlayer, lethal));

    private IEnumerator DoDamageOverTime(Vector2 damage, Vector2 position, float time, float interval, Color color, GameObject damagingWeapon, Player damagingPlayer, bool lethal)
    {
        int ticks = Mathf.RoundToInt(time / interval);
        for (int i = 0; i < ticks; i++)
        {
            yield return new WaitForSeconds(interval);
            GetComponent<HealthHandler>().DoDamage(damage / ticks, position, color, damagingWeapon, damagingPlayer, lethal);
        }
    }
}

public class StunHandler : MonoBehaviour
{
    private float stunnedUntil;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddStun(float f)
    {
        stunnedUntil = Mathf.Max(stunnedUntil, Time.time + f);
        GetComponent<CharacterData>().isStunned = true;
    }

    private void Update()
    {
        if (Time.time >= stunnedUntil) GetComponent<CharacterData>().isStunned = false;
    }
}

public class SilenceHandler : MonoBehaviour
{
    private float silencedUntil;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_AddSilence(float f)
    {
        silencedUntil = Mathf.Max(silencedUntil, Time.time + f);
        GetComponent<CharacterData>().isSilenced = true;
    }

    private void Update()
    {
        if (Time.time >= silencedUntil) GetComponent<CharacterData>().isSilenced = false;
    }
}

public class CharacterStatModifiers : MonoBehaviour
{
    public float health = 1f;
    public float movementSpeed = 1f;
    /// <summary>0..1 of the movement taken away; wears off at 1 per second.</summary>
    public float slow;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_AddSlow(float slowToAdd, bool isFastSlow = false) => slow = Mathf.Max(slow, Mathf.Clamp01(slowToAdd));

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddSlowAddative(float slowToAdd, float maxValue = 1f, bool isFastSlow = false) => slow = Mathf.Min(slow + slowToAdd, maxValue);

    private void Update() => slow = Mathf.MoveTowards(slow, 0f, Time.deltaTime);
}

public class BlockTrigger : MonoBehaviour
{
    public enum BlockTriggerType { Default }
}

public class Block : MonoBehaviour
{
    private const float BlockTime = 0.3f;
    private float blockedAt = float.NegativeInfinity;

    public Action<BlockTrigger.BlockTriggerType> BlockAction;

    public bool IsBlocking => Time.time - blockedAt < BlockTime;

    /// <summary>The host's part: the player blocks.</summary>
    public void TryBlock()
    {
        blockedAt = Time.time;
        BlockAction?.Invoke(BlockTrigger.BlockTriggerType.Default);
    }
}

public class PlayerVelocity : MonoBehaviour
{
    private Vector2 velocity = Vector2.zero;

    /// <summary>
    /// The velocity field is never set, so players never move in this stub, whereas in ROUNDS this
    /// component moves the player.
    /// </summary>
    private void FixedUpdate() => transform.position += (Vector3)(velocity * Time.deltaTime);
}

public class GeneralInput : MonoBehaviour
{
    public Vector2 direction;
    public Vector2 aimDirection;
    public bool shootIsPressed;
}

public class PlayerActions
{
    /// <summary>The controller, or null on keyboard and mouse.</summary>
    public InputDevice Device;
    public PlayerTwoAxisAction Aim = new PlayerTwoAxisAction();
    public PlayerTwoAxisAction Move = new PlayerTwoAxisAction();
    public PlayerAction Jump = new PlayerAction();
}

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;

    private void Update()
    {
        var input = GetComponent<GeneralInput>();
        if (input != null && input.shootIsPressed) Attack();
    }

    /// <summary>
    /// Attack only counts the shot; no bullet is spawned and no one is hit, unlike the game's gun.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Attack() => gun.shotsFired++;
}

public class Gun : MonoBehaviour
{
    public float damage = 1f;
    public float attackSpeedMultiplier = 1f;
    public int shotsFired;
}

/// <summary>
/// Empty here: there is no ammo or reloading and no gravity pulls players down, unlike the game's
/// components of these names.
/// </summary>
public class GunAmmo : MonoBehaviour { }
public class Gravity : MonoBehaviour { }

public class MainCam : MonoBehaviour
{
    public static MainCam instance;
    public Camera cam;

    private void Awake() => instance = this;
}

public class CardInfo : MonoBehaviour
{
    public enum Rarity { Common, Uncommon, Rare }

    public string cardName;
    public string cardDestription;
    public bool allowMultiple = true;
    public Rarity rarity;
    public CardInfoStat[] cardStats;
    public CardThemeColor.CardThemeColorType colorTheme;
    public GameObject cardArt;
}

public class CardInfoStat
{
    public enum SimpleAmount { notAssigned }

    public bool positive;
    public string stat;
    public string amount;
    public SimpleAmount simepleAmount;
}

public class CardThemeColor
{
    public enum CardThemeColorType { DestructiveRed, FirepowerYellow, TechWhite, EvilPurple, NatureBrown }
}

public class ApplyCardStats : MonoBehaviour
{
    /// <summary>
    /// The host's part: a player picks this card. Its health, movement speed and gun damage
    /// multipliers apply, it joins the player's cards, and its OnAddCard runs.
    /// </summary>
    public void Pick(Player player)
    {
        // Any other stat set on the card's Gun or CharacterStatModifiers, such as
        // attackSpeedMultiplier, is ignored; the game's ApplyCardStats applies many more.
        var data = player.data;
        var card = GetComponent<CharacterStatModifiers>();
        data.maxHealth *= card.health;
        data.health *= card.health;
        data.stats.movementSpeed *= card.movementSpeed;
        data.weaponHandler.gun.damage *= GetComponent<Gun>().damage;
        data.currentCards.Add(GetComponent<CardInfo>());
        GetComponent<CustomCard>().OnAddCard(player, data.weaponHandler.gun, player.GetComponent<GunAmmo>(), data,
            data.healthHandler, player.GetComponent<Gravity>(), data.block, data.stats);
    }
}
