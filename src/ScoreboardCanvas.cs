using System.Collections;
using System.Collections.Generic;
using ApiClient;
using BetterPlayerPrefs;
using Neutron;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the scoreboard of the last level played and the scores of the signed-in player.
/// </summary>
public class ScoreboardCanvas : MonoBehaviour {
    public TMP_Text levelScores;
    public TMP_Text userScores;

    private void Start() {
        StartCoroutine(LoadScores());
    }

    private IEnumerator LoadScores() {
        var scoreboard = new Scoreboard();
        yield return StartCoroutine(scoreboard.Get(NeutronLevelManager.GetCurrentLevel().Name));
        levelScores.text = Lines(scoreboard.Result, e => e.Pseudo);

        var userScoreboard = new UserScoreboard();
        yield return StartCoroutine(userScoreboard.Get(Prefs.Get<int>("UserID")));
        userScores.text = Lines(userScoreboard.Result, e => e.Level);
    }

    private static string Lines(List<ScoreBoardElement> elements, System.Func<ScoreBoardElement, string> name) {
        var text = "";
        if (elements == null) return text;
        foreach (var e in elements) text += $"{name(e)} : {e.Score} ({e.Stars}*)\n";
        return text;
    }
}
