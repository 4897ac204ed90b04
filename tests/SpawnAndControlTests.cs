/*
 * Tests of spawning, respawn and stock lives, a bot joining a running match, CPU difficulty, and
 * human input through simulated Rewired pad, keyboard and mouse devices. Spawning tests follow a
 * PlayerSpawner's myState through CharReady, Spawning, Spawned, WaitingToRespawn and GameOver,
 * using Play's helpers to step frames and time. Control tests join a player with Play.JoinPad or
 * Play.PressJoinKey, set controller elements, and step frames so the input is read before checking
 * the sloth.
 */
using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

public class SpawningTests
{
    [Fact]
    public void BotsSpawnOnceTheMatchIsActiveWithAWeaponAHoverboardAndTheirGoal()
    {
        // Match.Start is called directly instead of Play.Start, so the states before the first
        // frame can be checked.
        Match.Start(MatchSettings.GameMode.SlothHunt, 1, 4);
        Assert.All(Play.Main.myPlayerSpawners, s => Assert.Equal(PlayerSpawner.SpawnerState.CharReady, s.myState));
        Play.Frames(2);
        Assert.Equal(MatchSettings.MatchState.Kickoff, MatchSettings.Instance.CurrentMatchState);
        // Two frames move the match to Kickoff and every spawner to Spawning.
        Assert.All(Play.Main.myPlayerSpawners, s => Assert.Equal(PlayerSpawner.SpawnerState.Spawning, s.myState));
        Play.RunUntil(() => MatchSettings.Instance.GetMatchActive());
        Play.Frames(2);
        foreach (var s in Play.Main.myPlayerSpawners)
        {
            Assert.Equal(PlayerSpawner.SpawnerState.Spawned, s.myState);
            var sc = s.MySpawnedEntity.GetComponent<SlothController>();
            Assert.Same(s, sc.mySpawner);
            // The sprite and the hover status bar are children of the sloth's transform.
            Assert.Same(sc.transform, sc.spriteRenderer.transform.parent);
            Assert.Same(sc.transform, sc.GetComponent<HoverboardUser>().hoverStatusBar.transform.parent);
            // Pooled instances are named after their prefab, so a name prefix shows which list
            // entry was used.
            Assert.Contains(s.weaponPrefabsList, w => sc.GetComponent<WeaponUser>().myWeapon.name.StartsWith(w.name));
            Assert.Contains(s.mySkatePrefabsList, h => sc.GetComponent<HoverboardUser>().myHoverboard.name.StartsWith(h.name));
            Assert.Equal(s.myTeam, s.myPizzaGoal.GetComponent<PizzaGoal>().team);
            // Play.Start does not freeze bots, so their behaviour trees still run, and a fresh
            // sloth is spawning and invulnerable.
            Assert.True(sc.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>().enabled);
            Assert.True(sc.IsSpawning && sc.myIsInvulnerable);
        }
        var protector = Object.FindObjectsOfType<SpawnProtector>();
        // There is one live SpawnProtector for each of the four bots.
        Assert.Equal(4, protector.Length);
        Assert.All(protector, p => Assert.True(p.IsLive));
    }

    [Fact]
    public void ASlothLeavesItsSpawnStateWhenTheSpawnClipsEventFires()
    {
        Play.StartStill();
        var sc = Play.Sloth(0);
        Assert.True(sc.IsSpawning);
        Assert.True(sc.myIsInvulnerable);
        // Ready steps until IsSpawning is false. At that point the animator is still on
        // SlothSpawn, but invulnerability is off and input is on.
        Play.Ready(sc);
        Assert.Equal("SlothSpawn", sc.GetComponent<Animator>().currentState);
        Assert.False(sc.myIsInvulnerable);
        Assert.True(sc.InputEnabled);
    }

