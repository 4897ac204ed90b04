/// <summary>
/// A player slot. The value indexes BattleSlothsMain.myPlayerSpawners and is the Rewired player id.
/// </summary>
public enum BSPlayer {
    One = 0,
    Two = 1,
    Three = 2,
    Four = 3
}
