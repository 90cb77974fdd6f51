namespace Neutron
{
    /// <summary>
    /// Cell sprites by neighbour code (see NeutronLevelManager.RaycastCase): pattern, plateau index and the
    /// rotation around x, y and z. '1' is an empty cell or the edge, '0' a filled one, 'x' either. The first
    /// matching row wins.
    /// </summary>
    public static class RaycastCases
    {
        public static readonly (string, int, float, float, float)[] Elements =
        {
            ("x0x0x0x0", 0, 0, 0, 0),
            ("x1x0x0x0", 1, 0, 0, 0),
            ("x0x1x0x0", 1, 0, 0, -90),
            ("x0x0x1x0", 1, 0, 0, 180),
            ("x0x0x0x1", 1, 0, 0, 90),
            ("x1x0x0x1", 2, 0, 0, 0),
            ("x1x1x0x0", 2, 0, 0, -90),
            ("x0x1x1x0", 2, 0, 0, 180),
            ("x0x0x1x1", 2, 0, 0, 90),
            ("xxxxxxxx", 3, 0, 0, 0)
        };
    }
}