    [Fact]
    public void ADeadSlothGoesBackToThePoolAndRespawnsAsTheSameInstanceAfterTheDelay()
    {
        Play.StartStill();
        var spawner = Play.Spawner(0);
        var sc = Play.Sloth(0);
        Play.Ready(sc);
        GameObject first = spawner.MySpawnedEntity;
        sc.PlayDeathAnimation(null, "RainbowDeath");
        // Death clears MySpawnedEntity at once, and the spawner moves to WaitingToRespawn on the
        // next frame.
        Assert.Null(spawner.MySpawnedEntity);
        Play.Frames(1);
        Assert.Equal(PlayerSpawner.SpawnerState.WaitingToRespawn, spawner.myState);
        float died = Time.time;
        // The sloth's object goes inactive when it returns to the pool.
        Play.RunUntil(() => !first.activeSelf);
        Assert.False(sc.spawned);
        Play.RunUntil(() => spawner.myState == PlayerSpawner.SpawnerState.Spawned);
        // Respawn comes between myTimeBetweenRespawns and half a second after it, counted from the
        // death.
        Assert.InRange(Time.time - died, spawner.myTimeBetweenRespawns, spawner.myTimeBetweenRespawns + 0.5f);
        // The pool reuses the same GameObject, which comes back spawning, invulnerable and with
        // its collider on.
        Assert.Same(first, spawner.MySpawnedEntity);
        Assert.True(sc.spawned && sc.IsAlive() && sc.IsSpawning && sc.myIsInvulnerable && sc.myCollider.enabled);
        Assert.Equal(1, spawner.myDeaths);
    }

    [Fact]
    public void StockLivesRunOutToGameOverAndTheSpawnerRejoinsOnceTheMatchIsNotActive()
    {
        Play.StartStill(MatchSettings.GameMode.LastSlothStanding, bots: 4);
        var spawner = Play.Spawner(0);
        // LastSlothStanding starts each spawner with 3 lives.
        Assert.Equal(3, spawner.myLivesRemaining);
        for (int life = 2; life >= 0; life--)
        {
            // Each pass freezes and readies the current sloth, so every death hits a still sloth
            // that has left its spawn state.
            Play.Freeze(Play.Sloth(0));
            Play.Ready(Play.Sloth(0));
            Play.Sloth(0).PlayDeathAnimation(null, "RainbowDeath");
            // Each death takes a life at once, giving 2, 1 and then 0. The loop waits for a
            // respawn only while lives remain.
            Assert.Equal(life, spawner.myLivesRemaining);
            if (life > 0) Play.RunUntil(() => spawner.IsAlive());
        }
        Play.Frames(1);
        Assert.Equal(PlayerSpawner.SpawnerState.GameOver, spawner.myState);
        Play.Seconds(spawner.myTimeBetweenRespawns + 1);
        // GameOver stays even after a full respawn delay plus a second.
        Assert.Equal(PlayerSpawner.SpawnerState.GameOver, spawner.myState);

        // Once the match is Over, one frame returns the spawner to CharReady.
        MatchSettings.Instance.CurrentMatchState = MatchSettings.MatchState.Over;
        Play.Frames(1);
        Assert.Equal(PlayerSpawner.SpawnerState.CharReady, spawner.myState);
    }

    [Fact]
    public void WithoutStockADeathKeepsTheOneLife()
    {
        Play.StartStill();
        var spawner = Play.Spawner(1);
        // In the default SlothHunt mode, a spawner has one life and a death does not use it up.
        Assert.Equal(1, spawner.myLivesRemaining);
        Play.Ready(Play.Sloth(1));
        Play.Sloth(1).PlayDeathAnimation(null, "RainbowDeath");
        Assert.Equal(1, spawner.myLivesRemaining);
        Play.Frames(1);
        Assert.Equal(PlayerSpawner.SpawnerState.WaitingToRespawn, spawner.myState);
    }

