/*
 * Keeps a static ALL_POIS list of live points of interest. Each is added on Awake and again on
 * pool spawn if missing, and removed on despawn or destroy. SlothCameraScript frames the points in
 * this list that are marked IsInteresting.
 */
using System.Collections.Generic;
using UnityEngine;

public class PointOfInterest: MonoBehaviour
{
    public static List<PointOfInterest> ALL_POIS = new List<PointOfInterest>();

    public bool IsInteresting = true;

    void Awake()
    {
        ALL_POIS.Add(this);
    }

    void OnSpawned()
    {
        if (ALL_POIS.Contains(this))
            return;
        ALL_POIS.Add(this);
    }

    void OnDespawned()
    {
        ALL_POIS.Remove(this);
    }

    void OnDestroy()
    {
        ALL_POIS.Remove(this);
    }
}
