using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Battlesloths
{
    [TaskCategory("Battlesloths")]
    [TaskDescription("Sets the goalObject to the pizzaGoal for the specified player")]
    public class FindPizzaGoal : Conditional
    {
        [Tooltip("The requested pizza goal")]
        [RequiredField]
        public SharedGameObject goalObject;


        /// <summary>
        /// The goal is cleared at start so that a failed lookup does not leave a goal from an
        /// earlier run.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            goalObject.Value = null; 
        }

        public override TaskStatus OnUpdate()
        {
            SlothController slothController = GetComponent<SlothController>();
            // Success is returned once the sloth is spawned, even if its spawner's pizza goal is
            // null.
            if (slothController != null && slothController.spawned)
            {
                goalObject.Value = slothController.mySpawner.myPizzaGoal;
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }

    }
}
