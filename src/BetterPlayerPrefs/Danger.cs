/*
 * Runs in the scene Prefs loads after it turns itself off on an integrity or parse failure. On
 * start, a coroutine builds a text report of app, kernel and device details plus every public
 * preference list, and posts it as form field Content. It then wipes all PlayerPrefs, turns Prefs
 * back on, waits six seconds and loads the first scene in the build. The order matters: prefs are
 * read before the wipe, and Prefs is only turned back on once the store is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Neutron;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace BetterPlayerPrefs
{
    public class Danger : MonoBehaviour
    {
        private void Start()
        {
            StartCoroutine(ReportCorruption());
        }

        private IEnumerator ReportCorruption()
        {
            var data = "";
            data += "\n" +
                    $" Name : {Application.productName}\n" +
                    $" Editor : {Application.companyName}\n" +
                    $" Version : {Application.version}\n" +
                    $" Unity Version : {Application.unityVersion}\n" +
                    $" System language : {Application.systemLanguage}\n" +
                    $" TetraSwap kernel : {NeutronLevelManager.KernelName}\n" +
                    $" Kernel version : {NeutronLevelManager.KernelDisplayVersion}\n" +
                    $" Kernel version code : {NeutronLevelManager.KernelVersion}\n" +
                    $" OS : {SystemInfo.operatingSystem}\n" +
                    $" GraphicsDeviceName : {SystemInfo.graphicsDeviceName}\n" +
                    $" Device model : {SystemInfo.deviceModel}\n" +
                    $" Device name : {SystemInfo.deviceName}\n" +
                    $" Processor type : {SystemInfo.processorType}\n" +
                    $" Processor cores : {SystemInfo.processorCount}\n" +
                    $" RAM size : {SystemInfo.systemMemorySize} Mo\n" +
                    $" Graphics memory size : {SystemInfo.graphicsMemorySize} Mo";

            data += "\n------------------------------";

            try
            {
                // Reads PlayerPrefs directly because every Prefs method throws while IsActive is
                // false. Only the public, unprefixed type lists go into the report.
                foreach (var type in JsonConvert.DeserializeObject<List<string>>(
                             PlayerPrefs.GetString("BetterPlayerPrefs-types", "[]")))
                    data += "\n" + type + ":\n" +
                            PlayerPrefs.GetString($"{Prefs.PlayerPrefsName}-{type}", "[]");
            }
            catch (Exception e)
            {
                // If the types list cannot be parsed, the error is only logged and the report is
                // still sent with whatever was appended so far.
                Debug.Log(e);
            }

            List<IMultipartFormSection> formData = new() {new MultipartFormDataSection("Content", data)};

            using var www = UnityWebRequest.Post("https://reports.example/api/corruptionReport.php", formData);
            yield return www.SendWebRequest();

            // The upload result is only logged. The wipe below runs whether or not the upload
            // succeeded.
            Debug.Log(www.result != UnityWebRequest.Result.Success ? www.error : "Form upload complete!");

            // This also removes BPP.Integrity. CheckIntegrity uses the freshly computed hash as
            // its default when the key is missing, so the next check passes.
            PlayerPrefs.DeleteAll();
            Prefs.IsActive = true;
            
            yield return new WaitForSeconds(6);
            // Index 0 is the first scene in the build settings. It is loaded asynchronously after
            // the six-second pause.
            SceneManager.LoadSceneAsync(0);
        }
    }
}
