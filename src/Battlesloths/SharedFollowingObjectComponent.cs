/*
 * Lets Behavior Designer trees hold a FollowingObjectComponent in a shared variable; the implicit
 * operator wraps a plain value.
 */
using BehaviorDesigner.Runtime;


namespace Battlesloths
{
    [System.Serializable] public class SharedFollowingObjectComponent : SharedVariable<FollowingObjectComponent>
    {
        public static implicit operator SharedFollowingObjectComponent(FollowingObjectComponent value) { return new SharedFollowingObjectComponent { Value = value }; }
    }
}
