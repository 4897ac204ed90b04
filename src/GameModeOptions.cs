using System.Collections.Generic;

/// <summary>
/// The match options of one game mode. A mode without an option gives null for it.
/// </summary>
public class GameModeOptions {
    public enum MatchOptions {
        STOCK,
        KILLS,
        COLABOMBPOINTS,
        TARGETSLICES,
        NUKETIMER,
        // Seconds from the match going active until it times out.
        TIMELIMIT
    }

    private readonly List<MatchOptionHelper> _options = new List<MatchOptionHelper>();

    public GameModeOptions(params MatchOptionHelper[] options) {
        _options.AddRange(options);
    }

    public MatchOptionHelper GetOption(MatchOptions option) {
        foreach (MatchOptionHelper helper in _options) {
            if (helper.Option == option) {
                return helper;
            }
        }
        return null;
    }

    /// <summary>
    /// The default option set of every mode, indexed by MatchSettings.GameMode. Slice hunt has no
    /// target rule of its own, so it sets no slice target: it ends on its time limit like the timed
    /// modes, the team with the most slices winning.
    /// </summary>
    public static GameModeOptions[] CreateDefaults() {
        return new GameModeOptions[] {
            // SliceHunt
            new GameModeOptions(Option(MatchOptions.NUKETIMER, 60), Option(MatchOptions.TIMELIMIT, 180)),
            // TimedSliceHunt
            new GameModeOptions(Option(MatchOptions.NUKETIMER, 60), Option(MatchOptions.TIMELIMIT, 120)),
            // Goldenslice
            new GameModeOptions(Option(MatchOptions.TARGETSLICES, 5), Option(MatchOptions.NUKETIMER, 60)),
            // TimedGoldenSlice
            new GameModeOptions(Option(MatchOptions.TARGETSLICES, 5), Option(MatchOptions.NUKETIMER, 60), Option(MatchOptions.TIMELIMIT, 120)),
            // Colabomb
            new GameModeOptions(Option(MatchOptions.COLABOMBPOINTS, 2), Option(MatchOptions.NUKETIMER, 60)),
            // SlothHunt
            new GameModeOptions(Option(MatchOptions.KILLS, 10), Option(MatchOptions.NUKETIMER, 60)),
            // TimedSlothHunt
            new GameModeOptions(Option(MatchOptions.NUKETIMER, 60), Option(MatchOptions.TIMELIMIT, 120)),
            // LastSlothStanding
            new GameModeOptions(Option(MatchOptions.STOCK, 3), Option(MatchOptions.NUKETIMER, 60))
        };
    }

    private static MatchOptionHelper Option(MatchOptions option, int value) {
        return new MatchOptionHelper(option, true, value);
    }
}
