/// <summary>
/// Counts the next-level presses, so an interstitial shows every other one.
/// </summary>
public static class WinMenu {
    public static int PlayIndex;
}
