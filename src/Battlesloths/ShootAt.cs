/*
 * Behavior Designer action that makes a bot aim and fire at the sloth in targetObject, tuned by
 * the spawner's difficulty. OnStart copies that difficulty's delay, continue and accuracy values
 * into settings and starts the first timer. OnUpdate then runs a three-state machine: aim while a
 * random delay runs down, fire on every update while CanShoot holds, then wait out a random tail
 * before stopping fire and succeeding. Aiming leads the target through FirstOrderIntercept and
 * adds a random angle within the accuracy range.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace Battlesloths
{
    [TaskCategory("Battlesloths")]
    [TaskIcon("Assets/Behavior Designer Tactical/Editor/Icons/{SkinColor}AttackIcon.png")]
    [TaskDescription("Sets the closest enemy to the player and returns Success. If can't see one, then returns Failure.")]
    public class ShootAt : Action
    {
        [Tooltip("The LayerMask of the objects to ignore when performing the line of sight check")]
        public LayerMask layerMask = 1 << LayerMask.NameToLayer("ObstacleLayer");

        [Tooltip("The object we are shooting at.")]
        public SharedGameObject targetObject;

        /// <summary>
        /// Each difficulty has a delay range, a continue range and an accuracy, and Random.Range
        /// picks a value between each min and max. Hard's zero delays make the pre state switch to
        /// shooting on its first update.
        /// </summary>
        [Tooltip("Easy: Min time to wait before shooting")]
        public SharedFloat minDelayEasy = 0.25f;
		[Tooltip("Easy: Max time to wait before shooting")]
		public SharedFloat maxDelayEasy = 1.0f;

		[Tooltip("Easy: Min time to continue shooting")]
		public SharedFloat minContinueEasy = 0.5f;
		[Tooltip("Easy: Max time to continue shooting")]
		public SharedFloat maxContinueEasy = 1.0f;

		[Tooltip("Easy Accuracy deflection angle")]
		public SharedFloat accuracyEasy = 15.0f;

		[Tooltip("Normal: Min time to wait before shooting")]
		public SharedFloat minDelayNormal = 0.25f;
		[Tooltip("Normal: Max time to wait before shooting")]
		public SharedFloat maxDelayNormal = 1.0f;

		[Tooltip("Normal: Min time to continue shooting")]
		public SharedFloat minContinueNormal = 0.5f;
		[Tooltip("Normal: Max time to continue shooting")]
		public SharedFloat maxContinueNormal = 1.0f;

		[Tooltip("Normal Accuracy deflection angle")]
		public SharedFloat accuracyNormal = 7.0f;


		[Tooltip("Hard: Min time to wait before shooting")]
		public SharedFloat minDelayHard = 0.0f;
		[Tooltip("Hard: Max time to wait before shooting")]
		public SharedFloat maxDelayHard = 0.0f;

		[Tooltip("Hard: Min time to continue shooting")]
		public SharedFloat minContinueHard = 0.0f;
		[Tooltip("Hard: Max time to continue shooting")]
		public SharedFloat maxContinueHard = 0.0f;

		[Tooltip("Hard Accuracy deflection angle")]
		public SharedFloat accuracyHard = 3.0f;

		private WeaponUser myWeaponUser;
        private SlothController targetSC;

        enum ShootingState
        {
            pre, shooting, post
        }

        /// <summary>
        /// Current phase of OnUpdate; every OnStart resets it to pre.
        /// </summary>
        private ShootingState curState;
        /// <summary>
        /// Seconds left in the pre or post phase; Time.deltaTime is subtracted only in those
        /// phases.
        /// </summary>
        private float timer;

        struct DifficultySettings
        {
            public float minDelay;
            public float maxDelay;
            public float minContinue;
            public float maxContinue;
            public float accuracy;
        }
        /// <summary>
        /// Holds the values chosen in OnStart; a difficulty outside the three cases leaves the
        /// previous values in place.
        /// </summary>
        private DifficultySettings settings = new DifficultySettings();
        public override void OnStart()
        {
            base.OnStart();
			myWeaponUser = GetComponent<WeaponUser>();
            // targetObject must hold a GameObject here. A target without a SlothController leaves
            // targetSC null, so CanShoot then always fails.
            targetSC = targetObject.Value.GetComponent<SlothController>();

            // The bot's own SlothController and its spawner must exist; the spawner's difficulty
            // selects which fields are copied.
            PlayerSpawner ps = GetComponent<SlothController>().mySpawner;
            switch (ps.difficulty)
            {
                case PlayerSpawner.SlowbotDifficulty.Easy:
                    settings.minDelay = minDelayEasy.Value;
                    settings.maxDelay = maxDelayEasy.Value;
                    settings.minContinue = minContinueEasy.Value;
                    settings.maxContinue = maxContinueEasy.Value;
                    settings.accuracy = accuracyEasy.Value;
                    break;
                case PlayerSpawner.SlowbotDifficulty.Normal:
                    settings.minDelay = minDelayNormal.Value;
                    settings.maxDelay = maxDelayNormal.Value;
                    settings.minContinue = minContinueNormal.Value;
                    settings.maxContinue = maxContinueNormal.Value;
                    settings.accuracy = accuracyNormal.Value;
                    break;
                case PlayerSpawner.SlowbotDifficulty.Hard:
                    settings.minDelay = minDelayHard.Value;
                    settings.maxDelay = maxDelayHard.Value;
                    settings.minContinue = minContinueHard.Value;
                    settings.maxContinue = maxContinueHard.Value;
                    settings.accuracy = accuracyHard.Value;
                    break;
            }

            curState = ShootingState.pre;
            // Example: Easy with the defaults picks a delay between 0.25 and 1.0 seconds, say 0.6,
            // which at 60 frames per second is about 36 aiming updates before the first shot.
            timer = Random.Range(settings.minDelay, settings.maxDelay);
        }

        /// <summary>
        /// True only when a target is known, the weapon has ammo, and the target is spawned, alive
        /// and visible through layerMask.
        /// </summary>
        bool CanShoot()
        {
            if (targetSC != null && myWeaponUser.GetAmmoCount() > 0)
            {
                bool shouldShoot =
                    targetSC.spawned &&
                    targetSC.IsAlive() &&
                    CanSeeEnemyObject.CanSee(transform, targetSC.transform, layerMask);

                return shouldShoot;
            }
            return false;
        }

        public override TaskStatus OnUpdate()
        {
            switch (curState)
            {
                // Losing the target before the first shot fails the task. The bot aims on every
                // update, so it is already lined up when the delay ends.
                case ShootingState.pre:
                    {
                        if (!CanShoot())
                            return TaskStatus.Failure;

                        AimAtTarget();
                        timer -= Time.deltaTime;
                        if (timer <= 0.0f)
                        {
                            curState = ShootingState.shooting;
                        }
                    }
                    break;
                case ShootingState.shooting:
                    {
                        // The post timer starts only once shooting becomes impossible, so a burst
                        // lasts exactly as long as CanShoot holds.
                        if (!CanShoot())
                        {
                            curState = ShootingState.post;
                            timer = Random.Range(settings.minContinue, settings.maxContinue);
                        }
                        else
                        {
                            FireAtTarget();
                        }
                    }
                    break;

                // Nothing is fired here; the weapon is told to stop only after this tail ends.
                // Clearing targetSC makes CanShoot false until OnStart runs again.
                case ShootingState.post:
                    {
                        timer -= Time.deltaTime;
                        if (timer <= 0.0f)
                        {
                            myWeaponUser.StopFiring();
							targetSC = null;
							return TaskStatus.Success;
                        }
                    }
                    break;
            }

			return TaskStatus.Running;
        }

        /// <summary>
        /// Returns where the target will be when a shot fired now can reach it. With a zero shooter
        /// velocity, as AimAtTarget passes, that is targetPosition plus t times the target's
        /// velocity.
        /// </summary>
        public static Vector3 FirstOrderIntercept
        (
            Vector3 shooterPosition,
            Vector3 shooterVelocity,
            float shotSpeed,
            Vector3 targetPosition,
            Vector3 targetVelocity
        )
        {
            Vector3 targetRelativePosition = targetPosition - shooterPosition;
            Vector3 targetRelativeVelocity = targetVelocity - shooterVelocity;
            float t = FirstOrderInterceptTime
            (
                shotSpeed,
                targetRelativePosition,
                targetRelativeVelocity
            );
            return targetPosition + t * (targetRelativeVelocity);
        }

        /// <summary>
        /// Solves |P + V t| = shotSpeed * t for the earliest non-negative t, with P and V relative
        /// to the shooter. Squaring gives a t² + b t + c = 0 with the a, b and c computed below. A
        /// result of 0 means aim at the current position.
        /// </summary>
        public static float FirstOrderInterceptTime
        (
            float shotSpeed,
            Vector3 targetRelativePosition,
            Vector3 targetRelativeVelocity
        )
        {
            // A shot at infinite speed arrives at once, and a nearly stationary target needs no
            // lead.
            if (shotSpeed == float.MaxValue)
            {
                return 0.0f;
            }
            float velocitySquared = targetRelativeVelocity.sqrMagnitude;
            if (velocitySquared < 0.001f)
            {
                return 0.0f;
            }

            float a = velocitySquared - shotSpeed * shotSpeed;

            // When target speed and shot speed nearly match, the squared term vanishes and leaves
            // b t + c = 0, so t = -c / b.
            if (Mathf.Abs(a) < 0.001f)
            {
                float t = -targetRelativePosition.sqrMagnitude
                /
                (
                    2f * Vector3.Dot
                    (
                        targetRelativeVelocity,
                        targetRelativePosition
                    )
                );
                return Mathf.Max(t, 0f); //don't shoot back in time
            }

            float b = 2f * Vector3.Dot(targetRelativeVelocity, targetRelativePosition);
            float c = targetRelativePosition.sqrMagnitude;
            float determinant = b * b - 4f * a * c;

            // Example: P = (3, 0), V = (0, 4) and shotSpeed 5 give a = -9, b = 0, c = 9,
            // determinant 324, t1 = -1 and t2 = 1. t2 is returned, and after 1 second the target
            // is at (3, 4), 5 units away.
            if (determinant > 0f)
            { //determinant > 0; two intercept paths (most common)
                float t1 = (-b + Mathf.Sqrt(determinant)) / (2f * a),
                      t2 = (-b - Mathf.Sqrt(determinant)) / (2f * a);
                if (t1 > 0f)
                {
                    if (t2 > 0f)
                        return Mathf.Min(t1, t2); //both are positive
                    else
                        return t1; //only t1 is positive
                }
                else
                    return Mathf.Max(t2, 0f); //don't shoot back in time
            }
            else if (determinant < 0f) //determinant < 0; no intercept path
                return 0f;
            else //determinant = 0; one intercept path, pretty much never happens
                return Mathf.Max(-b / (2f * a), 0f); //don't shoot back in time
        }

        private void AimAtTarget()
        {
            Rigidbody2D targetRigid = targetObject.Value.GetComponent<Rigidbody2D>();
            // Nothing is aimed if the target has no Rigidbody2D or the bot has no WeaponUser.
            if (targetRigid && myWeaponUser)
            {
                Vector2 firingAngle = (Vector2)FirstOrderIntercept(
                    transform.position,
                    Vector3.zero,
                    myWeaponUser.GetBulletVelocity(),
                    targetRigid.position,
                    targetRigid.velocity
                );

                // Deflection is drawn uniformly between plus and minus the accuracy angle on every
                // call, so each shot in a burst gets its own spread; Hard's default keeps it
                // within 3 either way.
                float r = Random.Range(-settings.accuracy, settings.accuracy);
                myWeaponUser.AimWeaponAt(firingAngle, r);

            }
        }

        /// <summary>
        /// Re-aims before every shot, so the lead follows the target's latest position and
        /// velocity.
        /// </summary>
        private void FireAtTarget()
        {
            AimAtTarget();
            myWeaponUser.FireWeapon();
        }
    }
}
