/*
 * Behavior Designer movement task that sends a bot to a random reachable, uncluttered point inside
 * the rectangle spanned by the level's PizzaGoal objects. The rectangle and its foundArea flag are
 * static, so all Wander2d tasks share them. The first OnStart with foundArea false computes the
 * box, and any OnEnd clears the flag so the next start recomputes it. OnStart then picks a point
 * with Target and sets it as the destination, and OnUpdate succeeds on arrival.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace Battlesloths
{
    /// <summary>
    /// Wander around the level
    /// </summary>
    [TaskCategory("Battlesloths")]
    [TaskDescription("Wander around the level")]
    [TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}WanderIcon.png")]
    public class Wander2d : BehaviorDesigner.Runtime.Tasks.Movement.AstarPathfindingProject.AIPath.AIPathMovementAgent
    {
        [Tooltip("Max number of tries before giving up finding a point to wander to")]
        public int MaxWanderPointTries = 200;

        [Tooltip("How far around the wander point to see if location is safe from colliders")]
        public float Range = 0.5f;

        /// <summary>
        /// Reusable buffer for the overlap test. Only whether any collider was found matters, so
        /// its size of 10 just caps how many are written.
        /// </summary>
        private Collider2D[] standResults = new Collider2D[10];

        private static Rect wanderArea = new Rect(10000f, -10000f, -10000f, 10000f);

        private static bool foundArea = false;

        public override void OnStart()
        {
            base.OnStart();

            if(!foundArea)
            {
                GameObject[] goals = GameObject.FindGameObjectsWithTag("PizzaGoal");
                foreach (GameObject it in goals)
                {
                    Vector3 pos = it.transform.position;
                    // The first goal collapses the rectangle to its own point, and later goals
                    // widen it. Example: goals at (-5, 2), (4, -3) and (1, 6) give xMin -5, xMax
                    // 4, yMin -3, yMax 6. With no goals the flag stays false, and the next start
                    // searches again.
                    if (!foundArea)
                    {
                        wanderArea.xMin = pos.x;
                        wanderArea.xMax = pos.x;
                        wanderArea.yMin = pos.y;
                        wanderArea.yMax = pos.y;
                        foundArea = true;
                    }
                    else
                    {
                        wanderArea.xMin = Mathf.Min(wanderArea.xMin, pos.x);
                        wanderArea.xMax = Mathf.Max(wanderArea.xMax, pos.x);

                        wanderArea.yMin = Mathf.Min(wanderArea.yMin, pos.y);
                        wanderArea.yMax = Mathf.Max(wanderArea.yMax, pos.y);
                    }
                }
            }
            SetDestination(Target());
        }

        public override void OnEnd()
        {
            base.OnEnd();
            foundArea = false;
        }

        // Update is called once per frame
        public override TaskStatus OnUpdate()
        {
            // Return a task status of success once we've reached the target

            Vector3 v1 = new Vector3(wanderArea.xMin, wanderArea.yMax);
            // Draws the wander rectangle in the editor on each update, each line lasting one
            // second.
            Vector3 v2 = new Vector3(wanderArea.xMax, wanderArea.yMax);
            Vector3 v3 = new Vector3(wanderArea.xMin, wanderArea.yMin);
            Vector3 v4 = new Vector3(wanderArea.xMax, wanderArea.yMin);
            Debug.DrawLine(v1, v2, Color.blue, 1.0f);
            Debug.DrawLine(v2, v4, Color.blue, 1.0f);
            Debug.DrawLine(v4, v3, Color.blue, 1.0f);
            Debug.DrawLine(v3, v1, Color.blue, 1.0f);

            if (HasArrived())
            {
                return TaskStatus.Success;
            }

            // We haven't reached the target yet so keep waiting
            return TaskStatus.Running;
        }

        private Vector3 Target()
        {
            Vector3 wanderPoint = Vector3.zero;

            int stuckSafety = MaxWanderPointTries;
            bool found = false;

            // A candidate must be reachable by the path agent and free of colliders within Range.
            // If every try fails, the last candidate is returned anyway; with zero tries, the
            // result is the origin.
            while (!found && stuckSafety > 0)
            {
                wanderPoint = wanderArea.RandomPointInRect();
                found = aiPathAgent.CanWalkTo(wanderPoint);
                if (found)
                {
                    found = CanStandHere(wanderPoint);
                }
                stuckSafety--;
            }
            
            return wanderPoint;

        }

        /// <summary>
        /// Restores the inspector defaults.
        /// </summary>
        public override void OnReset()
        {
            MaxWanderPointTries = 200;
            Range = 0.5f;
        }

        private bool CanStandHere(Vector2 pos)
        {
            int numResults = Physics2D.OverlapCircleNonAlloc(pos, Range, standResults);
            return (numResults == 0);
        }
    }
}
