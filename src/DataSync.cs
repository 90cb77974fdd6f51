using System;
using ApiClient;
using BetterPlayerPrefs;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using NativeWebSocket;
using Neutron;

public class DataSync : MonoBehaviour {
    private static bool _started;
    private static bool _syncing = true;
    private static bool _running = true;
    private static string _apiUrl;
    private static WebSocket _websocket;

    private int _i;
    
    private void Awake() {
        _apiUrl = ApiInfo.BppSyncUrl;
    }
    
    public static void RunSync() {
        if (_started) {
            return;
        }
        _started = true;

        var o = new GameObject();
        o.AddComponent<DataSync>();
        DontDestroyOnLoad(o);
    }

    public void Start() {
        StartCoroutine(ReloadApis());
        StartCoroutine(SyncingPendingScoreboardElements());
        StartCoroutine(CacheDailyLevel());
        StartCoroutine(CachePremiumLevels());
    }

    public static async void Stop() {
        try {
            if (_websocket != null)
                await _websocket.Close();
        } catch (Exception e) {
            Debug.Log(e);
        }
    }

    private async void LaunchBppSync() {
        var pingSuccess = false;
        using var ping = new System.Net.NetworkInformation.Ping();
        ping.PingCompleted += (sender, args) => {
            if (sender == null || args.Reply == null) {
                return;
            }
            if (args.Reply.Status == IPStatus.Success) {
                pingSuccess = true;
            }
        };
        ping.SendAsync(new Uri(_apiUrl).Host, 2000);
        await Task.Delay(3000);
        while (!pingSuccess) {
            if (!_running) {
                return;
            }
            try {
                ping.SendAsync(new Uri(_apiUrl).Host, 1500);
            } catch (Exception e) {
                Debug.Log(e);
            }
            await Task.Delay(3000);
        }
        Debug.Log("Hello, Connexion active");
        var syncEnabled = true;
        _websocket = new WebSocket(_apiUrl);
        _websocket.OnOpen += async () => {
            var userId = Prefs.Get<int>("UserID");
            if (userId == 0) {
                await _websocket.Close();
                return;
            }
            await _websocket.SendText("user-id:" + userId);
            await _websocket.SendText("user-pass:" + Prefs.Get<string>("AccountToken", null, true));
            StartCoroutine(CheckPremium());
            Prefs.OnUpdateToServer += OnUpdateToServer;
            while (_running && syncEnabled) {
                await Task.Delay(1500);
            }
            if (!Prefs.Has<int>("UserID")) {
                await _websocket.Close();
            }
        };
        _websocket.OnError += async e => {
            Debug.Log("Error! " + e);
            if (!syncEnabled) {
                return;
            }
            syncEnabled = false;
            Prefs.OnUpdateToServer -= OnUpdateToServer;
            if (!_running) {
                return;
            }
            // Retry in 2 sec if not disabled
            await Task.Delay(2000);
            LaunchBppSync();
        };
        _websocket.OnClose += async e => {
            Debug.Log("Connection closed! " + e);
            if (!syncEnabled) {
                return;
            }
            syncEnabled = false;
            Prefs.OnUpdateToServer -= OnUpdateToServer;
            if (!_running) {
                return;
            }
            // Retry in 2 sec if not disabled
            await Task.Delay(2000);
            LaunchBppSync();
        };
        _websocket.OnMessage += async bytes => {
            var message = Encoding.UTF8.GetString(bytes);
            Debug.Log("OnMessage! " + message);
            if (message == "init") {
                var data = Prefs.GetAllAsJson();
                await _websocket.SendText("init:" + data);
            } else if (message.StartsWith("first:")) {
                var data = message[6..];
                if (data.Length - Prefs.GetAllAsJson().Length > 10 || Prefs.Get<string>("LastSync", Prefs.GetAllAsJson(), true) == Prefs.GetAllAsJson()) {
                    Prefs.SetAllFromJson(data);
                    Prefs.Set("LastSync", Prefs.GetAllAsJson(), true);
                    if (Coins.Current != null) {
                        Coins.Current.Reload();
                    }
                } else {
                    await _websocket.SendText("update:" + Prefs.GetAllAsJson());
                    Prefs.Set("LastSync", Prefs.GetAllAsJson(), true);
                    if (Coins.Current != null) {
                        Coins.Current.Reload();
                    }
                }
            }
            else if (message.StartsWith("update:")) {
                var data = message[7..];
                Prefs.SetAllFromJson(data);
                Prefs.Set("LastSync", Prefs.GetAllAsJson(), true);
                if (Coins.Current != null) {
                    Coins.Current.Reload();
                }
            }
        };
        await _websocket.Connect();
    }

