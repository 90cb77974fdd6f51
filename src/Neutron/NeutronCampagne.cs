using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Neutron
{
    /// <summary>
    /// The campaign, read once from NeutronData/Level1, Level2, ... up to the first missing level.
    /// </summary>
    public static class NeutronCampagne
    {
        private static NeutronLevel[] _levels;

        public static NeutronLevel[] Levels
        {
            get
            {
                if (_levels != null) return _levels;
                var levels = new List<NeutronLevel>();
                while (Resources.Load($"NeutronData/Level{levels.Count + 1}") as TextAsset is {} text)
                    levels.Add(JsonConvert.DeserializeObject<NeutronLevel>(text.text));
                _levels = levels.ToArray();
                return _levels;
            }
        }
    }
}
