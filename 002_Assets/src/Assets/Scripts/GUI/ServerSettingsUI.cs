/*
 * A settings panel for server address, cloud or local target, server config and control scheme.
 * Address and config changes take effect on Close: the address is written and the network client
 * recreated. A changed dropdown choice also forces that config key and downloads the enter JSON
 * again. Each time the panel opens, the dropdown is rebuilt from HostingServer.serverJson, where
 * option 0 is the default VersionKey and option i maps to key i - 1. After loading completes, the
 * fields re-read the client's current address and target.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Ralradex.Snake.Client;
using System.Collections.Generic;

using Facebook.Unity;

public class ServerSettingsUI : MonoBehaviour
{
    public TMP_InputField ServerAddress;
    public Toggle ServerTargetToggle;
    public Dropdown ServerDropdown;
    public Button CtrlButton;
    public TextMeshProUGUI CtrlButtonText;

    /// <summary>
    /// The dropdown index last applied; it starts at 0, the default entry.
    /// </summary>
    int serverIndex;

    public void Close()
    {
        SnakeClient.ServerAddress = ServerAddress.text;
        NetworkManager.Instance.RecreateClient();
        gameObject.SetActive(false);
        if (serverIndex != ServerDropdown.value) {
            serverIndex = ServerDropdown.value;
            // Dropdown value 2 selects keys[1], because entry 0 is the default.
            HostingServer.ForceUseConfig(serverIndex == 0 ? HostingServer.VersionKey : HostingServer.serverJson.keys[serverIndex - 1]);
            GameManager.instance.DownloadEnterJson();
        }
    }

    public void ToggleTargetServer()
    {
        if(ServerTargetToggle.isOn)
        {
            SnakeClient.TargetServer = ServerLocation.Cloud;
        }
        else
        {
            SnakeClient.TargetServer = ServerLocation.LocalNetwork;
        }

        // The address field can only be edited for the local network target.
        ServerAddress.interactable = (SnakeClient.TargetServer == ServerLocation.LocalNetwork);
    }

    void Start()
    {
        ServerAddress.text = SnakeClient.ServerAddress;
        ServerTargetToggle.isOn = (SnakeClient.TargetServer == ServerLocation.Cloud);

        LoadingUI.OnCompleted += OnLoadingCompleted;
    }

    void OnDestroy()
    {
        LoadingUI.OnCompleted -= OnLoadingCompleted;
    }

    void OnEnable() {
        // The dropdown is not rebuilt until the server JSON has been loaded.
        if (HostingServer.serverJson == null) return;
        ServerDropdown.ClearOptions();
        List<string> options = new List<string>();
        JSONObject serverJson = HostingServer.serverJson;
        options.Add("default: " + HostingServer.VersionKey);
        for (int i = 0; i < serverJson.keys.Count;i ++) {
            JSONObject child = serverJson.list[i];
            var dict = child.ToDictionary();
            string server;
            dict.TryGetValue("server", out server);
            string photon;
            dict.TryGetValue("photon", out photon);
            // Each option shows the key, then the server and photon values on indented lines.
            options.Add(serverJson.keys[i] + "\n\t\t" + server + "\n\t\t" + photon);
        }
        ServerDropdown.AddOptions(options);
        // The earlier choice is restored only while it is still within the rebuilt list.
        if (serverIndex < options.Count) {
            ServerDropdown.value = serverIndex;
        }
    }

    void OnLoadingCompleted()
    {
        ServerAddress.text = SnakeClient.ServerAddress;
        ServerTargetToggle.isOn = (SnakeClient.TargetServer == ServerLocation.Cloud);
    }

    public void OnSwapCtrlButton() {
        // The label shows the mode that is active after the switch.
        if (GameManager.instance.NormalCtrl) {
            CtrlButtonText.text = "JOYSTICK";
            GameManager.instance.NormalCtrl = false;
        }
        else {
            CtrlButtonText.text = "NORMAL";
            GameManager.instance.NormalCtrl = true;
        }
    }
}
