/*
 * Decides whether the player falls under GDPR and, if so, asks for consent before the
 * TapDaq_Wrapper plugins start. ConsentCheck is a coroutine. On the first run it asks a
 * geolocation web service whether the device's IPv4 address is in the EU; later runs reuse the
 * stored flag. An EU result opens the consent popup and waits until it closes. The popup's check
 * icon and continue button follow checkEnabled, and ContinueButton closes the popup only when the
 * box is ticked. onComplete gets -1 when the lookup fails, 1 outside the EU, and the popup's tick
 * state otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using TMPro;
using UnityEngine.Networking;
using System.Collections.Generic;
using MiniJSON_LBF;

public class GDPRConsentMenu : MonoBehaviour
{
    public Image checkIcon;
    public Button continueButton;
    public float checkDisabledAlpha = 0.5f;
    public float continueDisabledAlpha = 0.5f;
    TextMeshProUGUI continueText;
    bool isOpen;
    bool checkEnabled;
    
    public static IEnumerator ConsentCheck(UnityAction onScreenOpen = null, UnityAction<int> onComplete = null)
    {
        // -1 means unknown. The lookup callback sets 1 or 0; the failure callback leaves -1.
        int subjectToGDPR = -1;
        if (!SaveData.GDPRStatusKnown)
        {
            var IPCheck = IPisEU(GetIP(), s => subjectToGDPR = (s) ? 1 : 0, () => { });
            // Steps through the lookup's own yields, so this coroutine waits on the web request
            // without starting a nested coroutine.
            while (IPCheck.MoveNext())
                yield return IPCheck.Current;
        }
        else
        {
            subjectToGDPR = (TapDaq_Wrapper.SubjectToGDPR) ? 1 : 0;
        }

        // Lookup failed: the stored consent stays as it was, the plugins are still started, and
        // the caller is told -1.
        if (subjectToGDPR == -1)
        {
            onComplete?.Invoke(-1);
            if (!TapDaq_Wrapper.trueInitRun)
                TapDaq_Wrapper.InitPlugins();
            yield break;
        }
        if (subjectToGDPR == 1)
        {
            if (!SaveData.GDPRStatusKnown)
            {
                // A first-time EU player starts unticked, so Open shows the box cleared and
                // continue disabled.
                TapDaq_Wrapper.ConsentToGDPR = false;
                PlayerPrefs.Save();
            }
            TapDaq_Wrapper.SubjectToGDPR = true;
            var self = Instantiate(Resources.Load<GameObject>("UI/Screens/Pop22_GDPR"), CanvasController.self.transform).GetComponent<GDPRConsentMenu>();
            self.Open();
            onScreenOpen?.Invoke();
            while (self.isOpen) yield return null;
            // Stores the tick state the popup closed with.
            TapDaq_Wrapper.ConsentToGDPR = self.checkEnabled;
            if (!TapDaq_Wrapper.trueInitRun)
                TapDaq_Wrapper.InitPlugins();
            onComplete?.Invoke(self.checkEnabled ? 1 : 0);
        }
        else
        {
            TapDaq_Wrapper.SubjectToGDPR = false;
            onComplete?.Invoke(1);
        }
        PlayerPrefs.Save();
        yield return null;
    }

    static string GetIP()
    {
        var result = "";
        // Keeps the last IPv4 unicast address found across all adapters; the result is empty when
        // there is none.
        foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
        {
            foreach (var addr in adapter.GetIPProperties().UnicastAddresses)
            {
                if (addr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    result = addr.Address.ToString();
            }
        }
        if (Debug.isDebugBuild) Debug.Log($"IPV4Adress: {result}");
        return result;
    }

    static IEnumerator IPisEU(string ip, UnityAction<bool> onComplete, UnityAction onFailure = null )
    {
        // The address is appended as the query string.
        using (var req = UnityWebRequest.Get("http://www.geoplugin.net/json.gp?" + ip))
        {
            yield return req.SendWebRequest();

            if (req.isNetworkError || req.isHttpError)
            {
                if(Debug.isDebugBuild) Debug.LogError("Error retrieving Country code: " + req.error);
                onFailure?.Invoke();
            }
            else
            {
                if (Debug.isDebugBuild) Debug.Log("Retrieved: " + req.downloadHandler.text);
                IDictionary data = Json.Parser.Parse(req.downloadHandler.text) as IDictionary;
                // Only the geoplugin_inEU key counts, and only the string "1" means inside the EU;
                // a reply without the key, or one that is no object, is a failure.
                if (data != null)
                foreach(var o in data.Keys)
                {
                    if((string)o == "geoplugin_inEU")
                    {
                        onComplete(data["geoplugin_inEU"].ToString() == "1");
                        yield break;
                    }
                }
                onFailure?.Invoke();
            }
        }
    }

    public void Open(IDictionary data = null)
    {
        if (continueText == null) continueText= continueButton.GetComponentInChildren<TextMeshProUGUI>(true);
        isOpen = true;
        checkEnabled = TapDaq_Wrapper.ConsentToGDPR;
        checkIcon.color = new Color(checkIcon.color.r, checkIcon.color.g, checkIcon.color.b, checkEnabled ? 1 : checkDisabledAlpha);
        continueText.color = new Color(continueText.color.r, continueText.color.g, continueText.color.b, checkEnabled ? 1 : continueDisabledAlpha);
        continueButton.enabled = checkEnabled;
    }

    public void OpenPrivacyPolicy()
    {
        Application.OpenURL("https://midarel.com/privacy-policy/");
    }

    public void ToggleCheck()
    {
        checkEnabled = !checkEnabled;
        checkIcon.color = new Color(checkIcon.color.r, checkIcon.color.g, checkIcon.color.b, checkEnabled?1:checkDisabledAlpha);
        continueText.color = new Color(continueText.color.r, continueText.color.g, continueText.color.b, checkEnabled?1: continueDisabledAlpha);
        continueButton.enabled = checkEnabled;
    }

    public void ContinueButton()
    {
        if (!checkEnabled) return;
        isOpen = false;
        gameObject.SetActive(false);
    }
}
