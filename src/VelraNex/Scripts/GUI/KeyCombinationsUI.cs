/*
 * Settings panel that lists every binding in a grid and rebinds one on request. OnSetCombo picks
 * the binding named by the clicked row's localize key. Update waits for the left mouse release,
 * then polls GetActual each frame until a combination is captured, updates the handler, saves to
 * the GameSettings path and redraws.
 */
using UnityEngine;

public class KeyCombinationsUI : MonoBehaviour {
	[SerializeField]	KeyCombinationsHandler	keyCombinationsHandler;
	[SerializeField]	UIGrid					keyCombinationsGrid;
	[SerializeField]	GameObject				keyCombinationRowPrefab;
	[SerializeField]	GameObject				buttonReset;

	KeyCombination			keyComboToSet;
	bool					listenForKey;

	void Start() {
		GameSettings.Init();
		// The prefab stays hidden, and each clone is activated when it is added.
		keyCombinationRowPrefab.SetActive(false);
		ReDraw();
	}

	void Update() {
		if (keyComboToSet != null) {
			if (!listenForKey) {
				// Waiting for the click's release keeps Mouse0 from being captured, because
				// GetActual scans every key code for a release.
				if (Input.GetKeyUp(KeyCode.Mouse0)) listenForKey = true;
			} else {
				// Bindings without a key are captured as modifier-only bindings.
				KeyCombination keyComboActual = keyComboToSet.GetActual((keyComboToSet.KeyCodeUsed == KeyCode.None));
				if (keyComboActual != null) {
					keyComboToSet = null;
					listenForKey = false;
					keyCombinationsHandler.UpdateKeyCombo(keyComboActual);
					keyCombinationsHandler.SaveTo(GameSettings.pathKeyCombinations);
					ReDraw();
				}
			}
		}
	}

	void ReDraw() {
		// Clear grid
		for (int idx = 0; idx < keyCombinationsGrid.transform.childCount; ++idx) {
			GameObject.Destroy(keyCombinationsGrid.transform.GetChild(idx).gameObject);
		}

		// Fill grid
		var keyCombos = keyCombinationsHandler.KeyCombinations;
		for (int idx = 0; idx < keyCombos.Length; ++idx) {
			GameObject comboRowGO = NGUITools.AddChild(keyCombinationsGrid.gameObject, keyCombinationRowPrefab);
			comboRowGO.SetActive(true);
			comboRowGO.transform.FindChild("LabCombo").GetComponent<UILabel>().text = keyCombos[idx].GetCombinationString();
			// The ID serves both as the localization key and as the lookup key used by OnSetCombo.
			comboRowGO.transform.FindChild("LabComboName").GetComponent<UILocalize>().Key = keyCombos[idx].ID;
		}
		keyCombinationsGrid.Reposition();
	}

	public void OnReset() {
		keyCombinationsHandler.LoadDefaults();
		keyCombinationsHandler.SaveTo(GameSettings.pathKeyCombinations);
		ReDraw();
	}

	public void OnSetCombo() {
		listenForKey = false;
		keyComboToSet = keyCombinationsHandler.GetKeyCombo(UIButton.current.transform.FindChild("LabComboName").GetComponent<UILocalize>().Key);
	}
}
