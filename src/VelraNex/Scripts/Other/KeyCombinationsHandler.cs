/*
 * Keeps bindings by id in a dictionary, built from serialized defaults and then overridden by the
 * XML file at GameSettings.pathKeyCombinations. The first instance becomes Instance, and the
 * static Check methods go through it, returning false when there is no instance or the id is
 * unknown. KeyCombinations and GetKeyCombo return copies. SaveTo writes every binding under a
 * KeyCombinations root.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class KeyCombinationsHandler : MonoBehaviour {
	[SerializeField]	KeyCombination[] defaultKeyCombinations;

	Dictionary<string, KeyCombination> dictKeyCombinations;

	[SerializeField]	bool				replaceSaved = false;
	static KeyCombinationsHandler		instance = null;

	public KeyCombination[] KeyCombinations { get {
		// Returns an empty array until a load has run.
		if (dictKeyCombinations == null) return new KeyCombination[0];
		KeyCombination[] result = new KeyCombination[dictKeyCombinations.Count];
		int idx = 0;
		foreach (var pair in dictKeyCombinations) {
			result[idx] = new KeyCombination(pair.Value);
			++idx;
		}
		return result;
	} }

	public static KeyCombinationsHandler Instance { get { return instance; } }

	void Start() {
		// Later instances remove their own component.
		if (!instance) {
			LoadDefaults();
			LoadFrom(GameSettings.pathKeyCombinations);
			instance = this;
		} else {
			Destroy(this);
			return;
		}
		// replaceSaved writes the loaded set back to the settings file.
		if (replaceSaved) {
			GameSettings.Init();
			SaveTo(GameSettings.pathKeyCombinations);
		}
	}
	void Update() {
	}

	public static bool Check(string id) {
		if (!instance) return false;
		if (!instance.dictKeyCombinations.ContainsKey(id)) {
			Debug.LogWarning("Unconfigured KeyCombination requested: " + id);
			return false;
		}
		return instance.dictKeyCombinations[id].Check();
	}

	public static bool Check(string id, KeyCombination.WhenEvent whenEvent) {
		if (!instance) return false;
		if (!instance.dictKeyCombinations.ContainsKey(id)) {
			Debug.LogWarning("Unconfigured KeyCombination requested: " + id);
			return false;
		}
		return instance.dictKeyCombinations[id].Check(whenEvent);
	}

	public void LoadDefaults() {
		dictKeyCombinations = new Dictionary<string, KeyCombination>();
		if (defaultKeyCombinations != null) {
			for (int idx = 0; idx < defaultKeyCombinations.Length; ++idx) {
				// Dictionary.Add throws on duplicate default IDs, and the default objects
				// themselves are stored in the dictionary.
				dictKeyCombinations.Add(defaultKeyCombinations[idx].ID, defaultKeyCombinations[idx]);
			}
		}
	}

	public void RegisterKeyCombo(KeyCombination keyCombination) {
		if (!dictKeyCombinations.ContainsKey(keyCombination.ID)) {
			dictKeyCombinations.Add(keyCombination.ID, keyCombination);
		} else {
			dictKeyCombinations[keyCombination.ID] = keyCombination;
		}
	}

	public void UpdateKeyCombo(KeyCombination keyCombination) {
		// Unknown ids are ignored, so rebinding never adds new entries.
		if (dictKeyCombinations.ContainsKey(keyCombination.ID)) {
			dictKeyCombinations[keyCombination.ID] = keyCombination;
		}
	}

	public KeyCombination GetKeyCombo(string id) {
		if (!dictKeyCombinations.ContainsKey(id)) return null;
		return new KeyCombination(dictKeyCombinations[id]);
	}

	public void SaveTo(string filePath) {
		// With no bindings or no path, nothing is written and any existing file is kept.
		if (dictKeyCombinations == null) return;
		if (dictKeyCombinations.Count == 0) return;
		if (string.IsNullOrEmpty(filePath)) return;
		XmlDocument xml = new XmlDocument();

		XmlDeclaration xmlDeclaration = xml.CreateXmlDeclaration("1.0", null, null);
		xml.AppendChild(xmlDeclaration);
		XmlElement root = xml.CreateElement("KeyCombinations");
		xml.AppendChild(root);

		foreach (var pair in dictKeyCombinations) {
			root.AppendChild(pair.Value.GetXmlElement(xml));
		}
		xml.Save(filePath);
	}

	public void LoadFrom(string filePath) {
		if (string.IsNullOrEmpty(filePath)) return;
		if (!File.Exists(filePath)) return;
		// Loading defaults first means a file with no KeyCombination elements leaves the defaults
		// in place.
		LoadDefaults();
		XmlDocument xml = new XmlDocument();
		// A null resolver stops external resources from being fetched while parsing.
		xml.XmlResolver = null;
		xml.Load(filePath);
		XmlNodeList list = xml.DocumentElement.GetElementsByTagName(KeyCombination.XmlTagName);
		if (list.Count > 0) {
			// A file with entries replaces every default, so ids missing from the file disappear.
			// For a duplicate id, the last entry wins.
			dictKeyCombinations.Clear();
			for (int idx = 0; idx  < list.Count; ++idx) {
				KeyCombination keyCombination = new KeyCombination(list[idx] as XmlElement);
				if (!dictKeyCombinations.ContainsKey(keyCombination.ID)) {
					dictKeyCombinations.Add(keyCombination.ID, keyCombination);
				} else {
					dictKeyCombinations[keyCombination.ID] = keyCombination;
				}
			}
		}
	}
}
