using NewGarnomex;
using UnityEngine;

/// <summary>
/// The play buttons of the main menu.
/// </summary>
public class PlayButton : MonoBehaviour {
    public static readonly IGenerator[] Generators = { };
}
