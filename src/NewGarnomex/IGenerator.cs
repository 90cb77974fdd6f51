/*
 * Contract producing a NeutronLevel from x, y, colors and an optional seed (default -1).
 */
using Neutron;

namespace NewGarnomex {
    public interface IGenerator {
        NeutronLevel Generate(int x, int y, int colors, int seed = -1);
    }
}
