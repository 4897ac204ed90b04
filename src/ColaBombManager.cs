/*
 * Spawns cola bombs during an active Colabomb match. When no bomb is live, Update schedules one
 * spawn after a random delay. SpawnColaBomb then places a pooled bomb at a random tagged spawn
 * point and makes its child collider solid.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColaBombManager : MonoBehaviour {
    public GameObject colaBombPrefab;
    public float spawnTimeMin = 1.0f;
    public float spawnTimeMax = 10.0f;
    private GameObject[] colaBombSpawnPoints;
    private PoolSpawned currentcolaBomb;

    private bool colaBombTriggered;

    void Start () {
        colaBombSpawnPoints = GameObject.FindGameObjectsWithTag("ColaBombSpawn");
    }

    private void SpawnColaBomb () {
        colaBombTriggered = false;
        // The integer Random.Range excludes its upper bound, so every index in the array can be
        // picked.
        GameObject spawnPoint = colaBombSpawnPoints[Random.Range(0, colaBombSpawnPoints.Length)];
        currentcolaBomb = EZ_Pooling.EZ_PoolManager.Spawn(colaBombPrefab.transform, spawnPoint.transform.position, spawnPoint.transform.rotation).gameObject.GetComponent<PoolSpawned>();
        ColaBombComponent fo = currentcolaBomb.GetComponent<ColaBombComponent>();
        if (fo) {
            // Seeds the follow queue with the spawn point, so the first path point is where the
            // bomb appears.
            fo.UpdateParentPosition(spawnPoint.transform.position);
            BoxCollider2D bc = fo.GetComponentInChildren<BoxCollider2D>();
            if (bc) {
                bc.isTrigger = false;
            }
        }
    }

    void Update()
    {
        if ((MatchSettings.Instance.GetMatchActive())) {
            if (MatchSettings.Instance.CurrentGameMode == MatchSettings.GameMode.Colabomb) {
                if (currentcolaBomb == null || !currentcolaBomb.spawned) {
                    // The trigger flag stops a second spawn from being scheduled while one is
                    // pending. SpawnColaBomb clears the flag when it runs.
                    if (!colaBombTriggered) {
                        currentcolaBomb = null;
                        colaBombTriggered = true;
                        Invoke("SpawnColaBomb", Random.Range(spawnTimeMin, spawnTimeMax));
                    }                   
                }
            }
        }
    }
}
