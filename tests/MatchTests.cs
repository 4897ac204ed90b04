/*
 * Checks match flow in timed and untimed modes: end conditions and winners, the end sequence and
 * score screen, goal displays and team totals, rematch, the camera, hats, level validation and two
 * UI helpers. EndBy starts a two-bot match in a given mode, applies a score to player One and runs
 * two frames. AssertRedWon then checks the winner, the winner's name and that the match is
 * inactive. Many tests set match options in beforeLevel so they apply to the match being started.
 * Several tests start a new match partway through, and every later step then uses that match's
 * spawners.
 */
using System;
using System.Linq;
using Rotorz.Demos.HatGuyDemo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Mode = MatchSettings.GameMode;
using Opt = GameModeOptions.MatchOptions;

public class MatchEndTests
{
    /// <summary>Starts a two-bot match in the mode, scores for player One as the mode counts, and runs two frames.</summary>
    static void EndBy(Mode mode, Action<PlayerSpawner> score, Action beforeLevel = null)
    {
        Play.StartStill(mode, bots: 2, beforeLevel: beforeLevel);
        // The match must not be over before scoring, so any end seen later is caused by the score
        // applied.
        Assert.False(Play.Main.IsMatchOver());
        score(Play.Spawner(0));
        Play.Frames(2);
    }

    static void AssertRedWon()
    {
        Assert.True(Play.Main.IsMatchOver());
        Assert.Equal(BSTeam.TeamRed, Play.Main.GetWinningTeam());
        Assert.Equal("Red", Play.Main.GetWinningTeamString());
        Assert.False(MatchSettings.Instance.GetMatchActive());
    }

    [Fact]
    public void EachModeEndsWhenATeamReachesItsTarget()
    {
        // In SlothHunt the kill target is set to 3, and three kills end it. In both golden-slice
        // modes, five slices end it.
        EndBy(Mode.SlothHunt, p => p.AddKill(3), () => Play.Option(Opt.KILLS).CurrentValue = 3);
        AssertRedWon();

        EndBy(Mode.Goldenslice, p => p.AddPizza(5));
        AssertRedWon();
        EndBy(Mode.TimedGoldenSlice, p => p.AddPizza(5));
        AssertRedWon();

        // In Colabomb one bomb point is not enough. Moving spawner 1 to red and adding its point
        // brings red to 2 and ends the match.
        EndBy(Mode.Colabomb, p => { p.AddBombPoint(); });
        Assert.False(Play.Main.IsMatchOver());
        Play.Spawner(1).myTeam = BSTeam.TeamRed;
        Play.Spawner(1).AddBombPoint();
        Play.Frames(2);
        Assert.Equal(2, Play.Main.GetTeamInfo(BSTeam.TeamRed).BombPoints);
        AssertRedWon();

        EndBy(Mode.LastSlothStanding, p => { });
        Assert.False(Play.Main.IsMatchOver());
        // Each pass waits for spawner 1's sloth to be alive, readies it and kills it. After three
        // deaths only red remains.
        for (int i = 0; i < 3; i++)
        {
            Play.RunUntil(() => Play.Spawner(1).IsAlive());
            Play.Ready(Play.Sloth(1));
            Play.Sloth(1).PlayDeathAnimation(null, "RainbowDeath");
        }
        Play.Frames(2);
        AssertRedWon();
        Assert.Equal(BSTeam.TeamRed, Play.Main.GetLastTeamStanding());
        Assert.Same(Play.Spawner(0), Play.Main.GetLastSlothStanding());
    }

