using UnityEngine;

/// <summary>
/// Persistent singleton that holds the chosen game mode, every mode's match options and the state
/// of the match in the current level: a level's kickoff counts down, then the match is active
/// until BattleSlothsMain reports it over.
/// </summary>
public class MatchSettings : MonoBehaviour {
    // Slice modes come first: GameModeSliceHunt applies its slice rules to every mode up to
    // Colabomb.
    public enum GameMode {
        SliceHunt = 0,
        TimedSliceHunt = 1,
        Goldenslice = 2,
        TimedGoldenSlice = 3,
        Colabomb = 4,
        SlothHunt = 5,
        TimedSlothHunt = 6,
        LastSlothStanding = 7
    }

    public enum MatchState {
        Inactive,
        Kickoff,
        Active,
        Over
    }

    public static MatchSettings Instance;

    public GameMode CurrentGameMode;
    public MatchState CurrentMatchState = MatchState.Inactive;
    // Seconds between StartMatchKickoff and the match going active.
    public float kickoffTime = 3.0f;

    private GameModeOptions[] _modeOptions;
    private float _kickoffEndTime;
    private float _activeStartTime;

    void Awake() {
        if (Instance != null) {
            DestroyImmediate(this.gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(this);
        _modeOptions = GameModeOptions.CreateDefaults();
    }

    void Update() {
        if (CurrentMatchState == MatchState.Kickoff && Time.time >= _kickoffEndTime) {
            CurrentMatchState = MatchState.Active;
            _activeStartTime = Time.time;
        } else if (CurrentMatchState == MatchState.Active && BattleSlothsMain.Instance.IsMatchOver()) {
            CurrentMatchState = MatchState.Over;
        }
    }

    public void StartMatchKickoff() {
        CurrentMatchState = MatchState.Kickoff;
        _kickoffEndTime = Time.time + kickoffTime;
    }

    /// <summary>
    /// The current mode's option, or null when the mode has none.
    /// </summary>
    public MatchOptionHelper GetModeMatchOptionHelper(GameModeOptions.MatchOptions option) {
        return _modeOptions[(int)CurrentGameMode].GetOption(option);
    }

    public bool GetMatchActive() {
        return CurrentMatchState == MatchState.Active;
    }

    /// <summary>
    /// True once a mode with the time limit on has run that many seconds since the match went
    /// active.
    /// </summary>
    public bool MatchTimeOver() {
        MatchOptionHelper timeLimit = GetModeMatchOptionHelper(GameModeOptions.MatchOptions.TIMELIMIT);
        if (timeLimit == null || !timeLimit.On) {
            return false;
        }
        if (CurrentMatchState != MatchState.Active && CurrentMatchState != MatchState.Over) {
            return false;
        }
        return Time.time - _activeStartTime >= timeLimit.CurrentValue;
    }

    public bool IsNukeOn() {
        MatchOptionHelper nukeTimer = GetModeMatchOptionHelper(GameModeOptions.MatchOptions.NUKETIMER);
        return nukeTimer != null && nukeTimer.On;
    }
}
