using System;
using DiscordRpc;
using UnityEngine.Events;

namespace DiscordPresence
{
    /// <summary>
    /// Concrete subclasses let these generic events be serialized and shown in the inspector.
    /// </summary>
    [Serializable]
    public class DiscordJoinEvent : UnityEvent<string>
    {
    }
    [Serializable]
    public class DiscordSpectateEvent : UnityEvent<string>
    {
    }
    [Serializable]
    public class DiscordJoinRequestEvent : UnityEvent<JoinRequest>
    {
    }
}
