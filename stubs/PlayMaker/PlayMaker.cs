// Stand-in for the PlayMaker add-on: no FSM graph runs; events sent to an FSM are recorded, and
// the Fsm variable types hold their value.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    /// <summary>The events sent to this FSM, oldest first (stand-in only).</summary>
    public readonly List<string> ReceivedEvents = new List<string>();

    public void SendEvent(string eventName) { ReceivedEvents.Add(eventName); }
}

namespace HutongGames.PlayMaker
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ObjectTypeAttribute : Attribute
    {
        public ObjectTypeAttribute(Type objectType) { ObjectType = objectType; }
        public Type ObjectType { get; private set; }
    }

    public class FsmColor
    {
        public FsmColor(Color value) { Value = value; }
        public Color Value { get; set; }
        public static implicit operator FsmColor(Color value) { return new FsmColor(value); }
    }

    public class FsmString
    {
        public FsmString(string value) { Value = value; }
        public string Value { get; set; }
    }

    public class FsmEnum
    {
        public Enum Value { get; set; }
        public static implicit operator FsmEnum(Enum value) { return new FsmEnum { Value = value }; }
    }

    public class FsmTexture
    {
        public FsmTexture(Texture value) { Value = value; }
        public Texture Value { get; set; }
    }

    public class FsmGameObject
    {
        public GameObject Value { get; set; }
        public static implicit operator FsmGameObject(GameObject value) { return new FsmGameObject { Value = value }; }
    }
}
