/*
 * Data for one level: a name and display name, one or more integer-grid maps, a gray chip count,
 * flags, time and move thresholds for stars, a minimum version, and CoinsCoefficient and Seed
 * values.
 */
using JetBrains.Annotations;

namespace Neutron
{
    public struct NeutronLevel
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        
        /// <summary>
        /// Single-map form; it has no public getter and is read only through Maps.
        /// </summary>
        [CanBeNull]
        public int[][] Map { private get; set; }

        [CanBeNull]
        private int[][][] _mapValue;
        
        /// <summary>
        /// Returns _mapValue if set; otherwise wraps Map in a one-element array, or returns null
        /// when both are null. Because NeutronLevel is a struct, only the instance the getter ran
        /// on keeps the wrapped array.
        /// </summary>
        public int[][][] Maps
        {
            get
            {
                if (_mapValue == null)
                {
                    if (Map != null)
                    {
                        _mapValue = new[] { Map };
                    }
                }
                return _mapValue;
            }
            set => _mapValue = value;
        }
        public int GrayChips { get; set; }
        public bool WithSmoke { get; set; }
        public bool GrayTracking { get; set; }
        public IntStringTuple MinimumVersion { get; set; }
        public int TimeForThreeStars { get; set; }
        public int TimeForTwoStars { get; set; }
        public int MovesForThreeStars { get; set; }
        public int MovesForTwoStars { get; set; }
        public double CoinsCoefficient { get; set; }
        
        public int Seed { get; set; }
    }
    /// <summary>
    /// Plain pair of an int and a string, used for MinimumVersion.
    /// </summary>
    public struct IntStringTuple
    {
        public int Item1 { get; set; }
        public string Item2 { get; set; }
        
        public IntStringTuple(int item1, string item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
    }
}
