// Stand-in for the outside Discord code: DiscordRpc.JoinRequest and DiscordPresence.PresenceManager (keeps and prints the presence).
using System;
using UnityEngine;

namespace DiscordRpc
{
    [Serializable]
    public class JoinRequest { }
}

namespace DiscordPresence
{
    public class PresenceManager : MonoBehaviour
    {
        public static string Details { get; private set; }
        public static string State { get; private set; }
        public static long StartTimestamp { get; private set; }

        private void Awake() => DontDestroyOnLoad(gameObject);

        public static void UpdatePresence(string details, string state, long start)
        {
            Details = details;
            State = state;
            StartTimestamp = start;
            Console.Out.WriteLine($"Presence: {details} | {state}");
        }
    }
}
