// Stand-in for the A* Pathfinding Project add-on: the scene's graph (a point is walkable unless an
// obstacle collider covers it), the Seeker that computes paths (the straight segment from start to
// end), and AIPathAgent, the path-following agent behaviour that the project's AIPath2D extends.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
    }

    public delegate void OnPathDelegate(Path p);

    public static class AstarMath
    {
        public static float Clamp01(float a) { return Mathf.Clamp01(a); }

        /// <summary>How far along lineStart..lineEnd the point nearest to point lies, 0 at the start and 1 at the end.</summary>
        public static float NearestPointFactor(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
        {
            Vector3 d = lineEnd - lineStart;
            float sq = d.sqrMagnitude;
            return sq <= 0f ? 0f : Vector3.Dot(point - lineStart, d) / sq;
        }
    }

    public class Seeker : MonoBehaviour
    {
        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            var p = new Path();
            p.vectorPath.Add(start);
            p.vectorPath.Add(end);
            if (callback != null) callback(p);
            return p;
        }
    }

    public class AIPathAgent : MonoBehaviour
    {
        public bool canMove = true;
        public float repathRate = 0.5f;
        public float pickNextWaypointDist = 2f;
        public float forwardLook = 1f;
        public float endReachedDistance = 0.2f;

        [System.NonSerialized] public Transform tr;
        [System.NonSerialized] public Transform target;
        [System.NonSerialized] public Path path;
        [System.NonSerialized] public int currentWaypointIndex;
        [System.NonSerialized] public bool targetReached;
        [System.NonSerialized] public Vector3 lastFoundWaypointPosition;
        [System.NonSerialized] public float lastFoundWaypointTime;
        Seeker m_Seeker;

        protected virtual void Awake()
        {
            tr = transform;
            m_Seeker = GetComponent<Seeker>();
            target = new GameObject(name + " target").transform;
            target.position = tr.position;
        }

        void OnEnable() { InvokeRepeating("SearchPath", repathRate, repathRate); }

        void OnDisable() { CancelInvoke("SearchPath"); }

        void OnDestroy()
        {
            if (target != null) Destroy(target.gameObject);
        }

        public virtual Vector3 GetFeetPosition() { return tr.position; }

        public void SearchPath()
        {
            if (target == null || m_Seeker == null) return;
            m_Seeker.StartPath(GetFeetPosition(), target.position, OnPathComplete);
        }

        void OnPathComplete(Path p)
        {
            path = p;
            currentWaypointIndex = 0;
            targetReached = false;
        }

        public bool PathCalculated() { return path != null; }

        public virtual void OnTargetReached() { }

        /// <summary>True when the graph has a walkable node at the point.</summary>
        public bool CanWalkTo(Vector3 point) { return AstarPath.active != null && AstarPath.active.IsWalkable(point); }
    }
}

/// <summary>The scene's graph: a point is walkable unless a collider on the obstacle layers covers it.</summary>
public class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    public LayerMask obstacleLayers;

    void Awake() { active = this; }

    public bool IsWalkable(Vector3 point) { return Physics2D.OverlapPoint(point, obstacleLayers) == null; }
}
