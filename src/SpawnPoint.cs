/*
 * Marks a spawn location whose team is read from its linked pizza goal.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.Events;

public class SpawnPoint : MonoBehaviour {

    public SpawnProtector spawnProtector;
    public PizzaGoal pizzaGoal;

    public BSTeam GetTeam() {
        return pizzaGoal.team;
    }
}
