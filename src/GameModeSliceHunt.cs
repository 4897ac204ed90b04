/*
 * Adds golden slice rules on top of GameMode's end checks. Modes ordered after Colabomb use the
 * base checks alone. Otherwise a team reaching the slice target wins first. If the time has run
 * out, the team with the most slices wins. Failing both, the base checks run.
 */
using UnityEngine;

public class GameModeSliceHunt : GameMode {

    public override bool IsGameOver() {
        // This compares the mode's enum values, so it depends on the order of
        // MatchSettings.GameMode.
        if (MatchSettings.Instance.CurrentGameMode > MatchSettings.GameMode.Colabomb) {
            return base.IsGameOver();          
        }

        // Time is read first, but a reached slice target still wins before expiry is considered.
        bool timeExpired = MatchSettings.Instance.MatchTimeOver();

        if (DoesTeamHaveTargetSlices()) {
            return true;
        }

        if (timeExpired) {
            // On expiry the slices decide, so the base award for most kills is never reached.
            GiveAwardToTeamWithMostSlices();
            return true;
        }

        return base.IsGameOver();
    }

    void GiveAwardToTeamWithMostSlices() {
        BSTeam currentTeam = BSTeam.NoTeam;
        int maxSlices = 0;
        for(int e = BSTeam.TeamRed.GetHashCode(); e <= BSTeam.TeamYellow.GetHashCode(); e++) {
            BSTeam team = (BSTeam)e;
            // The strict > keeps the earlier team on ties. If every team has 0 slices, no winner
            // is set.
            if(BattleSlothsMain.Instance.GetTeamSlices(team) > maxSlices) {
                currentTeam = team;
                maxSlices = BattleSlothsMain.Instance.GetTeamSlices(team);
            }
        }
        if(currentTeam != BSTeam.NoTeam) {
            BattleSlothsMain.Instance.SetWinningTeam(currentTeam);
        }
    }

    bool DoesTeamHaveTargetSlices () {

        // Only if we're in a golden slice mode
        if (MatchSettings.Instance.CurrentGameMode != MatchSettings.GameMode.Goldenslice &&
            MatchSettings.Instance.CurrentGameMode != MatchSettings.GameMode.TimedGoldenSlice) {
            return false;
        }
        MatchOptionHelper slicesOption = MatchSettings.Instance.GetModeMatchOptionHelper(GameModeOptions.MatchOptions.TARGETSLICES);

        // GetTeamSlices reads each team's shared TeamInfo.Slices. Teams are checked from TeamRed
        // on, and the first to reach the target wins.
        if (slicesOption.On) {
            // check each team to see if target slices are reached
            for (int e = BSTeam.TeamRed.GetHashCode(); e <= BSTeam.TeamYellow.GetHashCode(); e++) {
                BSTeam team = (BSTeam)e;
                if (BattleSlothsMain.Instance.GetTeamSlices(team) >= slicesOption.CurrentValue) {
                    BattleSlothsMain.Instance.SetWinningTeam(team);
                    return true;
                }
            }
        }
        return false;
    }
}