    [Fact]
    public void TimedModesEndOnTheirTimeLimitWithTheMostSlicesOrKills()
    {
        Action shortLimit = () => Play.Option(Opt.TIMELIMIT).CurrentValue = 5;
        // In TimedSliceHunt red has 1 slice and no kills against the other player's 4 kills. Red
        // must win at the 5-second limit, so slices decide this mode.
        EndBy(Mode.TimedSliceHunt, p => { p.AddPizza(1); p.AddKill(0); Play.Spawner(1).AddKill(4); }, shortLimit);
        Assert.False(Play.Main.IsMatchOver());
        Play.Seconds(5f);
        AssertRedWon();

        // In TimedSlothHunt red's 2 kills must beat the other player's 3 slices, so kills decide
        // this mode.
        EndBy(Mode.TimedSlothHunt, p => { p.AddKill(2); Play.Spawner(1).AddPizza(3); }, shortLimit);
        Play.Seconds(5f);
        AssertRedWon();

        // In SliceHunt 12 slices do not end the match early. It must run until the time limit.
        EndBy(Mode.SliceHunt, p => p.AddPizza(12), shortLimit);
        Assert.False(Play.Main.IsMatchOver());
        Play.Seconds(5f);
        AssertRedWon();

        // With no score at all, a timed match still ends, with "No One" as the winner.
        EndBy(Mode.TimedSlothHunt, p => { }, shortLimit);
        Play.Seconds(5f);
        Assert.True(Play.Main.IsMatchOver());
        Assert.Equal("No One", Play.Main.GetWinningTeamString());

        // An untimed SlothHunt with a kill target of 100 is still running after 20 seconds.
        EndBy(Mode.SlothHunt, p => { }, () => Play.Option(Opt.KILLS).CurrentValue = 100);
        Play.Seconds(20f);
        Assert.False(Play.Main.IsMatchOver());
    }

    [Fact]
    public void TheEndShowsItsUiDancesFramesTheWinnersThenShowsTheScoreScreen()
    {
        EndBy(Mode.SlothHunt, p => p.AddKill(10));
        var winner = Play.Sloth(0);
        var loser = Play.Sloth(1);
        Assert.NotNull(GameObject.Find("MatchEndUI(Clone)"));
        // By 1.2 seconds the HUD is gone. The winner dances without a weapon and wears
        // WinnerImage, is invulnerable and cannot take input. The loser plays Sad.
        Play.Seconds(1.2f);
        Assert.Null(GameObject.Find("GameHud(Clone)"));
        Assert.Contains("WinDance", winner.GetComponent<Animator>().triggers);
        Assert.Contains("Sad", loser.GetComponent<Animator>().triggers);
        Assert.Null(winner.GetComponent<WeaponUser>().myWeapon);
        Assert.True(winner.transform.Find("WinnerImage").gameObject.activeSelf);
        Assert.False(loser.transform.Find("WinnerImage").gameObject.activeSelf);
        Assert.True(winner.myIsInvulnerable);
        Assert.False(winner.InputEnabled);

        // About 5.2 seconds in, the camera must be within 1 unit of the winner, with a size of 4
        // to 5.
        Play.Seconds(4f);
        Vector3 cam = Camera.main.transform.position;
        Assert.True(Vector2.Distance(cam, winner.transform.position) < 1f);
        Assert.InRange(Camera.main.orthographicSize, 4f, 5f);

        // By about 10.7 seconds the end UI and the level are gone, and the score screen is
        // showing.
        Play.Seconds(5.5f);
        Assert.NotNull(GameObject.Find("ScoreScreen(Clone)"));
        Assert.Null(GameObject.Find("MatchEndUI(Clone)"));
        Assert.Null(GameObject.Find("Level"));
    }
}

