/*
 * A timed, team-colored barrier tied to a pizza goal's team. MakeLive resets its scale and colors
 * and schedules DisableProtector after timeAlive seconds. While live, an enemy sloth entering it
 * plays a rainbow death, and a teammate leaving it shuts it off early.
 */
using UnityEngine;

public class SpawnProtector : MonoBehaviour {
    public float timeAlive;
    public TeamInfo myTeamInfo { get { return BattleSlothsMain.Instance.GetTeamInfo(GetTeam()); } }
    public PizzaGoal pizzaGoal;
    [DarkTonic.MasterAudio.SoundGroup]
    public string RicochetSound;
    public bool IsLive;

    Vector3 defaultScale;

    float shrinkStartTime;

    void Awake() {
        defaultScale = transform.localScale;
    }

    public void MakeLive()
    {
        IsLive = true;
        transform.localScale = defaultScale;
        // Cancelling first means a repeated MakeLive restarts the full timeAlive window instead of
        // keeping the earlier deadline.
        CancelInvoke("DisableProtector");
        Invoke("DisableProtector", timeAlive);
        GetComponent<MeshRenderer>().material.SetColor("_Color", myTeamInfo.TeamColor);
        GetComponent<MeshRenderer>().material.SetColor("_HightlightColor", myTeamInfo.HighlightColor);
    }

    private void DisableProtector() {
        gameObject.SetActive(false);
    }

    private bool CheckIsLethal(SlothController player) {
        return (player.mySpawner.myTeam != GetTeam());
    }

    public void OnTriggerEnter2D (Collider2D coll)
    {
        // we hit a opposing team rainbow, we must die!
        if (IsLive && coll.gameObject.layer == BSLayers.Player)
        {
            // Objects on the Player layer are expected to carry a SlothController.
            SlothController player = coll.gameObject.GetComponent<SlothController>();
            if (CheckIsLethal(player))
            {
                player.PlayDeathAnimation(null, "RainbowDeath", false);
            }
        }
    }

    public void OnTriggerExit2D(Collider2D coll)
    {
        if (IsLive && coll.gameObject.layer == BSLayers.Player)
        {
            SlothController player = coll.gameObject.GetComponent<SlothController>();
            if (!CheckIsLethal(player))
            {
                // A teammate walking out ends its own protection before timeAlive runs out.
                DisableProtector();
            }
        }
    }

    public BSTeam GetTeam() {
       return pizzaGoal.team;
    }
}
