/*
 * Decides when a match ends. Update asks IsGameOver every frame, and the first time it is true, it
 * fires OnMatchOver, drops its subscribers and tells BattleSlothsMain the match is over. The
 * checks in IsGameOver run in order: last team standing, kill target and bomb-point target, each
 * only in its own mode. Each check names the winners through SetWinningTeam as it returns true. If
 * none is met but match time is over, the team with the most kills is made winner. Start queues
 * the spawners of players One through Four.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameMode : MonoBehaviour {
    public static GameMode Instance;
    public delegate void MatchOverAction();
    public static event MatchOverAction OnMatchOver;
    private bool triggedMatchOver;

    protected Queue<PlayerSpawner> mySpawners = new Queue<PlayerSpawner>();
   
	void Awake () {
        // we should delete this object if there is already an instance of this running, to guarantee it's a singleton.
        if (Instance != null) {
            DestroyImmediate(this.gameObject);
            return;
        }
        // I guess make this the only instance.
        Instance = this;
    }

    void Start () {
        AddPlayer(BattleSlothsMain.Instance.GetPlayerSpawner(BSPlayer.One));
        AddPlayer(BattleSlothsMain.Instance.GetPlayerSpawner(BSPlayer.Two));
        AddPlayer(BattleSlothsMain.Instance.GetPlayerSpawner(BSPlayer.Three));
        AddPlayer(BattleSlothsMain.Instance.GetPlayerSpawner(BSPlayer.Four));
    }

    public void ResetMatchOver () {
        // Setting the event to null removes every subscriber.
        OnMatchOver = null;
    }

    public void AddPlayer(PlayerSpawner aNewPlayer) {
        mySpawners.Enqueue(aNewPlayer);
    }

    public void ClearPlayers (PlayerSpawner aNewPlayer) {
        mySpawners.Clear();
    }

    /** This really should only be overriden by the last player standing game mode, but for now it's
     * latest part of the inheritance
     * */
    public virtual bool IsGameOver() {

        // The || stops at the first condition met, so only that condition sets a winner.
        if(LastSlothStanding() || TargetKillsReached() || TargetBombPointsReached()) {
            return true;
        }

        // Time is checked after the targets, so a target reached on the same frame as expiry
        // decides the winner.
        bool timeExpired = MatchSettings.Instance.MatchTimeOver();
        if (timeExpired) {
            GiveAwardToTeamWithMostKills();
            return true;
        }

        return false;
    }

    bool LastSlothStanding() {
        if (MatchSettings.Instance.CurrentGameMode != MatchSettings.GameMode.LastSlothStanding) {
            return false;
        }

        MatchOptionHelper stocksOption = MatchSettings.Instance.GetModeMatchOptionHelper(GameModeOptions.MatchOptions.STOCK);
        // Needs the stock option on, and succeeds only when exactly one team still has lives.
        if (stocksOption.On) {
            BSTeam team = BattleSlothsMain.Instance.GetLastTeamStanding();
            if (team != BSTeam.NoTeam) {
                BattleSlothsMain.Instance.SetWinningTeam(team);
                return true;
            }
        }
        return false;
    }

    bool TargetKillsReached () {

        // Only if we're in slothhunt mode
        if (MatchSettings.Instance.CurrentGameMode != MatchSettings.GameMode.SlothHunt) {
            return false;
        }
        MatchOptionHelper killsOption = MatchSettings.Instance.GetModeMatchOptionHelper(GameModeOptions.MatchOptions.KILLS);

        if (killsOption.On) {
            // check each team to see if target kills are reached
            for (int e = BSTeam.TeamRed.GetHashCode(); e <= BSTeam.TeamYellow.GetHashCode(); e++) {
                BSTeam team = (BSTeam)e;
                if (BattleSlothsMain.Instance.GetTeamKills(team) >= killsOption.CurrentValue) {
                    BattleSlothsMain.Instance.SetWinningTeam(team); return true;
                }
            }
        }
        return false;
    }

        bool TargetBombPointsReached () {
        // Only if we're in colabomb mode
        if (MatchSettings.Instance.CurrentGameMode != MatchSettings.GameMode.Colabomb) {
            return false;
        }
        MatchOptionHelper colaBombOption = MatchSettings.Instance.GetModeMatchOptionHelper(GameModeOptions.MatchOptions.COLABOMBPOINTS);

        if (colaBombOption.On) {
            // check each team to see if target bomb points are reached
            for (int e = BSTeam.TeamRed.GetHashCode(); e <= BSTeam.TeamYellow.GetHashCode(); e++) {
                BSTeam team = (BSTeam)e;
                if (BattleSlothsMain.Instance.GetTeamBombPoints(team) >= colaBombOption.CurrentValue) {
                    BattleSlothsMain.Instance.SetWinningTeam(team); return true;
                }
            }
        }
        return false;
    }

    void GiveAwardToTeamWithMostKills() {
        BSTeam currentTeam = BSTeam.NoTeam;
        int maxKills = 0;
        for(int e = BSTeam.TeamRed.GetHashCode(); e <= BSTeam.TeamYellow.GetHashCode(); e++) {
            BSTeam team = (BSTeam)e;
            // The strict > starting from 0 keeps the earlier team on ties, so Red 3 and Blue 3
            // gives Red. If every team has 0 kills, no winner is set even though the match ends.
            if(BattleSlothsMain.Instance.GetTeamKills(team) > maxKills) {
                currentTeam = team;
                maxKills = BattleSlothsMain.Instance.GetTeamKills(team);
            }
        }
        if(currentTeam != BSTeam.NoTeam) {
            BattleSlothsMain.Instance.SetWinningTeam(currentTeam);
        }
    }

    void Update() {
        // IsGameOver still runs every frame after the end, but triggedMatchOver lets the end
        // sequence run only once.
        if(IsGameOver() && !triggedMatchOver) {
            OnMatchOver();
            triggedMatchOver = true;
            // Clearing the event means listeners for a later match must subscribe again.
            OnMatchOver = null;
            BattleSlothsMain.Instance.SetMatchover(true);
            MatchEndAnalytics();
            
        }
    }

    private void MatchEndAnalytics()
    {
    }
}
