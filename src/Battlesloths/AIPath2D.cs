using UnityEngine;
using Pathfinding;

namespace Battlesloths
{
    [RequireComponent (typeof(Seeker))]
    public class AIPath2D : AIPathAgent {

    	private const float MAX_STOPPED_TIME = 2.0f;
		private SlothController    sc;

    	float timeSinceLastMove = 0.0f;

		bool hasTriedRight = false;

	  	Vector3 lastPosition = Vector3.zero;

		protected override void Awake() {
			base.Awake();
			sc = GetComponent<SlothController>();
		}

		public void Update () {

			if (!canMove) { return; }

			// In case we got stuck in something physics related
		  	if (tr.position == lastPosition && !sc.IsSpawning) {
		  		timeSinceLastMove += Time.deltaTime;
		  		// After more than 2 seconds without moving, the path is searched again and the bot
		  		// is pushed sideways, alternating +90 and -90 degrees each time.
		  		if (timeSinceLastMove > MAX_STOPPED_TIME) {
		  			Debug.Log("-- Got stuck on path, searching for new path.");
		  			timeSinceLastMove = 0.0F;
					SearchPath();

					float newAngle = 90.0f;
					if (hasTriedRight) {
						// We already tried right, let's go left now.
						newAngle = -newAngle;
						hasTriedRight = false;
					} else {
						hasTriedRight = true;
					}

		  			Vector2 dir = DirectionToMove(GetFeetPosition());
					dir = dir.normalized;
		  			sc.AIMoveAxis = dir.Rotate(newAngle);

		  			Debug.DrawRay(transform.position, sc.AIMoveAxis, Color.yellow, 3.0f);
		  			// Returning here leaves lastPosition unchanged, so the timer restarts from
		  			// zero against the same spot.
		  			return;
		  		}
		  	}
		  	lastPosition = tr.position;

			// The Vector2 cast drops z, so the move axis always lies in the x-y plane.
			Vector3 aimDir = (Vector2) DirectionToMove(GetFeetPosition());
		  	sc.AIMoveAxis = aimDir.normalized;
		  	Debug.DrawRay(transform.position, aimDir, Color.cyan);

		}

		public Vector3 CalculateVelocity (Vector3 feetPos) {
			return Vector3.zero;
		}

		/**
		 * 	Calculates the direction that I should move; works on frame by frame basis
		 *	Returned Vector is NORMALIZED, however there are cases where Vector2.zero could be returned
		 */
		private Vector2 DirectionToMove (Vector2 currentPosition) {
			if (path == null) {
				//No path further down, abort
				return Vector3.zero;
			}
			if (path.vectorPath == null || path.vectorPath.Count == 0) {
				return Vector3.zero;
			}
			
			var vPath = path.vectorPath;

			// A single waypoint gives no segment, so the current position is put in front to form
			// one. This changes path.vectorPath itself.
			if (vPath.Count == 1) {
				//Insert a waypoint as the start position
				vPath.Insert(0, currentPosition);
			}

			// Get next waypoint index that won't exceed how many waypoints we have
			currentWaypointIndex = Mathf.Clamp (currentWaypointIndex, 1, vPath.Count - 1);

			while (true) {
				if (currentWaypointIndex < vPath.Count - 1) {
					//There is a "next path segment"
					var dirToNextSegment = (Vector2)vPath[currentWaypointIndex]-currentPosition;
					var waypointDist = dirToNextSegment.sqrMagnitude;
					// Squared distances avoid a square root. With pickNextWaypointDist 2, a
					// waypoint is passed once its squared distance is under 4. The last waypoint
					// is never passed.
					if (waypointDist < pickNextWaypointDist*pickNextWaypointDist) {
						//The next waypoint is close to me, when we have one of these moments
						//we look at if we should look further ahead
						lastFoundWaypointPosition = currentPosition;
						lastFoundWaypointTime = Time.time;
						currentWaypointIndex++;
					} else {
						break;
					}
				} else {
					break;
				}
			}

			var targetPosition = CalculateTargetPoint (currentPosition, vPath[currentWaypointIndex-1], vPath[currentWaypointIndex]);

			var dirToEndOfCurrentSegment = targetPosition-currentPosition;
			var distToEnd = dirToEndOfCurrentSegment.magnitude;
			
			var direction = dirToEndOfCurrentSegment.normalized;
			var velocity = new Vector2(direction.x, direction.y);

			if (currentWaypointIndex == vPath.Count-1 && distToEnd <= endReachedDistance) {
				if (!targetReached) { targetReached = true; OnTargetReached (); }

				//Send a move request with zero velocity (stops the character)
				return Vector2.zero;
			}
			return velocity;
		}

		/// <summary>
		/// Returns the point forwardLook units further along a-b from p's nearest point. Example:
		/// a=(0,0), b=(10,0), p=(2,1), forwardLook 3 gives nearest (2,0) at distance 1, so 2 more
		/// units ahead gives (4,0).
		/// </summary>
		protected Vector2 CalculateTargetPoint (Vector2 p, Vector2 a, Vector2 b) {
			
			var magnitude = (a-b).magnitude;

			// Guards the division by magnitude below.
			if (magnitude == 0) return a;

			var closest = AstarMath.Clamp01(AstarMath.NearestPointFactor((Vector3)a, (Vector3)b, p));

			var point = (b-a) * closest + a;
			var distance = (point-p).magnitude;

			var clampedDistance = Mathf.Clamp(forwardLook-distance, 0, forwardLook);

			var normalizedDistance = clampedDistance/magnitude;

			normalizedDistance = Mathf.Clamp (normalizedDistance + closest, 0, 1);

			var direction = (b-a) * normalizedDistance + a;

			return direction;
		}
    }
}