public class ScoreTests
{
    [Fact]
    public void TheGoalShowsTheScoreItsMeterAndAnimatesANukeLoss()
    {
        Play.StartStill(Mode.Goldenslice, bots: 2);
        var goal = Play.Spawner(0).myPizzaGoal.GetComponent<PizzaGoal>();
        var score = goal.transform.Find("Score").GetComponent<Text>();
        var meter = goal.GetComponent<SpriteRenderer>().material;
        Play.Spawner(0).AddPizza(4);
        Play.Frames(1);
        Assert.Equal("4", score.text);
        // In Goldenslice, 4 slices must give a meter of 0.8, and 2 slices later give 0.4, so five
        // slices fill the meter. The meter takes the red team's colour.
        Assert.Equal(0.8f, meter.GetFloat("_Slices"), 3);
        Assert.Equal(Play.Main.GetTeamInfo(BSTeam.TeamRed).TeamColor, meter.GetColor("_Color"));

        // A nuke shows the popup "NUKED -2PTS" and turns the score red. The score then counts down
        // one point at a time: 3 after 1 second and 2 by 4.5 seconds, when it turns white again.
        Play.Main.NukeScores();
        Play.Frames(1);
        var popup = goal.transform.Find("GotPoints");
        Assert.Equal("NUKED -2PTS", popup.GetComponentInChildren<Text>().text);
        Assert.Equal(Color.red, score.color);
        Play.Seconds(1f);
        Assert.Equal("3", score.text);
        Play.Seconds(3.5f);
        Assert.Equal("2", score.text);
        Assert.Equal(Color.white, score.color);
        Assert.Equal(0.4f, meter.GetFloat("_Slices"), 3);
    }

    [Fact]
    public void TheGoalMeterShowsLivesInLastSlothStandingAndKillsInSlothHuntButNothingInSliceHunt()
    {
        Play.StartStill(Mode.SliceHunt, bots: 2);
        var sliceGoal = Play.Spawner(0).myPizzaGoal.GetComponent<PizzaGoal>();
        Play.Spawner(0).AddPizza(6);
        Play.Frames(1);
        Assert.Equal("6", sliceGoal.transform.Find("Score").GetComponent<Text>().text);
        // In SliceHunt the text shows 6 slices, but the meter must read full.
        Assert.Equal(1f, sliceGoal.GetComponent<SpriteRenderer>().material.GetFloat("_Slices"), 3);

        Play.StartStill(Mode.LastSlothStanding, bots: 2);
        var goal = Play.Spawner(0).myPizzaGoal.GetComponent<PizzaGoal>();
        Play.Frames(1);
        // In LastSlothStanding the goal shows 3 lives and a full meter.
        Assert.Equal("3", goal.transform.Find("Score").GetComponent<Text>().text);
        Assert.Equal(1f, goal.GetComponent<SpriteRenderer>().material.GetFloat("_Slices"), 3);

        Play.StartStill(Mode.SlothHunt, bots: 2);
        goal = Play.Spawner(1).myPizzaGoal.GetComponent<PizzaGoal>();
        Play.Spawner(1).AddKill(2);
        Play.Frames(1);
        // In SlothHunt, 2 kills must give a meter of 0.2.
        Assert.Equal("2", goal.transform.Find("Score").GetComponent<Text>().text);
        Assert.Equal(0.2f, goal.GetComponent<SpriteRenderer>().material.GetFloat("_Slices"), 3);
    }

    [Fact]
    public void TeamTotalsSumKillsLivesAndBombsButShareSlices()
    {
        Play.StartStill(Mode.LastSlothStanding, bots: 3);
        var main = Play.Main;
        // Moving spawner 1 to red puts two players on red, while spawner 2 stays on its own team,
        // which the active-team check expects to be green.
        Play.Spawner(1).myTeam = BSTeam.TeamRed;
        Play.Spawner(0).AddKill(2);
        Play.Spawner(1).AddKill(1);
        Play.Spawner(0).AddPizza(2);
        Play.Spawner(1).AddPizza(3);
        Play.Spawner(0).AddBombPoint();
        Play.Spawner(1).AddBombPoint();
        // Red's totals are kills 2 + 1 = 3, lives 3 + 3 = 6, slices 2 + 3 = 5 and bombs 1 + 1 = 2.
        Assert.Equal(3, main.GetTeamKills(BSTeam.TeamRed));
        Assert.Equal(6, main.GetTeamLives(BSTeam.TeamRed));
        Assert.Equal(5, main.GetTeamSlices(BSTeam.TeamRed));
        Assert.Equal(2, main.GetTeamBombPoints(BSTeam.TeamRed));
        Assert.Equal(0, main.GetTeamKills(BSTeam.TeamYellow));
        Assert.Equal(new[] { BSTeam.TeamRed, BSTeam.TeamGreen }, main.GetActiveTeams());
        // With two teams still alive, there is no last team and no last sloth.
        Assert.Equal(BSTeam.NoTeam, main.GetLastTeamStanding());
        Assert.Null(main.GetLastSlothStanding());

        // ResetAllScores clears slices and bomb points but must leave kills at 3.
        main.ResetAllScores();
        Assert.Equal(0, Play.Spawner(0).GetPizzaCollected());
        Assert.Equal(0, main.GetTeamBombPoints(BSTeam.TeamRed));
        Assert.Equal(3, main.GetTeamKills(BSTeam.TeamRed));
    }