    private async void OnUpdateToServer(object sender, string e) {
        await _websocket.SendText("update:" + e);
        Prefs.Set("LastSync", e, true);
        if (Coins.Current != null) {
            Coins.Current.Reload();
        }
    }

    private void Update() {
        _i++;
        if (_i % 40 != 0) {
            return;
        }
        
        if (_websocket == null) {
            return;
        }
        
    #if !UNITY_WEBGL || UNITY_EDITOR
        _websocket.DispatchMessageQueue();
    #endif
    }

    private async void OnApplicationQuit() {
        _running = false;
        if (_websocket != null)
            await _websocket.Close();
    }
    
    private IEnumerator SyncingPendingScoreboardElements() {
        do {
            yield return new WaitForSeconds(5);
        } while (Prefs.Get<int>("UserID") == 0);
        var toPush = Prefs.Get("cache_toPushToScoreboard", new List<ScoreBoardElement>(), true);
        while (_syncing && Prefs.Get<int>("UserID") != 0) {
            if (NeutronLevelManager.IsPlaying) {
                yield return new WaitUntil(() => !NeutronLevelManager.IsPlaying);
            }
            if (toPush.Count > 0) {
                var err = false;
                var el = toPush[0];
                var scorePush = new ScoreboardPush();
                yield return StartCoroutine(scorePush.Post(el));
                if (scorePush.Result is {} && scorePush.Result.Value) {
                    toPush.RemoveAt(0);
                    Prefs.Set("cache_toPushToScoreboard", toPush, true);
                } else {
                    err = true;
                }
                if (err) {
                    yield return new WaitForSeconds(5);
                }
            } else {
                toPush = Prefs.Get("cache_toPushToScoreboard", new List<ScoreBoardElement>(), true);
                yield return new WaitForSeconds(5);
            }
        }
        StartCoroutine(SyncingPendingScoreboardElements());
    }

    private IEnumerator ReloadApis() {
        using var request = UnityWebRequest.Get("https://talmero.xyz/api/apis.txt");
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success) {
            var apis = request.downloadHandler.text.Split('\n');
            if (apis.Length >= 5) {
                Prefs.Set("TetraSwapUrl", apis[1], true);
                Prefs.Set("TalmeroAccountUrl", apis[0], true);
                Prefs.Set("BppSyncUrl", apis[2], true);
                _apiUrl = ApiInfo.BppSyncUrl;
            }
            LaunchBppSync();
        } else {
            LaunchBppSync();
            Debug.Log("ApiReload Error : " + request.error);
        }
    }

    private IEnumerator CacheDailyLevel() {
        DateTime? lastSync = null;
        while (_syncing) {
            if (NeutronLevelManager.IsPlaying) {
                yield return new WaitUntil(() => !NeutronLevelManager.IsPlaying);
            }
            if (lastSync != DateTime.Today) {
                if (Prefs.Get("cache_LastDailyLevel", DateTime.Today.AddDays(-1)) != DateTime.Today) {
                    var dailyLevel = new DailyLevel();
                    yield return StartCoroutine(dailyLevel.Get());
                    Prefs.Set("cache_LastDailyLevel", DateTime.Today);
                    Prefs.Set<NeutronLevel?>("cache_DailyLevel", dailyLevel.Result);
                    lastSync = DateTime.Today;
                }
            }
            yield return new WaitForSeconds(10);
        }
    }

    private IEnumerator CachePremiumLevels() {
        DateTime? lastSync = null;
        while (_syncing) {
            if (NeutronLevelManager.IsPlaying) {
                yield return new WaitUntil(() => !NeutronLevelManager.IsPlaying);
            }
            if (lastSync != DateTime.Today) {
                if (Prefs.Get("cache_LastPremiumLevels", DateTime.Today.AddDays(-1)) != DateTime.Today && Prefs.Get<bool>("Premium")) {
                    var premiumLevels = new PremiumLevels();
                    yield return StartCoroutine(premiumLevels.Get());
                    var results = premiumLevels.Result.ToArray();
                    for (var i = 0; i < results.Length; i++) {
                        results[i].DisplayName = results[i].Name.Replace("Daily", "").Replace(" ", "");
                    }
                    Prefs.Set("cache_LastPremiumLevels", DateTime.Today);
                    Prefs.Set("cache_PremiumLevels", results, true);
                    lastSync = DateTime.Today;
                }
            }
            yield return new WaitForSeconds(10);
        }
    }

    private IEnumerator CheckPremium() {
        var premium = new PremiumSync();
        yield return StartCoroutine(premium.Sync());
        if (premium.Success) {
            Prefs.Set("Premium", premium.Result);
        }
    }
}
