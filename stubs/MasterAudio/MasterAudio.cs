// Stand-in for the MasterAudio add-on (DarkTonic.MasterAudio): sound groups are named, and what
// plays is kept in a list for its length. No audio is output.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SoundGroupAttribute : Attribute { }

    public static class MasterAudio
    {
        /// <summary>How long a sound is taken to play (stand-in only: there are no clips).</summary>
        public const float SoundLength = 1f;

        public class PlayingSound
        {
            public string Group;
            public Transform Source;
            public float StartTime;
        }

        static readonly List<PlayingSound> s_Playing = new List<PlayingSound>();

        static MasterAudio() { Engine.Cleared += s_Playing.Clear; }

        /// <summary>The sounds playing now (stand-in only).</summary>
        public static List<PlayingSound> Playing
        {
            get
            {
                s_Playing.RemoveAll(s => Time.time - s.StartTime >= SoundLength);
                return s_Playing;
            }
        }

        public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f)
        {
            if (string.IsNullOrEmpty(sType)) return false;
            Playing.Add(new PlayingSound { Group = sType, Source = sourceTrans, StartTime = Time.time });
            return true;
        }

        public static void StopAllOfSound(string sType) { s_Playing.RemoveAll(s => s.Group == sType); }

        public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType)
        {
            s_Playing.RemoveAll(s => s.Group == sType && s.Source == sourceTrans);
        }
    }
}
