/*
 * Conditional that sends a bot to disarm the nuke. It succeeds only when a Nuke-tagged object
 * exists, is warning and has a timer below seven, and the bot's PizzaCollector holds no objects.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace Battlesloths
{
    [TaskCategory("Battlesloths")]
    [TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}CanSeeObjectIcon.png")]
    [TaskDescription("Returns Success if agent should try to disarm the nuke")]
    public class ShouldDisarmNuke : Conditional
    {
        [Tooltip("The nuke")]
        [RequiredField]
        public SharedGameObject nukeObject;

        private const float TIME_TO_START_DISARM = 7.0f;
        
        private Nuke theNuke;

        public override void OnAwake()
        {
            // Overwrites whatever nukeObject held with the object found by the Nuke tag; if there
            // is none, theNuke stays null and every update fails.
            nukeObject.Value = GameObject.FindWithTag("Nuke");
            if (nukeObject.Value)
            {
                theNuke = nukeObject.Value.GetComponent<Nuke>();
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (theNuke && theNuke.IsWarning && theNuke.GetTimer() < TIME_TO_START_DISARM)
            {
                // The agent must have a PizzaCollector once the nuke condition passes.
                PizzaCollector myPizzaCollector = GetComponent<PizzaCollector>();
                if (myPizzaCollector.GetNumObjects() > 0)
                {
                    return TaskStatus.Failure;
                }
                else
                {
                    return TaskStatus.Success;
                }
            }
            else
            {
                return TaskStatus.Failure;
            }
        }
    }
}