    [Fact]
    public void ARematchClearsTheScoresReloadsTheLevelAndSpawnsEveryoneAgain()
    {
        Play.StartStill(Mode.LastSlothStanding, bots: 2);
        // Same three-death loop as the mode test, so the match ends with red the last team
        // standing.
        for (int i = 0; i < 3; i++)
        {
            Play.RunUntil(() => Play.Spawner(1).IsAlive());
            Play.Ready(Play.Sloth(1));
            Play.Sloth(1).PlayDeathAnimation(null, "RainbowDeath");
        }
        Play.Frames(2);
        Assert.True(Play.Main.IsMatchOver());
        GameObject level = GameObject.Find("Level");

        Play.Main.Rematch();
        // Rematch must reset deaths, lives and the winner flag at once. Two frames later the old
        // Level object is gone, and both sloths spawn again in an active match.
        Assert.Equal(0, Play.Spawner(1).myDeaths);
        Assert.Equal(3, Play.Spawner(1).myLivesRemaining);
        Assert.False(Play.Spawner(0).GetWinner());
        Play.Frames(2);
        // Unity's overloaded == treats a destroyed object as null. Assert.Null would see a
        // reference that is still non-null, which is why this uses ==.
        Assert.True(level == null);
        Assert.False(Play.Main.IsMatchOver());
        Play.RunUntil(() => Play.Spawner(0).IsAlive() && Play.Spawner(1).IsAlive(), 10f);
        Assert.True(MatchSettings.Instance.GetMatchActive());
    }
}

public class CameraTests
{
    [Fact]
    public void TheCameraFramesThePointsOfInterestWithinItsZoomLimitsAndShakes()
    {
        Play.StartStill(Mode.SlothHunt, bots: 2);
        Play.Seconds(3f);
        var cam = Camera.main;
        // With both sloths as points of interest, after 3 seconds the camera must sit near the
        // origin at z = -10, with a size of 6 to 7.5.
        Assert.True(Vector2.Distance(cam.transform.position, Vector2.zero) < 0.5f);
        Assert.Equal(-10f, cam.transform.position.z);
        Assert.InRange(cam.orthographicSize, 6f, 7.5f);

        // With nothing interesting, the camera must not move.
        foreach (var poi in PointOfInterest.ALL_POIS) poi.IsInteresting = false;
        Vector3 kept = cam.transform.position;
        Play.Frames(2);
        Assert.Equal(kept, cam.transform.position);
        // With only sloth 0 interesting, placed at (3, 2.5), after 8 seconds the camera must be
        // centred on it within 0.1, with a size of 4.
        Play.Sloth(0).GetComponent<PointOfInterest>().IsInteresting = true;
        Play.Place(Play.Sloth(0), 3, 2.5f);
        Play.Seconds(8f);
        Assert.True(Vector2.Distance(cam.transform.position, new Vector2(3, 2.5f)) < 0.1f);
        Assert.Equal(4f, cam.orthographicSize, 2);

        // The CamShake is added to the nuke's object and given one frame before Shake is called.
        // The camera must then sit somewhere else one second later.
        var shake = Object.FindObjectOfType<Nuke>().gameObject.AddComponent<CamShake>();
        Play.Frames(1);
        shake.Shake();
        Play.Frames(1);
        Vector3 shaken = cam.transform.position;
        Play.Seconds(1f);
        Assert.True(Vector2.Distance(shaken, cam.transform.position) > 0f);
    }
}

