/*
 * Runs short simulated matches to check how bots behave: fetching and trading weapons, keeping
 * their path goal, carrying a slice to their goal, shooting with a delay and aim error that depend
 * on difficulty, resetting the nuke, and wandering when idle. Solo starts a one-bot match and
 * readies that bot. Most tests then place objects, step the engine and wait for a condition under
 * a time cap. Duel times one bot's first shot at a still, invulnerable target. The last test
 * checks the intercept math directly.
 */
using System.Linq;
using Battlesloths;
using UnityEngine;
using Xunit;

public class BotTests
{
    static void Solo(MatchSettings.GameMode mode = MatchSettings.GameMode.SlothHunt, System.Action beforeLevel = null)
    {
        // beforeLevel is handed to Play.Start, and the tests use it to set match options and
        // difficulty for that match.
        Play.Start(mode, bots: 1, beforeLevel: beforeLevel);
        Play.Ready(Play.Sloth(0));
    }

    [Fact]
    public void AnEmptyBotWalksToTheNearestDroppedWeaponAndPicksItUp()
    {
        Solo();
        var bot = Play.Sloth(0);
        var user = bot.GetComponent<WeaponUser>();
        // An empty weapon gives the bot a reason to look for another. The later ammo check shows
        // that the picked-up shotgun came loaded.
        user.myWeapon.currentAmmo = 0;
        Vector3 p = bot.transform.position;
        var near = Play.Spawn<WeaponPickup>(Game.Assets.Shotgun, p.x + 2.5f, p.y - 1f);
        Play.RunUntil(() => user.myWeapon == near, 10f);
        Assert.True(user.GetAmmoCount() > 0);
    }

    [Fact]
    public void AStuckBotSearchesAgainForItsOwnTarget()
    {
        Solo();
        var bot = Play.Sloth(0);
        Play.Freeze(bot);
        var agent = bot.GetComponent<AIPath2D>();
        agent.enabled = true;
        Vector3 goal = bot.transform.position;
        // The goal is set to the bot's own position. It must be unchanged 2.5 seconds later, so
        // searching again keeps this target rather than replacing it.
        agent.target.position = goal;
        Play.Seconds(2.5f);
        Assert.Equal(goal, agent.target.position);
    }

    [Fact]
    public void ABotTradesUpForABetterWeaponNearbyButNotDown()
    {
        Solo();
        var bot = Play.Sloth(0);
        var user = bot.GetComponent<WeaponUser>();
        Play.Freeze(bot);
        Vector3 p = bot.transform.position;
        // With only its tree and pathing re-enabled, the bot holds a rifle while a shotgun lies 2
        // units away, and after 3 seconds it must still hold the rifle.
        var rifle = Play.Arm<AssaultRifle>(bot, Game.Assets.AssaultRifle);
        var shotgun = Play.Spawn<WeaponPickup>(Game.Assets.Shotgun, p.x + 2f, p.y - 1f);
        bot.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>().enabled = true;
        bot.GetComponent<AIPath2D>().enabled = true;
        Play.Seconds(3f);
        Assert.Same(rifle, user.myWeapon);

        Play.Freeze(bot);
        // Back at its start with a pistol, the same bot must take that shotgun within 10 seconds.
        Play.Place(bot, p.x, p.y);
        var pistol = Play.Arm<Pistol>(bot, Game.Assets.Pistol);
        bot.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>().enabled = true;
        bot.GetComponent<AIPath2D>().enabled = true;
        Play.RunUntil(() => user.myWeapon == shotgun, 10f);
    }

    [Fact]
    public void ABotFetchesALooseSliceAndBanksItInItsOwnGoal()
    {
        Solo(MatchSettings.GameMode.SliceHunt);
        var slice = Play.Spawn<FollowingObjectComponent>(Game.Assets.Slice, -3f, 2.5f);
        slice.UpdateParentPosition(slice.transform.position);
        Play.RunUntil(() => slice.currentOwner != null, 10f);
        // The slice must first be held by bot 0's collector and then count once for its spawner
        // and once for its team.
        Assert.Same(Play.Sloth(0).MyPizzaCollector, slice.currentOwner);
        Play.RunUntil(() => Play.Spawner(0).myPizzaCollected == 1, 10f);
        Assert.Equal(1, Play.Main.GetTeamSlices(Play.Spawner(0).myTeam));
    }