    [Fact]
    public void ABotAddedToARunningMatchClaimsTheFreeGoalAndSpawnsThere()
    {
        Play.StartStill(bots: 3);
        var late = Play.Spawner(3);
        // Only three bots were started, so the fourth spawner is Inactive until isSlowBot makes it
        // join.
        Assert.Equal(PlayerSpawner.SpawnerState.Inactive, late.myState);
        late.isSlowBot = true;
        Play.RunUntil(() => late.IsAlive());
        var goal = late.myPizzaGoal.GetComponent<PizzaGoal>();
        Assert.Equal(BSTeam.TeamYellow, goal.team);
        Assert.Equal(BSPlayer.Four, goal.player);
        Assert.True(goal.active);
        // The late bot takes the fourth goal (yellow, player Four) and spawns within 2 units of
        // it.
        Assert.True(Vector3.Distance(late.MySpawnedEntity.transform.position, goal.transform.position) < 2f);
    }

    [Fact]
    public void CycleCPUDifficultyGoesRoundForBotsAndLeavesHumans()
    {
        Play.StartStill(bots: 2);
        var bot = Play.Spawner(0);
        bot.difficulty = PlayerSpawner.SlowbotDifficulty.Normal;
        // The cycle goes from Normal to Hard, and then wraps around to Easy.
        bot.CycleCPUDifficulty();
        Assert.Equal(PlayerSpawner.SlowbotDifficulty.Hard, bot.difficulty);
        bot.CycleCPUDifficulty();
        Assert.Equal(PlayerSpawner.SlowbotDifficulty.Easy, bot.difficulty);
        var human = Play.Spawner(3);
        // Spawner 3 is not one of the two bots, so cycling leaves it at Normal.
        human.CycleCPUDifficulty();
        Assert.Equal(PlayerSpawner.SlowbotDifficulty.Normal, human.difficulty);
    }
}

public class HumanControlTests
{
    [Fact]
    public void ThePadsStickMovesTheSlothPastTheDeadZoneAndItsAimStickTurnsTheReticle()
    {
        Play.StartStill(bots: 2);
        // The pad joins as the third player, spawner index 2, and JoinPad returns once its sloth
        // can be steered.
        Joystick pad = Play.JoinPad(2);
        var sc = Play.Sloth(2);
        Vector3 start = sc.transform.position;

        pad.SetElement(Game.Pad.LeftX, 0.2f);
        Play.Seconds(1f);
        // A stick value of 0.2 is inside the dead zone, so the sloth stays within 0.01 units of
        // its start.
        Assert.True(Vector3.Distance(start, sc.transform.position) < 0.01f);

        pad.SetElement(Game.Pad.LeftX, 0.8f);
        Play.Seconds(1f);
        // At 0.8 the sloth moves more than 1.5 units right in a second, with no drift on y.
        Assert.True(sc.transform.position.x - start.x > 1.5f);
        Assert.True(Mathf.Abs(sc.transform.position.y - start.y) < 0.01f);
        pad.SetElement(Game.Pad.LeftX, 0f);

        pad.SetElement(Game.Pad.RightY, -1f);
        Play.Frames(2);
        // Pushing the aim stick fully down gives an aim of (0, -1, 0) and pulls the reticle below
        // the sloth.
        Assert.True(sc.previousAimDirection == new Vector3(0, -1, 0));
        var reticle = sc.GetComponentInChildren<Reticle>();
        Assert.True(reticle.transform.localPosition.y < -0.5f);
        Assert.Equal(sc.myTeamInfo.TeamColor, reticle.GetComponent<SpriteRenderer>().color);
        Assert.True(reticle.GetComponent<SpriteRenderer>().enabled);
        // The reticle takes the team colour and is shown for the human's sloth. The frozen bot's
        // reticle stays hidden.
        Assert.False(Play.Sloth(0).GetComponentInChildren<Reticle>().GetComponent<SpriteRenderer>().enabled);
    }