public class HatTests
{
    [Fact]
    public void ASpawnedSlothWearsItsSpawnersHatAndChangesItWithTheIndex()
    {
        Play.StartStill(Mode.SlothHunt, bots: 2);
        Play.Frames(2);
        Transform hatPoint = Play.Sloth(1).GetComponent<HatWearer>().myHatTransform;
        // Spawner 1's sloth first wears Hat1. Setting the index to 3 must show Hat3, and an index
        // of 9 must leave no hat active.
        Assert.Equal("Hat1(Clone)", hatPoint.GetChild(0).name);
        Play.Spawner(1).myHatIndex = 3;
        Play.Frames(2);
        Assert.Contains(Enumerable.Range(0, hatPoint.childCount), i => hatPoint.GetChild(i).name == "Hat3(Clone)" && hatPoint.GetChild(i).gameObject.activeSelf);
        Play.Spawner(1).myHatIndex = 9;
        Play.Frames(2);
        Assert.DoesNotContain(Enumerable.Range(0, hatPoint.childCount), i => hatPoint.GetChild(i).gameObject.activeSelf);
    }

    [Fact]
    public void TheCreditsSlothWearsARandomHatOnTheUiLayer()
    {
        Play.StartStill(Mode.SlothHunt, bots: 2);
        Play.Main.LoadMenu(BattleSlothsMain.BSGameMenu.Credits);
        Play.Frames(2);
        var wearer = GameObject.Find("Credits(Clone)").GetComponentInChildren<HatWearer>();
        var hat = wearer.myHatTransform.GetChild(0).GetComponent<SpriteRenderer>();
        Assert.StartsWith("Hat", hat.name);
        Assert.Equal("UI", hat.sortingLayerName);
        // The credits sloth's random hat index must lie in 0 to 3, and its hat must draw on the UI
        // sorting layer.
        Assert.InRange(wearer.mySlothHatIndex, 0, 3);
    }

    [Fact]
    public void EachCharacterSelectSlothWearsTheHatOfItsSpawner()
    {
        Play.LoadMain();
        // The spawners are given hats 3, 2, 1 and 0. Each MenuSloth number i + 1 must show exactly
        // the one active hat of spawner i.
        for (int i = 0; i < 4; i++) Play.Spawner(i).myHatIndex = 3 - i;
        Play.Main.LoadMenu(BattleSlothsMain.BSGameMenu.CharacterSelect);
        Play.Frames(3);
        var menu = GameObject.Find("CharacterSelect(Clone)");
        Func<int, Transform> hatPoint = i => menu.transform.Find("MenuSloth" + (i + 1)).GetComponent<HatWearer>().myHatTransform;
        Func<int, string[]> hats = i => Enumerable.Range(0, hatPoint(i).childCount).Select(c => hatPoint(i).GetChild(c))
            .Where(h => h.gameObject.activeSelf).Select(h => h.name).ToArray();
        for (int i = 0; i < 4; i++) Assert.Equal(new[] { "Hat" + (3 - i) + "(Clone)" }, hats(i));

        Play.Spawner(2).myHatIndex = 0;
        // Changing the index must update a menu sloth that is already showing. An index of 4
        // leaves sloth 4 bare, and spawner 1's hat stays as it was.
        Play.Spawner(3).myHatIndex = 4;
        Play.Frames(2);
        Assert.Equal(new[] { "Hat0(Clone)" }, hats(2));
        Assert.Empty(hats(3));
        Assert.Equal(new[] { "Hat2(Clone)" }, hats(1));
    }
}

