using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Kombi aus UIPopupList und UIInput, bei dem die Auswahl des einen, die im anderen setzen kann.
/// Änderungen in der Liste werden durch eine PlayerPrefs Variable gespeichert
/// </summary>
public class UIEditablePopupList : MonoBehaviour
{
    // links to partnerskripts
    [SerializeField] private GameObject eventReciver;
    [SerializeField] private string functionName;

    [SerializeField] private UIInput inputField;
    [SerializeField] private UIPopupList popupList;

    // still have no better idea, than to handle a String in Prefs (yes! performance! but setting-saving isnt a thing of second ;) 
    [SerializeField] private string playerPrefsKey_Default;
    [SerializeField] private string playerPrefsKey_List;

    private string text;

    private bool inputHasFocus;  // variable to restore the mouse cursor if focus get loss


    /// <summary>
    /// Die ganze Kommunikation in dem Tool soll über das pure Textfeld erfolgen.
    /// Das setzen der Textes im Textfeld erfolgt dann einzig über das was gerade im Textfeld steht.
    /// Das hier ist nur eine internaes Walkaround.
    /// </summary>
    public String Text
    {
        set
        {
            text = value;
            // Only unseen entries are appended and persisted. Known entries skip storage but still
            // trigger the receiver below.
            if (popupList.items.Contains(text) == false)
            {
                popupList.items.Add(text);

                string prefListBuild = PlayerPrefs.GetString(playerPrefsKey_List, string.Empty);
                // The stored list is '|'-separated. A leading separator is dropped before
                // appending, so "|a" followed by "b" is saved as "a|b".
                if (prefListBuild.Length > 0 && prefListBuild.Substring(0, 1) == "|")
                {
                    prefListBuild = prefListBuild.Substring(1);
                }

                if (prefListBuild == string.Empty)
                {
                    PlayerPrefs.SetString(playerPrefsKey_List, text);
                }
                else
                {
                    PlayerPrefs.SetString(playerPrefsKey_List, prefListBuild + "|" + text);
                }

                PlayerPrefs.Save();
            }

            if (eventReciver != null)
            {
                eventReciver.SendMessage(functionName, value);
            }
        }

        get { return text; }
    }

    private void Start()
    {
        BuildListFromPlPList();
        // A stored default is applied only when it is non-empty. Otherwise the popup keeps its
        // scene value.
        if (PlayerPrefs.GetString(playerPrefsKey_Default) != String.Empty)
        {
            popupList.value = PlayerPrefs.GetString(playerPrefsKey_Default);
        }
    }

    private void Update()
    {
        // On the frame the input loses focus, its text is reset to the last committed value and
        // the cursor is set back to standard.
        if (inputHasFocus == true && inputField.isSelected == false)
        {
            inputField.value = text;
            UIMouseCursor.Set(UIMouseCursor.Mode.standart);
        }
        inputHasFocus = inputField.isSelected;
    }

    private void BuildListFromPlPList()
    {
        // Items are replaced only when a non-empty list is stored. Otherwise the items set in the
        // scene stay.
        if (PlayerPrefs.GetString(playerPrefsKey_List) != string.Empty)
        {
            string prefListBuild = PlayerPrefs.GetString(playerPrefsKey_List);
            string[] spl = prefListBuild.Split('|');

            popupList.items.Clear();

            if (spl.Length > 0)
            {
                for (int i = 0; i < spl.Length; i++)
                {
                    popupList.items.Add(spl[i]);
                }
            }
        }
    }


    public void OnInputChange()
    {
        Text = inputField.value;
    }


    public void OnPopupListChange()
    {
        // scheint nur noch bei userinteraktionen zu feuern, vorher manchmal auch im onstart event

        Text = popupList.value;
        // Copies the selection into the input so that both controls show the same text.
        inputField.value = Text;
    }

    public void OnExternalPlayerPrefsKey_ListChange()
    {
        BuildListFromPlPList();
    }
}
