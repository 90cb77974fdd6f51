using UnityEngine;

namespace DiscordPresence
{
    public class Instantinater : MonoBehaviour
    {
        public GameObject prefab;
        /// <summary>
        /// Static, so only the first instance ever to wake spawns the prefab.
        /// </summary>
        private static bool _isLoaded;

        private void Awake()
        {
            if (_isLoaded) return;

            _isLoaded = true;
            Instantiate(prefab);
        }
    }
}