    /// <summary>Seconds from the bot's tree starting with an enemy in sight to its first shot, and its widest aim error.</summary>
    static (float delay, float spread) Duel(PlayerSpawner.SlowbotDifficulty difficulty)
    {
        Play.StartStill(MatchSettings.GameMode.SlothHunt, bots: 2, beforeLevel: () => Play.Spawner(0).difficulty = difficulty);
        var target = Play.At(1, 6.5f, 3f);
        target.myIsInvulnerable = true;
        var bot = Play.At(0, 1.5f, 0f);
        var rifle = Play.Arm<AssaultRifle>(bot, Game.Assets.AssaultRifle);
        // With 1000 rounds the rifle never runs dry during the 3-second window, so a fall below
        // 1000 can only mean the first shot.
        rifle.currentAmmo = 1000;
        bot.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>().enabled = true;
        float start = Time.time, first = -1f, spread = 0f;
        while (Time.time < start + 3f)
        {
            Engine.Step();
            // first stays -1 until that shot. After it, spread keeps the widest angle in degrees
            // between the bot's last aim and the true line to the target.
            if (first < 0f && rifle.currentAmmo < 1000) first = Time.time;
            if (first > 0f) spread = Mathf.Max(spread, Vector2.Angle(bot.previousAimDirection, target.transform.position - bot.transform.position));
        }
        Assert.True(first > 0f);
        return (first - start, spread);
    }

    [Fact]
    public void ABotShootsAnEnemyInSightAfterItsDifficultysDelayAndWithinItsAccuracy()
    {
        var easy = Duel(PlayerSpawner.SlowbotDifficulty.Easy);
        var hard = Duel(PlayerSpawner.SlowbotDifficulty.Hard);
        // The bands are disjoint. Easy waits 0.25 to 1.2 seconds and misses by 3.5 to 15.5 degrees
        // at worst. Hard fires within 0.1 seconds and stays within 3.5 degrees.
        Assert.InRange(easy.delay, 0.25f, 1.2f);
        Assert.InRange(hard.delay, 0f, 0.1f);
        Assert.InRange(hard.spread, 0f, 3.5f);
        Assert.InRange(easy.spread, 3.5f, 15.5f);
    }

    [Fact]
    public void ABotKillsAnEnemyItCanSee()
    {
        Play.Start(MatchSettings.GameMode.SlothHunt, bots: 2);
        Play.Arm<Pistol>(Play.Sloth(0), Game.Assets.Pistol);
        var target = Play.At(1, -3f, 2.5f);
        Play.RunUntil(() => !target.IsAlive(), 10f);
        Assert.Equal(1, Play.Spawner(0).myKills);
    }

    [Fact]
    public void ABotDisarmsANukeThatIsAboutToBlow()
    {
        Solo(beforeLevel: () => Play.Option(GameModeOptions.MatchOptions.NUKETIMER).CurrentValue = 12);
        var nuke = Object.FindObjectOfType<Nuke>();
        float lowest = float.MaxValue;
        bool reset = false;
        // Each pass is one Engine.Step, counted as 0.02 seconds, so the loop covers 20 seconds.
        // The timer, which starts at 12, must never reach zero. A rise of more than 1 between
        // steps marks a reset, and a low under 7 shows the timer ran down at least 5 seconds
        // first.
        for (float t = 0; t < 20f; t += 0.02f)
        {
            float before = nuke.GetTimer();
            Engine.Step();
            lowest = Mathf.Min(lowest, nuke.GetTimer());
            if (nuke.GetTimer() > before + 1f) reset = true;
            Assert.True(nuke.GetTimer() > 0f);
        }
        Assert.True(reset);
        Assert.True(lowest < 7f);
    }

    [Fact]
    public void ABotWithNothingToDoWandersAroundTheGoals()
    {
        Solo(beforeLevel: () => Play.Option(GameModeOptions.MatchOptions.NUKETIMER).On = false);
        var bot = Play.Sloth(0);
        float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
        // The loop runs 1500 steps, which is 30 seconds at 0.02 seconds per step. The bot must
        // span over 6 units across or over 4 units up and down.
        for (int i = 0; i < 30 * 50; i++)
        {
            Engine.Step();
            Vector3 p = bot.transform.position;
            minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
            minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
        }
        Assert.True(maxX - minX > 6f || maxY - minY > 4f);
        Assert.InRange(minX, -9.6f, 9.6f);
        Assert.InRange(maxY, -5.6f, 5.6f);
    }

    [Fact]
    public void TheInterceptLeadsAMovingTarget()
    {
        // For a target at (10, 0) moving up at 5 and a shot speed of 13, 100 + 25t² = 169t² gives
        // t = 10/12, so the aim point is (10, 4.17). An unbounded speed or a still target gives
        // the target's own position.
        Vector3 aim = ShootAt.FirstOrderIntercept(Vector3.zero, Vector3.zero, 13f, new Vector3(10, 0, 0), new Vector3(0, 5, 0));
        Assert.Equal(10f, aim.x, 3);
        Assert.Equal(4.17f, aim.y, 2);
        Assert.Equal(new Vector3(10, 0, 0), ShootAt.FirstOrderIntercept(Vector3.zero, Vector3.zero, float.MaxValue, new Vector3(10, 0, 0), new Vector3(0, 5, 0)));
        Assert.Equal(new Vector3(10, 0, 0), ShootAt.FirstOrderIntercept(Vector3.zero, Vector3.zero, 13f, new Vector3(10, 0, 0), Vector3.zero));
    }
}
