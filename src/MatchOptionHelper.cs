/// <summary>
/// One match option of a game mode: whether it is switched on and its current value.
/// </summary>
public class MatchOptionHelper {
    public GameModeOptions.MatchOptions Option;
    public bool On;
    public int CurrentValue;

    public MatchOptionHelper(GameModeOptions.MatchOptions option, bool on, int currentValue) {
        Option = option;
        On = on;
        CurrentValue = currentValue;
    }
}
