/*
 * Tests for startup, level and menu loading, saved audio options and controller assignment. Each
 * test first calls Play.LoadMain or Play.Start and then drives time forward itself with
 * Engine.Step or Play.Frames. Startup tests check that the main object, the match settings and the
 * controller manager persist as single instances across scene loads. Controller tests follow a
 * Rewired pad, or a keyboard and mouse, as it passes from the system player to player index 3 and
 * back.
 */
using System.IO;
using System.Reflection;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class StartupTests
{
    [Fact]
    public void LevelLoadKeepsTheSingletonsAndCoversTheLoadWithTheLoadingScreen()
    {
        Play.LoadMain();
        var main = BattleSlothsMain.Instance;
        var settings = MatchSettings.Instance;
        // The loading screen is already active before any frame runs, and one Step is enough to
        // finish the load and hide it again.
        main.LoadLevel(Game.LevelScene);
        Assert.True(main.loadingScreen.activeSelf);
        Engine.Step();
        GameObject firstLevel = GameObject.Find("Level");
        Assert.NotNull(firstLevel);
        Assert.False(main.loadingScreen.activeSelf);

        main.LoadLevel(Game.LevelScene);
        Engine.Step();
        // Unity's overloaded == reports a destroyed object as null, so this shows that reloading
        // the level replaced the first Level object.
        Assert.True(firstLevel == null);
        Assert.NotNull(GameObject.Find("Level"));
        Assert.Same(main, BattleSlothsMain.Instance);
        Assert.True(main != null && settings != null && SystemControllerManager.Instance != null);
    }

    [Fact]
    public void ASecondCopyOfTheFirstSceneLeavesTheFirstSingletons()
    {
        Play.LoadMain();
        var main = BattleSlothsMain.Instance;
        var settings = MatchSettings.Instance;
        // Loading the main scene a second time creates duplicate singletons; the asserts expect
        // those duplicates to be gone and exactly four spawners to exist.
        Engine.LoadScene(Game.MainScene);
        Engine.Step();
        Assert.Same(main, BattleSlothsMain.Instance);
        Assert.Same(settings, MatchSettings.Instance);
        Assert.Single(Object.FindObjectsOfType<BattleSlothsMain>());
        Assert.Single(Object.FindObjectsOfType<MatchSettings>());
        Assert.Equal(4, Object.FindObjectsOfType<PlayerSpawner>().Length);
    }

    /// <summary>
    /// Reads the private _masterMixer field through reflection, so renaming that field makes
    /// GetField return null and the call throws.
    /// </summary>
    static AudioMixer Mixer()
    {
        return (AudioMixer)typeof(BattleSlothsMain).GetField("_masterMixer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(BattleSlothsMain.Instance);
    }

    [Fact]
    public void SavedOptionsSetTheMixerLevelsAndDefaultsApplyWithoutThem()
    {
        // Points the persistent data path at a temp folder so the written options file is the one
        // the game reads.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "arena-game-options-test");
        Directory.CreateDirectory(Application.persistentDataPath);
        string file = Path.Combine(Application.persistentDataPath, SaveLoad.FileName);
        File.WriteAllText(file, "{\"MusicVolume\": -12, \"SFXVolume\": -3.5}");
        Play.LoadMain();
        // GetFloat returns false when the mixer has no exposed parameter by that name, so these
        // asserts also check that musicVol and sfxVol exist.
        Assert.True(Mixer().GetFloat("musicVol", out float music));
        Assert.True(Mixer().GetFloat("sfxVol", out float sfx));
        Assert.Equal(-12f, music);
        Assert.Equal(-3.5f, sfx);

        // With the file gone, the next load must fall back to the default of 0 for the music
        // volume.
        File.Delete(file);
        Play.LoadMain();
        Mixer().GetFloat("musicVol", out music);
        Assert.Equal(0f, music);
    }

    [Fact]
    public void LoadMenuOpensTheMenuOfItsEnumAndReplacesTheLastOne()
    {
        Play.LoadMain();
        BattleSlothsMain.Instance.LoadMenu(BattleSlothsMain.BSGameMenu.Credits);
        Engine.Step();
        GameObject credits = GameObject.Find("Credits(Clone)");
        Assert.NotNull(credits);
        // SetMenu only records Options; LoadMainMenu then opens it and destroys the open Credits
        // clone.
        BattleSlothsMain.Instance.SetMenu(BattleSlothsMain.BSGameMenu.Options);
        BattleSlothsMain.Instance.LoadMainMenu();
        Engine.Step();
        Assert.True(credits == null);
        Assert.NotNull(GameObject.Find("Options(Clone)"));
    }
}

public class ControllerTests
{
    /// <summary>
    /// A pad that has not joined any player stays assigned to Rewired's system player.
    /// </summary>
    static bool SystemOwns(Controller c) { return ReInput.players.SystemPlayer.controllers.ContainsController(c); }

    /// <summary>
    /// Holds the button for two frames and releases it for two frames, so the press and the release
    /// each happen on their own frames.
    /// </summary>
    static void Press(Joystick pad, int element)
    {
        pad.SetElement(element, 1f);
        Play.Frames(2);
        pad.SetElement(element, 0f);
        Play.Frames(2);
    }

    [Fact]
    public void APadJoinsTheNextOpenPlayerInARunningMatchAndEjectGivesItBack()
    {
        // With three bots, player index 3 is the slot the pad is expected to take.
        Play.Start(MatchSettings.GameMode.SlothHunt, bots: 3);
        Joystick pad = ReInput.ConnectJoystick();
        Assert.True(SystemOwns(pad));

        Press(pad, Game.Pad.Start);
        Player four = ReInput.players.GetPlayer(3);
        Assert.True(four.controllers.ContainsController(pad));
        Assert.False(SystemOwns(pad));
        Assert.True(Play.Spawner(3).Connected);
        Play.RunUntil(() => Play.Spawner(3).myState == PlayerSpawner.SpawnerState.Spawned);
        Assert.False(Play.Spawner(3).isSlowBot);

        // Eject hands the pad back to the system player and sets the spawner to Inactive.
        Play.Spawner(3).Eject();
        Assert.True(SystemOwns(pad));
        Assert.False(four.controllers.ContainsController(pad));
        Assert.Equal(PlayerSpawner.SpawnerState.Inactive, Play.Spawner(3).myState);
    }

    [Fact]
    public void AnUnpluggedPadReturnsToItsPlayerWhenPluggedBackIn()
    {
        Play.Start(MatchSettings.GameMode.SlothHunt, bots: 3);
        Joystick pad = ReInput.ConnectJoystick();
        Press(pad, Game.Pad.Start);
        Player four = ReInput.players.GetPlayer(3);

        // While the pad is unplugged, neither player 4 nor the system player holds it; plugging it
        // back in gives it to player 4 again.
        ReInput.DisconnectJoystick(pad);
        Assert.Equal(0, four.controllers.joystickCount);
        Assert.False(SystemOwns(pad));

        ReInput.ConnectJoystick(pad);
        Assert.True(four.controllers.ContainsController(pad));
        Assert.False(SystemOwns(pad));
    }

    [Fact]
    public void KeyboardAndMouseJoinTogetherWithTheirMapsEnabledAndEjectDisablesThem()
    {
        Play.Start(MatchSettings.GameMode.SlothHunt, bots: 3);
        // PressJoinKey returns the keyboard, and the mouse is expected to join the same player
        // with every map enabled.
        var keyboard = Play.PressJoinKey();

        Player four = ReInput.players.GetPlayer(3);
        Assert.True(four.controllers.hasMouse);
        Assert.True(four.controllers.ContainsController(keyboard));
        foreach (var map in four.controllers.maps.GetAllMaps()) Assert.True(map.enabled);
        Play.RunUntil(() => Play.Spawner(3).IsAlive());
        // Once the slot is taken, a newly connected pad stays with the system player.
        Assert.True(SystemOwns(ReInput.ConnectJoystick()));

        Play.Spawner(3).Eject();
        Assert.False(four.controllers.hasMouse);
        Assert.True(SystemOwns(keyboard) && SystemOwns(ReInput.controllers.Mouse));
    }

    [Fact]
    public void NoPlayerJoinsInLastSlothStanding()
    {
        Play.Start(MatchSettings.GameMode.LastSlothStanding, bots: 3);
        Joystick pad = ReInput.ConnectJoystick();
        // In LastSlothStanding, pressing Start does not take the pad away from the system player.
        Press(pad, Game.Pad.Start);
        Assert.True(SystemOwns(pad));
        Assert.Equal(0, ReInput.players.GetPlayer(3).controllers.joystickCount);
    }

    [Fact]
    public void ButtonUpHelpersSeeAReleaseByAPlayerOrTheSystem()
    {
        Play.Start(MatchSettings.GameMode.SlothHunt, bots: 3);
        Joystick pad = ReInput.ConnectJoystick();
        pad.SetElement(Game.Pad.A, 1f);
        Play.Frames(1);
        // The A release happens on a pad the system player owns, so only the system and master
        // checks see it, and only for one Step.
        pad.SetElement(Game.Pad.A, 0f);
        Engine.Step();
        Assert.True(BSUI.SystemButtonUp(BSUI.Accept));
        Assert.False(BSUI.ActivePlayersButtonUp(BSUI.Accept));
        Assert.True(BSUI.MasterAllButtonUp(BSUI.Accept));
        Engine.Step();
        Assert.False(BSUI.MasterAllButtonUp(BSUI.Accept));
    }
}
