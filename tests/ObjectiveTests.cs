/*
 * Tests of the match objectives: pizza slices in SliceHunt and Goldenslice, cola bombs in
 * Colabomb, and the nuke. Each test starts a match with Play.StartStill, which stops the bots'
 * behaviour trees and pathing so a sloth only moves where the test places or steers it. The test
 * then steps frames or seconds and checks spawners, team info, goal text and the static
 * FollowingObjectComponent.ALL_FOLLOWINGOBJECTS list. Several tests call StartStill again partway
 * through to reset the match between cases. The assembly turns off test parallelization, so these
 * tests run one after another against the same engine and static state.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SliceTests
{
    /// <summary>
    /// Player indexes Main.myPlayerSpawners, and the goal is read from that spawner's myPizzaGoal
    /// object.
    /// </summary>
    static PizzaGoal GoalOf(int player) { return Play.Spawner(player).myPizzaGoal.GetComponent<PizzaGoal>(); }

    static FollowingObjectComponent LooseSlice(GameObject prefab, float x, float y)
    {
        var slice = Play.Spawn<FollowingObjectComponent>(prefab, x, y);
        // Sets the position the slice follows to its own spawn spot before any frame runs, so it
        // starts from the place the test chose.
        slice.UpdateParentPosition(slice.transform.position);
        return slice;
    }

    [Fact]
    public void ASlothWalkingIntoASliceCarriesItAndBanksItOnlyInItsOwnGoal()
    {
        Play.StartStill(MatchSettings.GameMode.SliceHunt);
        // Play.At freezes the sloth, waits out its spawn state and steps two frames, so it is
        // steerable from here.
        var sloth = Play.At(0, -3, 2.5f);
        var slice = LooseSlice(Game.Assets.Slice, -1.5f, 2.5f);
        Play.Place(sloth, -1.5f, 2.5f);
        // Two frames let the overlap register, so the slice attaches to the sloth's collector.
        Play.Frames(2);
        Assert.Same(sloth.MyPizzaCollector, slice.currentOwner);
        // A carried slice keeps a trigger collider.
        Assert.True(slice.GetComponent<Collider2D>().isTrigger);
        Assert.Equal(1, sloth.MyPizzaCollector.GetNumFollowingSlices());

        sloth.AIMoveAxis = new Vector2(1, 0);
        Play.Seconds(1f);
        sloth.AIMoveAxis = Vector2.zero;
        // After one second moving right, the slice trails at least 0.3 units behind the sloth on
        // x.
        Assert.True(slice.transform.position.x < sloth.transform.position.x - 0.3f);
        Play.Seconds(1f);

        Vector3 rival = GoalOf(1).transform.position;
        Play.Place(sloth, rival.x, rival.y);
        // A goal of another player does not bank the slice, so the count stays at zero.
        Play.Frames(3);
        Assert.Equal(0, Play.Spawner(0).myPizzaCollected);

        Vector3 own = GoalOf(0).transform.position;
        Play.Place(sloth, own.x, own.y);
        Play.Frames(2);
        Assert.Equal(1, Play.Spawner(0).myPizzaCollected);
        // Banking raises both the spawner's count and its team's Slices total.
        Assert.Equal(1, Play.Spawner(0).myTeamInfo.Slices);
        Assert.Equal("+1 PTS", GoalOf(0).transform.Find("GotPoints").GetComponentInChildren<Text>().text);
        // After banking, the slice flies to the goal, and a second later it is back in the pool.
        Assert.True(slice.IsFlyingToGoal());
        Play.Seconds(1f);
        Assert.False(slice.spawned);
    }

    [Fact]
    public void AKillDropsCarriedSlicesAndOneMoreOnlyInSliceHuntAndNotForFriendlyFire()
    {
        Play.StartStill(MatchSettings.GameMode.SliceHunt);
        var killer = Play.At(0, -3, 2.5f);
        var victim = Play.At(1, 2, 2.5f);
        // The slice sits on the victim at (2, 2.5), so the victim is carrying it after two frames.
        var carried = LooseSlice(Game.Assets.Slice, 2, 2.5f);
        Play.Frames(2);
        Assert.Same(victim.MyPizzaCollector, carried.currentOwner);
        int before = FollowingObjectComponent.ALL_FOLLOWINGOBJECTS.Count;
        victim.PlayDeathAnimation(killer.gameObject, "RainbowDeath");
        // The death drops the carried slice at once with no extra frame: it loses its owner, lies
        // on the ground and gets a solid collider.
        Assert.Null(carried.currentOwner);
        Assert.True(carried.IsOnGround());
        Assert.False(carried.GetComponent<Collider2D>().isTrigger);
        // The list grows by one, which is the extra slice a kill adds in SliceHunt.
        Assert.Equal(before + 1, FollowingObjectComponent.ALL_FOLLOWINGOBJECTS.Count);

        Play.StartStill(MatchSettings.GameMode.SliceHunt);
        // Putting spawner 1 on spawner 0's team makes this kill a friendly one, and then no slice
        // is added.
        Play.Spawner(1).myTeam = Play.Spawner(0).myTeam;
        victim = Play.At(1, 2, 2.5f);
        before = FollowingObjectComponent.ALL_FOLLOWINGOBJECTS.Count;
        victim.PlayDeathAnimation(Play.Sloth(0).gameObject, "RainbowDeath", true);
        Assert.Equal(before, FollowingObjectComponent.ALL_FOLLOWINGOBJECTS.Count);

        Play.StartStill(MatchSettings.GameMode.SlothHunt);
        victim = Play.At(1, 2, 2.5f);
        victim.PlayDeathAnimation(Play.Sloth(0).gameObject, "RainbowDeath");
        // In SlothHunt a kill adds no slice, and the restart has left none of the earlier slices
        // in the list.
        Assert.Empty(FollowingObjectComponent.ALL_FOLLOWINGOBJECTS);
    }

    [Fact]
    public void GoldenSlicesSpawnInTheGoldenModesOnlyAndComeBackWhenTaken()
    {
        Play.StartStill(MatchSettings.GameMode.SliceHunt);
        // Twelve seconds of plain SliceHunt bring no golden slice.
        Play.Seconds(12f);
        Assert.Empty(FollowingObjectComponent.ALL_FOLLOWINGOBJECTS);

        Play.StartStill(MatchSettings.GameMode.Goldenslice);
        // In Goldenslice mode one slice must appear within 11 seconds, or RunUntil throws a
        // TimeoutException.
        Play.RunUntil(() => FollowingObjectComponent.ALL_FOLLOWINGOBJECTS.Count == 1, 11f);
        var golden = FollowingObjectComponent.ALL_FOLLOWINGOBJECTS[0];
        Assert.StartsWith("GoldenSlice", golden.name);
        // The golden slice sits exactly on an object tagged GoldenSlice.
        Assert.Contains(GameObject.FindGameObjectsWithTag("GoldenSlice"), s => s.transform.position == golden.transform.position);
        EZ_Pooling.EZ_PoolManager.Despawn(golden.transform);
        // After the pool takes it back, a new golden slice must appear within the same 11 second
        // limit.
        Play.RunUntil(() => FollowingObjectComponent.ALL_FOLLOWINGOBJECTS.Count == 1, 11f);
    }
}

public class ColaBombTests
{
    /// <summary>
    /// Polls for up to 11 seconds until a ColaBombComponent is in the scene and returns the first
    /// one found.
    /// </summary>
    static ColaBombComponent WaitForBomb()
    {
        Play.RunUntil(() => Object.FindObjectOfType<ColaBombComponent>() != null, 11f);
        return Object.FindObjectOfType<ColaBombComponent>();
    }

    [Fact]
    public void ABombPrimesAfterItsCarriedTimeAndScoresOnlyInARivalGoalOncePrimed()
    {
        Play.StartStill(MatchSettings.GameMode.Colabomb);
        var bomb = WaitForBomb();
        // Putting the sloth on the bomb picks it up, and a carried bomb is in the SHAKING state.
        var sloth = Play.At(0, bomb.transform.position.x, bomb.transform.position.y);
        Assert.Same(sloth.MyColaCollector, bomb.currentOwner);
        Assert.Equal(ColaBombComponent.ColaBombState.SHAKING, bomb.CurrentState);

        Vector3 rival = Play.Spawner(1).myPizzaGoal.transform.position;
        Play.Place(sloth, rival.x, rival.y);
        Play.Frames(3);
        // An unprimed bomb in the rival goal scores nothing, so the sloth goes back to the middle
        // before the timing checks.
        Assert.Equal(0, Play.Spawner(0).myBombPoints);
        Play.Place(sloth, 0, 2.5f);
        Play.Frames(3);

        // The wait is half a second short of shakeTimeNeeded, and the next wait is half a second
        // past it, so priming falls between the two checks.
        Play.Seconds(bomb.shakeTimeNeeded - 0.5f);
        Assert.False(bomb.IsPrimed());
        Play.Seconds(1f);
        Assert.True(bomb.IsPrimed());
        // Spawner 0 is red and spawner 1 is blue. Asked about blue, the check names red, the team
        // carrying a primed bomb. Asked about red itself, it names no team.
        Assert.Equal(BSTeam.TeamRed, Play.Main.ColaBombCheck(BSTeam.TeamBlue));
        Assert.Equal(BSTeam.NoTeam, Play.Main.ColaBombCheck(BSTeam.TeamRed));

        Vector3 own = Play.Spawner(0).myPizzaGoal.transform.position;
        Play.Place(sloth, own.x, own.y);
        Play.Frames(3);
        // Even a primed bomb scores nothing in its carrier's own goal.
        Assert.Equal(0, Play.Spawner(0).myBombPoints);

        Play.Place(sloth, rival.x, rival.y);
        Play.Frames(3);
        // Scoring in the rival goal adds one point to the spawner and to red's team total, and the
        // rival goal shows "BOMBED!".
        Assert.Equal(1, Play.Spawner(0).myBombPoints);
        Assert.Equal(1, Play.Main.GetTeamBombPoints(BSTeam.TeamRed));
        Assert.Equal("BOMBED!", Play.Spawner(1).myPizzaGoal.transform.Find("GotPoints").GetComponentInChildren<Text>().text);
        Play.Seconds(1f);
        Assert.False(bomb.spawned);
        // The delivered bomb goes back to the pool, and a new bomb then appears.
        Assert.NotNull(WaitForBomb());
    }

    [Fact]
    public void APrimedBombDeliveredAheadOfAnUnprimedOneScoresOnceAndLeavesTheCarriedList()
    {
        Play.StartStill(MatchSettings.GameMode.Colabomb);
        var bomb = WaitForBomb();
        var sloth = Play.At(0, bomb.transform.position.x, bomb.transform.position.y);
        Play.Place(sloth, 0, 2.5f);
        // The first bomb is primed once shakeTimeNeeded plus half a second has passed.
        Play.Seconds(bomb.shakeTimeNeeded + 0.5f);
        var second = Play.Spawn<ColaBombComponent>(Game.Assets.ColaBomb, 0, 2.5f);
        Play.Frames(2);
        // The second bomb is spawned on the sloth, so the sloth now carries two bombs.
        Assert.Same(sloth.MyColaCollector, second.currentOwner);

        Vector3 rival = Play.Spawner(1).myPizzaGoal.transform.position;
        Play.Place(sloth, rival.x, rival.y);
        Play.Frames(5);
        Assert.Equal(1, Play.Spawner(0).myBombPoints);
        // Only the primed bomb scores and leaves the collector, and the unprimed one stays
        // carried.
        Assert.Equal(1, sloth.MyColaCollector.GetNumObjects());
    }

    [Fact]
    public void ADroppedBombKeepsItsShakeTimeAndStaysPrimedUntilRespawned()
    {
        Play.StartStill(MatchSettings.GameMode.Colabomb);
        var bomb = WaitForBomb();
        var sloth = Play.At(0, bomb.transform.position.x, bomb.transform.position.y);
        Play.Seconds(2f);
        // A death with no killer drops the bomb after two seconds of carrying.
        sloth.PlayDeathAnimation(null, "RainbowDeath");
        Play.Frames(2);
        Assert.Equal(ColaBombComponent.ColaBombState.IDLE, bomb.CurrentState);
        // The dropped bomb goes IDLE but keeps its roughly two seconds of shakeTime.
        Assert.InRange(bomb.shakeTime, 1.9f, 2.1f);
        Assert.Null(bomb.currentOwner);
    }
}

public class NukeTests
{
    [Fact]
    public void TheNukeCountsDownWarnsThenBlowsKillingInRangeAndHalvingScores()
    {
        // The timer option is set to 12 before the level loads, so the countdown starts from 12.
        Play.StartStill(MatchSettings.GameMode.SliceHunt, bots: 2, beforeLevel: () => Play.Option(GameModeOptions.MatchOptions.NUKETIMER).CurrentValue = 12);
        var nuke = Object.FindObjectOfType<Nuke>();
        var text = nuke.GetComponentInChildren<Text>();
        // The near sloth is close to the nuke at (2, 2.5), and the far one is in a corner at
        // (-10.5, -6.5).
        var near = Play.At(0, 2, 2.5f);
        var far = Play.At(1, -10.5f, -6.5f);
        Play.Spawner(0).AddPizza(7);
        Play.Spawner(0).myBombPoints = 5;
        Play.Spawner(1).AddPizza(1);
        Play.Frames(1);
        // The text still shows the value from before this frame's decrement. For example, a timer
        // of 11.98 with a delta of 0.0167 shows ceil(11.9967), which is "12".
        Assert.Equal(Mathf.CeilToInt(nuke.GetTimer() + Time.deltaTime).ToString(), text.text);
        Assert.False(nuke.IsWarning);

        Play.RunUntil(() => nuke.IsWarning, 12f);
        // Warning starts as the timer crosses 10: the text turns red, the disarm prompt shows and
        // the NukeWarning sound plays.
        Assert.InRange(nuke.GetTimer(), 9.9f, 10f);
        Assert.Equal(Color.red, text.color);
        Assert.True(nuke.transform.Find("DisarmPrompt").gameObject.activeSelf);
        Assert.Contains(DarkTonic.MasterAudio.MasterAudio.Playing, s => s.Group == "NukeWarning");

        Play.RunUntil(() => nuke.GetTimer() <= 0f, 11f);
        Assert.False(nuke.IsWarning);
        Play.Frames(3);
        Assert.False(near.IsAlive());
        Assert.True(far.IsAlive());
        // The blast kills the near sloth but credits no kill to any player.
        Assert.Equal(0, Play.Spawner(0).myKills + Play.Spawner(1).myKills);
        Play.Seconds(0.2f);
        // After the blast, scores are halved and rounded in the holder's favour. Slices of 7 lose
        // 3 and keep 4, while SlicesCollected stays at 7. Bomb points of 5 drop to 3, and a single
        // slice stays at 1.
        Assert.Equal(4, Play.Spawner(0).myTeamInfo.Slices);
        Assert.Equal(3, Play.Spawner(0).myTeamInfo.SlicesNuked);
        Assert.Equal(7, Play.Spawner(0).myTeamInfo.SlicesCollected);
        Assert.Equal(3, Play.Spawner(0).myBombPoints);
        Assert.Equal(1, Play.Spawner(1).myTeamInfo.Slices);
        Assert.Equal("---", text.text);

        nuke.ResetTimer();
        // ResetTimer leaves the timer at zero or below. Ten seconds later the countdown has
        // restarted near 12 and shows a number again.
        Assert.True(nuke.GetTimer() <= 0f);
        Play.Seconds(10f);
        Assert.InRange(nuke.GetTimer(), 11.5f, 12f);
        Assert.NotEqual("---", text.text);
    }

    [Fact]
    public void WithTheNukeOffTheNukeRemovesItself()
    {
        Play.StartStill(MatchSettings.GameMode.SlothHunt, bots: 2, beforeLevel: () => Play.Option(GameModeOptions.MatchOptions.NUKETIMER).On = false);
        // With the timer option off, no Nuke is left in the scene.
        Assert.Null(Object.FindObjectOfType<Nuke>());
    }
}
