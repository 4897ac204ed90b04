/// <summary>
/// The four teams are contiguous from 0 and index the team infos. NoTeam lies outside that range.
/// </summary>
public enum BSTeam {
    TeamRed = 0,
    TeamBlue = 1,
    TeamGreen = 2,
    TeamYellow = 3,
    NoTeam = 4
}
