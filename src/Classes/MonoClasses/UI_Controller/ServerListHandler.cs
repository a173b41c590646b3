using UnityEngine;

/// <summary>
/// Server list handler.
/// </summary>
public class ServerListHandler : MonoBehaviour {
	[SerializeField]
	private UIGrid listGrid;
	[SerializeField]
	private GameObject serverRowPrefab;
	[SerializeField]
	private UIEditablePopupList serverListManager;
	[SerializeField]
	private string playerPrefsKey_Default;
	[SerializeField]
	private string playerPrefsKey_List;
	
	// Use this for initialization
	void Start () {
		// The prefab is a disabled template in the scene; each clone is activated on its own.
		serverRowPrefab.SetActive(false);
		BuildEntrysFromServerList();
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// baut die PlayerPrefs ServerListe anhand er aktuellen EditablePopupListEntry
	/// </summary>
	private void BuildServerListFromEntrys () {
		string items = string.Empty;
		
		// Werte aus string holen
		for(int i = 0; i < listGrid.transform.childCount; i++){
			// Each URL gets a leading "|"; for example, rows "a" and "b" give "|a|b", trimmed
			// below to "a|b".
			items += "|"+listGrid.transform.GetChild(i).FindChild("InputServerURL").GetComponent<UIInput>().value;
		}
		
		// 1. stelle ist ein | zuviel
		if(items.Length > 0){
			items = items.Substring(1);
		}
		
		PlayerPrefs.SetString (playerPrefsKey_List, items);
		PlayerPrefs.Save();
		
		// Tells the popup list to reload after the new string has been saved.
		serverListManager.OnExternalPlayerPrefsKey_ListChange();
	}
	
	/// <summary>
	/// synchronisiert/initialisiert alle vorhandenen Einträge in der PlayerPrefs ServerListe
	/// </summary>
	private void BuildEntrysFromServerList () {
		// alte Liste zerstören
		for(int i = 0; i < listGrid.transform.childCount; i++){
			// Destroy only takes effect at the end of the frame, so childCount does not shrink
			// during this loop.
			Destroy(listGrid.transform.GetChild(i).gameObject);
		}
		
		// Werte aus Player Prefs holen
		string[] values = PlayerPrefs.GetString (playerPrefsKey_List).Split('|');
		
		// aufbauen
		for (int index = 0; index < values.Length; index++) {
			// ignore old|deleted entry| 
			if(values[index] != string.Empty && values[index] != "-"){
				GameObject listEntry = NGUITools.AddChild(listGrid.gameObject, serverRowPrefab);
				listEntry.SetActive(true);
				listEntry.transform.FindChild("InputServerURL").GetComponent<UIInput>().value = values[index];
			}
		}

		// später alle Widgets aligen
		listGrid.Invoke ("Reposition", Time.deltaTime);
	}
	
	/// <summary>
	/// Raises the enable event.
	/// hole dir alle Einträge, wenn man wieder zum Hauptmenü zurück kehrt
	/// </summary>
	void OnEnable () {
		BuildEntrysFromServerList();
	}
	
	/// <summary>
	/// misc
	/// wird bei einer änderung von ServerList aufgerufen
	/// lade die Liste neu
	/// </summary>
	public void OnServerListChanged () {
		BuildEntrysFromServerList();
	}
	
	/// <summary>
	/// misc
	/// wird bei einer änderung an InputLineEdit aufgerufen
	/// baut einen neuen String auf der wird in der PlayerPrefs gespeichert
	/// </summary>
	public void OnEntryChanged () {
		BuildServerListFromEntrys();
	}
	
	/// <summary>
	/// misc
	/// wird beim Entfernen eines Eintrags aufgerufen
	/// baut einen neuen String auf der wird in der PlayerPrefs gespeichert
	/// </summary>
	public void OnRemoveEntry () {
		// Removes the row holding the clicked button.
		Destroy(UIButton.current.transform.parent.gameObject);
		
		// verzögert anwenden
		Invoke ("BuildServerListFromEntrys", Time.deltaTime);
		// aktualisiere die Liste des Grids
		listGrid.Invoke ("Reposition", Time.deltaTime);
	}
}