    [Fact]
    public void TheFireButtonFiresTheWeaponAndTheHoverboardButtonSkates()
    {
        Play.StartStill(bots: 2);
        Joystick pad = Play.JoinPad(2);
        var sc = Play.Sloth(2);
        var user = sc.GetComponent<WeaponUser>();
        user.EquipWeapon(Play.Spawn<WeaponPickup>(Game.Assets.Pistol, 0, 0));
        int ammo = user.GetAmmoCount();

        pad.SetElement(Game.Pad.RightTrigger, 1f);
        Play.Seconds(1f);
        pad.SetElement(Game.Pad.RightTrigger, 0f);
        // Holding the trigger for a second fires two or three shots, and the bullets are in the
        // scene.
        Assert.InRange(ammo - user.GetAmmoCount(), 2, 3);
        Assert.NotEmpty(Object.FindObjectsOfType<Bullet>());

        pad.SetElement(Game.Pad.LeftTrigger, 1f);
        // The left trigger starts skating with the hoverboard switched on.
        Play.Frames(3);
        var board = sc.GetComponent<HoverboardUser>();
        Assert.True(board.GetIsSkating());
        Assert.True(board.HoverboardOn);
    }

    [Fact]
    public void PickUpTakesTheWeaponInRangeAndDropLetsItGo()
    {
        Play.StartStill(bots: 2);
        Joystick pad = Play.JoinPad(2);
        var sc = Play.Sloth(2);
        var user = sc.GetComponent<WeaponUser>();
        WeaponPickup old = user.myWeapon;
        var rifle = Play.Spawn<WeaponPickup>(Game.Assets.AssaultRifle, sc.transform.position.x, sc.transform.position.y);
        // The rifle is spawned on the sloth, and two frames let it come into pickup range.
        Play.Frames(2);
        Assert.True(user.CanPickup());

        pad.SetElement(Game.Pad.A, 1f);
        Play.Frames(2);
        pad.SetElement(Game.Pad.A, 0f);
        // Pressing A swaps weapons: the rifle is parented to the sloth and the old weapon is
        // dropped.
        Assert.Same(rifle, user.myWeapon);
        Assert.False(rifle.dropped);
        Assert.Same(sc.transform, rifle.transform.parent);
        Assert.True(old.dropped);

        pad.SetElement(Game.Pad.B, 1f);
        Play.Frames(2);
        pad.SetElement(Game.Pad.B, 0f);
        // Pressing B drops the rifle and leaves it with no parent.
        Assert.Null(user.myWeapon);
        Assert.True(rifle.dropped);
        Assert.Null(rifle.transform.parent);
    }

    [Fact]
    public void InteractOnTheNukeSendsItsCountdownBackToTheStart()
    {
        Play.StartStill(bots: 2);
        Joystick pad = Play.JoinPad(2);
        var nuke = Object.FindObjectOfType<Nuke>();
        Play.Seconds(5f);
        // The default countdown drops below 56 after five seconds.
        Assert.True(nuke.GetTimer() < 56f);
        // Standing at (0.3, 0.3) puts the sloth in reach of the nuke, so one frame of X resets the
        // countdown and logs a nukeReset analytics event.
        Play.Place(Play.Sloth(2), 0.3f, 0.3f);
        Play.Frames(2);
        pad.SetElement(Game.Pad.X, 1f);
        Play.Frames(1);
        Assert.True(nuke.GetTimer() > 59.9f);
        Assert.Contains(UnityEngine.Analytics.Analytics.Events, e => e.Key == "nukeReset");
    }

    [Fact]
    public void TheMouseAimsTheKeyboardPlayersSloth()
    {
        Play.StartStill(bots: 3);
        // The keyboard player joins as spawner index 3, after the three bots.
        var keyboard = Play.PressJoinKey();
        Play.RunUntil(() => Play.Spawner(3).IsAlive());
        var sc = Play.Sloth(3);
        Play.Ready(sc);
        Camera cam = Camera.main;
        Vector3 screen = cam.WorldToScreenPoint(sc.transform.position);
        // The mouse is 300 pixels left of the sloth on screen, so the aim points almost fully
        // left.
        ReInput.controllers.Mouse.screenPosition = new Vector2(screen.x - 300, screen.y);
        Play.Frames(2);
        Assert.True(sc.previousAimDirection.x < -0.9f);

        keyboard.SetKey(KeyCode.W, true);
        Vector3 start = sc.transform.position;
        Play.Seconds(0.5f);
        // Holding W moves the sloth more than half a unit up in half a second.
        Assert.True(sc.transform.position.y - start.y > 0.5f);
    }
}
