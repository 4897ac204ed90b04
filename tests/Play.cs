using System;
using System.IO;
using System.Linq;
using BehaviorDesigner.Runtime;
using Battlesloths;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts matches through the example's scenes and drives frames, as the game would run.</summary>
static class Play
{
    public static BattleSlothsMain Main { get { return BattleSlothsMain.Instance; } }

    public static PlayerSpawner Spawner(int player) { return Main.myPlayerSpawners[player]; }

    public static SlothController Sloth(int player) { return Spawner(player).MySpawnedEntity.GetComponent<SlothController>(); }

    /// <summary>Sets the engine up and loads the first scene only, as the game starts in its menus.</summary>
    public static void LoadMain()
    {
        Debug.Output = TextWriter.Null;
        Game.Setup(1);
        Engine.LoadScene(Game.MainScene);
        Engine.Step();
    }

    /// <summary>Loads the first scene and the level with the given number of bots, and runs until they have spawned.</summary>
    public static void Start(MatchSettings.GameMode mode = MatchSettings.GameMode.SlothHunt, int bots = 4, int seed = 1, Action beforeLevel = null)
    {
        Debug.Output = TextWriter.Null;
        Debug.ErrorOutput = TextWriter.Null;
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "arena-game-tests");
        Match.Start(mode, seed, bots);
        beforeLevel?.Invoke();
        RunUntil(() => MatchSettings.Instance.GetMatchActive()
            && Enumerable.Range(0, bots).All(i => Spawner(i).myState == PlayerSpawner.SpawnerState.Spawned));
    }

    /// <summary>Starts a match and stops the bots' own minds, so the test moves them.</summary>
    public static void StartStill(MatchSettings.GameMode mode = MatchSettings.GameMode.SlothHunt, int bots = 2, Action beforeLevel = null)
    {
        Start(mode, bots, 1, beforeLevel);
        for (int i = 0; i < bots; i++) Freeze(Sloth(i));
    }

    public static void Freeze(SlothController sc)
    {
        sc.GetComponent<BehaviorTree>().enabled = false;
        sc.GetComponent<AIPath2D>().enabled = false;
        sc.AIMoveAxis = Vector2.zero;
        sc.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
    }

    /// <summary>Runs frames until the sloth has left its spawn state.</summary>
    public static void Ready(SlothController sc) { RunUntil(() => !sc.IsSpawning); }

    public static void Place(Component c, float x, float y)
    {
        c.transform.position = new Vector3(x, y, 0);
        var rb = c.GetComponent<Rigidbody2D>();
        if (rb != null) rb.velocity = Vector2.zero;
    }

    public static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Step(); Check(); }

    static void Check() { if (Engine.Exceptions.Count > 0) throw new Exception(Engine.Exceptions[0].ToString()); }

    public static void Seconds(float s) { Engine.Run(s); Check(); }

    public static void RunUntil(Func<bool> done, float maxSeconds = 60f)
    {
        float end = Time.time + maxSeconds;
        while (!done())
        {
            if (Time.time > end) throw new TimeoutException("condition not reached in " + maxSeconds + " s");
            Engine.Step();
        }
        Check();
    }

    /// <summary>Plugs a pad in and presses its join button in the running match; runs until its sloth can be steered.</summary>
    public static Rewired.Joystick JoinPad(int player)
    {
        Rewired.Joystick pad = Rewired.ReInput.ConnectJoystick();
        pad.SetElement(Game.Pad.Start, 1f);
        Frames(2);
        pad.SetElement(Game.Pad.Start, 0f);
        RunUntil(() => Spawner(player).IsAlive());
        Ready(Sloth(player));
        return pad;
    }

    public static MatchOptionHelper Option(GameModeOptions.MatchOptions option)
    {
        return MatchSettings.Instance.GetModeMatchOptionHelper(option);
    }

    /// <summary>A still sloth, out of its spawn state, at the given spot.</summary>
    public static SlothController At(int player, float x, float y)
    {
        var sc = Sloth(player);
        Freeze(sc);
        Ready(sc);
        Place(sc, x, y);
        Frames(2);
        return sc;
    }

    /// <summary>Hands the sloth a fresh weapon from the pool, aimed along the given direction.</summary>
    public static T Arm<T>(SlothController sc, GameObject prefab, float aimX = 1f, float aimY = 0f) where T : WeaponPickup
    {
        var weapon = Spawn<T>(prefab, 0, 0);
        sc.GetComponent<WeaponUser>().EquipWeapon(weapon);
        sc.Aim(new Vector2(aimX, aimY));
        Seconds(0.5f);
        return weapon;
    }

    /// <summary>Presses and releases the keyboard's join key.</summary>
    public static Rewired.Keyboard PressJoinKey()
    {
        var keyboard = Rewired.ReInput.controllers.Keyboard;
        keyboard.SetKey(KeyCode.Return, true);
        Frames(2);
        keyboard.SetKey(KeyCode.Return, false);
        Frames(2);
        return keyboard;
    }

    public static T Spawn<T>(GameObject prefab, float x, float y) where T : Component
    {
        return EZ_Pooling.EZ_PoolManager.Spawn(prefab.transform, new Vector3(x, y, 0), Quaternion.identity).GetComponent<T>();
    }
}