public class LevelValidatorTests
{
    [Fact]
    public void TheExampleLevelPassesAndTheValidatorRemovesItself()
    {
        Play.StartStill(Mode.SlothHunt, bots: 2);
        Assert.Null(Object.FindObjectOfType<LevelValidator>());
    }

    [Fact]
    public void ALevelMissingItsPartsIsReported()
    {
        // The scene holds one goal for Player Two, two cameras and a validator with a Text child.
        // It has no main prefab, no spawners and no A* path object.
        Game.Setup(1);
        Engine.RegisterScene("Broken", () =>
        {
            var goal = new GameObject("Goal") { tag = "PizzaGoal" };
            goal.AddComponent<PizzaGoal>().player = BSPlayer.Two;
            new GameObject("Camera").AddComponent<Camera>();
            new GameObject("Camera2").AddComponent<Camera>();
            var v = new GameObject("Validator");
            var text = new GameObject("Text");
            text.transform.parent = v.transform;
            text.AddComponent<Text>();
            v.AddComponent<LevelValidator>();
        });
        Engine.LoadScene("Broken");
        Engine.Step();
        // One engine step must write every message after the "Level Validator Errors!!!" header.
        string errors = Object.FindObjectOfType<LevelValidator>().GetComponentInChildren<Text>().text;
        Assert.StartsWith("Level Validator Errors!!!\n", errors);
        foreach (string expected in new[]
        {
            "Please add BattleslothsMain Prefab", "Only 1 PizzaGoals, you need at least 2", "Did not find pizza goal for Player One",
            "Did not find pizza goal for Player Four", "No Weapon Spawners Found!", "No Golden Slice Spawners Found!",
            "No cola bomb Spawners Found!", "SlothCameraScript camera not Found!", "there are too many cameras!", "No AStarPath Found!!",
        })
            Assert.Contains(expected, errors);
        // The goal that does exist belongs to Player Two, so no message may name that player.
        Assert.DoesNotContain("Player Two", errors);
    }
}

public class UiHelperTests
{
    [Fact]
    public void AFocusTakerTakesTheSelectionBackWhenItIsCleared()
    {
        Play.StartStill(Mode.SlothHunt, bots: 2);
        Play.Main.LoadMenu(BattleSlothsMain.BSGameMenu.Options);
        Play.Frames(1);
        GameObject button = GameObject.Find("Options(Clone)").transform.Find("Button").gameObject;
        // The Options menu selects its Button. One frame after the selection is cleared, that
        // button must again be both the first selected object and the current one.
        Assert.Same(button, EventSystem.current.currentSelectedGameObject);
        EventSystem.current.SetSelectedGameObject(null);
        Play.Frames(1);
        Assert.Same(button, EventSystem.current.firstSelectedGameObject);
        Assert.Same(button, EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void TheHudTouchButtonSeesTouchesOnTheRightHalfOnly()
    {
        Play.StartStill(Mode.SlothHunt, bots: 2);
        var button = Object.FindObjectOfType<HatGuyTouchButton>();
        // A touch on the left quarter of the screen is ignored. A new touch on the right quarter
        // presses the button and sets isButtonDown for that frame.
        Input.touches.Add(new Touch { position = new Vector2(Screen.width * 0.25f, 10), phase = TouchPhase.Began });
        Play.Frames(1);
        Assert.False(button.isPressed);
        Input.touches.Add(new Touch { position = new Vector2(Screen.width * 0.75f, 10), phase = TouchPhase.Began });
        Play.Frames(1);
        Assert.True(button.isPressed && button.isButtonDown);
        // When the same touch turns Stationary, the button stays pressed but isButtonDown clears.
        // Once no touches remain, the button is released.
        Input.touches[1] = new Touch { position = new Vector2(Screen.width * 0.75f, 10), phase = TouchPhase.Stationary };
        Play.Frames(1);
        Assert.True(button.isPressed);
        Assert.False(button.isButtonDown);
        Input.touches.Clear();
        Play.Frames(1);
        Assert.False(button.isPressed);
    }
}
