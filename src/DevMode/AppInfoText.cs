using System;
using UnityEngine;
using UnityEngine.UI;
using NewGarnomex;
using Neutron;
using BetterPlayerPrefs;

namespace DevMode
{
    public class AppInfoText: MonoBehaviour
    {
        private void Start()
        {
            // Built once in Start, so later changes to prefs or resource counts are not reflected.
            GetComponent<Text>().text = "\n Name : " + Application.productName
                                      + "\n Editor : " + Application.companyName
                                      + "\n Version : " + Application.version
                                      + "\n Unity Version : " + Application.unityVersion
                                      + $"\n System language : {Application.systemLanguage}"
                                      + "\n TetraSwap kernel : " + NeutronLevelManager.KernelName
                                      + "\n Kernel version : " + NeutronLevelManager.KernelDisplayVersion
                                      + $"\n Kernel version code : {NeutronLevelManager.KernelVersion}"
                                      + "\n Random generators : " + GetRandomGenerators()
                                      + $"\n Skins count : {GetResourceCount("Skins", "/-")}" 
                                      + $"\n Backgrounds count : {GetResourceCount("BGs")}" 
                                      + $"\n Musics count : {GetResourceCount("Musics")}" 
                                      + $"\n ElvoNex ID : {Prefs.Get("UserID", 0, false)}"
                                      + $"\n ElvoNex Pseudo : {Prefs.Get("Pseudo", "N/A", false)}"
                                      + $"\n Game License : {(Prefs.Get("Premium", false, false) ? "Premium" : "Free")}"
                                      + "\n OS : " + SystemInfo.operatingSystem
                                      + "\n GraphicsDeviceName : " + SystemInfo.graphicsDeviceName
                                      + "\n Device model : " + SystemInfo.deviceModel
                                      + "\n Device name : " + SystemInfo.deviceName
                                      + "\n Processor type : " + SystemInfo.processorType
                                      + $"\n Processor cores : {SystemInfo.processorCount}"
                                      + $"\n RAM size : {SystemInfo.systemMemorySize} Mo"
                                      + $"\n Graphics memory size : {SystemInfo.graphicsMemorySize} Mo";
        }

        private string GetRandomGenerators()
        {
            var text = "";
            
            // Each generator goes on its own indented line. An empty list yields an empty string.
            foreach (var generator in PlayButton.Generators) text += "\n - " + generator;

            return text;
        }
        
        /// <summary>
        /// Counts folder/0suffix, folder/1suffix and so on, stopping at the first missing index. A
        /// gap hides every later entry. With Skins/0/- and Skins/1/- present but Skins/2/- absent,
        /// the count is 2.
        /// </summary>
        private int GetResourceCount(string folder, string suffix = "")
        {
            var i = 0;
            
            while (true)
            {
                // Each asset is fully loaded just to test that it exists.
                var loaded = Resources.Load($"{folder}/{i}{suffix}");
            
                if (loaded == null) break;
            
                i++;
            }

            return i;
        }
    }
}
