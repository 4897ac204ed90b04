/*
 * Spawns golden slices during a Goldenslice or TimedGoldenSlice match. When no slice is live,
 * Update schedules one spawn after a random delay. SpawnSlice then places a pooled slice at a
 * random point tagged "GoldenSlice".
 */
using UnityEngine;
using UnityEngine.UI;

public class GoldenSliceManager : MonoBehaviour
{
    public GameObject goldenSlicePrefab;
    public float spawnTimeMin = 1.0f;
    public float spawnTimeMax = 10.0f;
    private GameObject[] goldenSliceSpawnPoints;
    private PoolSpawned currentSlice;

    private bool sliceTriggered;

    void Start()
    {
        goldenSliceSpawnPoints = GameObject.FindGameObjectsWithTag("GoldenSlice");
    }

    void SpawnSlice()
    {
        sliceTriggered = false;
        GameObject spawnPoint = goldenSliceSpawnPoints[Random.Range(0, goldenSliceSpawnPoints.Length)];
        currentSlice = EZ_Pooling.EZ_PoolManager.Spawn(goldenSlicePrefab.transform, spawnPoint.transform.position, spawnPoint.transform.rotation).gameObject.GetComponent<PoolSpawned>();
        FollowingObjectComponent fo = currentSlice.GetComponent<FollowingObjectComponent>();
        if (fo)
        {
            fo.UpdateParentPosition(spawnPoint.transform.position);
            // The collider is looked up on the slice's own object, not its children, and setting
            // isTrigger false makes it solid.
            BoxCollider2D bc = fo.GetComponent<BoxCollider2D>();
            if (bc)
            {
                bc.isTrigger = false;
            }
        }
    }

    void Update()
    {
        if ((MatchSettings.Instance.GetMatchActive()))
        {
            if (MatchSettings.Instance.CurrentGameMode == MatchSettings.GameMode.Goldenslice
                || MatchSettings.Instance.CurrentGameMode == MatchSettings.GameMode.TimedGoldenSlice)
            {
                if (currentSlice == null || !currentSlice.spawned) {
                    // The trigger flag allows only one pending spawn. The float Random.Range picks
                    // a delay between spawnTimeMin and spawnTimeMax.
                    if (!sliceTriggered) {
                        currentSlice = null;
                        sliceTriggered = true;
                        Invoke("SpawnSlice", Random.Range(spawnTimeMin, spawnTimeMax));
                    }                   
                }
            }
        }
    }
}
