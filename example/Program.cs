// The start: sets the engine up, loads the first scene, then does what the menus would (mode, four
// bot players with difficulty and hat, start the match, load the level), runs frames until the
// score screen shows or the time limit passes, and prints what happened and the result.
//
//   dotnet run --project example -- [mode] [--seconds N] [--seed N]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        var mode = MatchSettings.GameMode.SliceHunt;
        float seconds = 600f;
        int seed = 1;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--seconds" && i + 1 < args.Length) seconds = float.Parse(args[++i]);
            else if (args[i] == "--seed" && i + 1 < args.Length) seed = int.Parse(args[++i]);
            else if (!Enum.TryParse(args[i], true, out mode))
            {
                Console.Error.WriteLine("usage: Example [" + string.Join("|", Enum.GetNames(typeof(MatchSettings.GameMode))) + "] [--seconds N] [--seed N]");
                return 2;
            }
        }

        Debug.Output = TextWriter.Null;
        Console.WriteLine("Mode " + mode + ", seed " + seed + ", up to " + seconds + " s");
        Match match = Match.Start(mode, seed);
        var log = new EventLog(match);
        while (!match.ScoreScreenShown && Time.time < seconds)
        {
            Engine.Step(0.02f);
            log.Frame();
        }
        log.PrintResult();
        return match.ScoreScreenShown ? 0 : 1;
    }
}

/// <summary>One match as the menus would start it: four bots, one per team, in the given mode.</summary>
public class Match
{
    public static readonly PlayerSpawner.SlowbotDifficulty[] Difficulties =
        { PlayerSpawner.SlowbotDifficulty.Easy, PlayerSpawner.SlowbotDifficulty.Normal, PlayerSpawner.SlowbotDifficulty.Hard, PlayerSpawner.SlowbotDifficulty.Normal };

    public BattleSlothsMain Main { get { return BattleSlothsMain.Instance; } }

    public bool ScoreScreenShown { get { return GameObject.Find(Game.Assets.ScoreScreenUI.name + "(Clone)") != null; } }

    /// <summary>Sets up, loads the first scene, picks the mode and bot players and loads the level.</summary>
    public static Match Start(MatchSettings.GameMode mode, int seed, int bots = 4)
    {
        Game.Setup(seed);
        Engine.LoadScene(Game.MainScene);
        Engine.Step();
        MatchSettings.Instance.CurrentGameMode = mode;
        var main = BattleSlothsMain.Instance;
        for (int i = 0; i < bots; i++)
        {
            PlayerSpawner s = main.myPlayerSpawners[i];
            s.isSlowBot = true;
            s.difficulty = Difficulties[i];
            s.myHatIndex = i;
        }
        main.SetState(BattleSlothsMain.BSGameState.PLAYERS);
        Engine.Step();
        main.StartMatch();
        main.LoadLevel(main.ffaLevelNames[0]);
        return new Match();
    }
}

/// <summary>Prints what changes in the players' scores, and the nuke, frame by frame.</summary>
public class EventLog
{
    readonly Match _match;
    readonly Dictionary<PlayerSpawner, int[]> _last = new Dictionary<PlayerSpawner, int[]>();
    bool _nukeWarning;
    float _nukeTimer;
    bool _over;

    public EventLog(Match match) { _match = match; }

    static int[] Counters(PlayerSpawner p) { return new[] { p.myKills, p.myDeaths, p.myPizzaCollected, p.myBombPoints }; }

    static string Who(PlayerSpawner p) { return p.myPlayer + " (" + Game.TeamNames[(int)p.myTeam] + ", " + p.difficulty + ")"; }

    void Say(string text) { Console.WriteLine("[" + Time.time.ToString("F2").PadLeft(7) + "] " + text); }

    public void Frame()
    {
        foreach (PlayerSpawner p in _match.Main.myPlayerSpawners)
        {
            int[] now = Counters(p);
            if (_last.TryGetValue(p, out var before))
            {
                if (now[0] > before[0]) Say(Who(p) + " made a kill (" + now[0] + ")");
                if (now[1] > before[1]) Say(Who(p) + " died (" + now[1] + ")");
                if (now[2] > before[2]) Say(Who(p) + " delivered " + (now[2] - before[2]) + " slice(s)");
                if (now[3] > before[3]) Say(Who(p) + " scored a bomb point (" + now[3] + ")");
                if (now[3] < before[3]) Say(Who(p) + " bomb points nuked to " + now[3]);
            }
            _last[p] = now;
        }
        Nuke nuke = UnityEngine.Object.FindObjectOfType<Nuke>();
        if (nuke != null)
        {
            if (nuke.IsWarning && !_nukeWarning) Say("Nuke warning");
            if (nuke.GetTimer() <= 0 && _nukeTimer > 0) Say("Nuke detonated");
            else if (nuke.GetTimer() > _nukeTimer + 1f && _nukeTimer > 0) Say("Nuke reset");
            _nukeWarning = nuke.IsWarning;
            _nukeTimer = nuke.GetTimer();
        }
        if (_match.Main.IsMatchOver() && !_over)
        {
            _over = true;
            Say("Match over");
        }
    }

    public void PrintResult()
    {
        var main = _match.Main;
        Console.WriteLine();
        Console.WriteLine(_match.ScoreScreenShown ? "Score screen shown at " + Time.time.ToString("F2") + " s" : "Time limit reached at " + Time.time.ToString("F2") + " s");
        Console.WriteLine("player  team    kills deaths slices bombs");
        foreach (PlayerSpawner p in main.myPlayerSpawners.Where(s => s.IsPlaying()))
            Console.WriteLine(p.myPlayer.ToString().PadRight(8) + Game.TeamNames[(int)p.myTeam].PadRight(8) + p.myKills.ToString().PadLeft(5) + p.myDeaths.ToString().PadLeft(7) + p.myPizzaCollected.ToString().PadLeft(7) + p.myBombPoints.ToString().PadLeft(6));
        Console.WriteLine("team    kills lives slices bombs");
        foreach (BSTeam team in main.GetActiveTeams())
            Console.WriteLine(Game.TeamNames[(int)team].PadRight(8) + main.GetTeamKills(team).ToString().PadLeft(5) + main.GetTeamLives(team).ToString().PadLeft(6) + main.GetTeamSlices(team).ToString().PadLeft(7) + main.GetTeamBombPoints(team).ToString().PadLeft(6));
        Console.WriteLine("Winner: " + main.GetWinningTeamString());
        if (Engine.Exceptions.Count > 0) Console.WriteLine("Script exceptions: " + Engine.Exceptions.Count);
    }
}
