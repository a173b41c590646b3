/*
 * Stores a key binding: optional Ctrl, Shift and Alt plus a KeyCode, named by an id. It can test
 * Unity Input each frame, capture the combination currently pressed, and save and load itself as
 * XML attributes. When a key is set, Check requires the modifiers to match exactly. With
 * KeyCode.None the binding is modifier-only and fires on the first set modifier, in the order
 * Ctrl, Shift, Alt. GetActual is polled to record a new binding, and GetCombinationString turns a
 * binding into text such as "Ctrl+Shift+F1".
 */
using UnityEngine;
using System.Xml;

[System.Serializable]
public class KeyCombination {
	public const string XmlTagName = "KeyCombination";

	public enum WhenEvent {
		OnPress,
		OnRelease,
		While
	}

	[SerializeField] string id = string.Empty;
	[SerializeField] bool ctrl;
	[SerializeField] bool shift;
	[SerializeField] bool alt;
	[SerializeField] KeyCode keyCode;
	[SerializeField] WhenEvent defaultWhenEvent = WhenEvent.OnRelease;

	/// <summary>
	/// Shared cache of every KeyCode value, filled by the first constructor and scanned by
	/// GetActual.
	/// </summary>
	static KeyCode[]	validKeyCodes = null;

	public KeyCombination() { Init(); }
	public KeyCombination(KeyCombination b) {
		Init();
		this.id = b.id;
		this.ctrl = b.ctrl;
		this.shift = b.shift;
		this.alt = b.alt;
		this.keyCode = b.keyCode;
		this.defaultWhenEvent = b.defaultWhenEvent;
	}
	public KeyCombination(bool ctrl, bool shift, bool alt, KeyCode keyCode, string id, WhenEvent defaultWhenEvent) {
		Init();
		this.id = id;
		this.ctrl = ctrl;
		this.shift = shift;
		this.alt = alt;
		this.keyCode = keyCode;
		this.defaultWhenEvent = defaultWhenEvent;
	}
	public KeyCombination(XmlElement element) {
		Init();
		SetByXmlElement(element);
	}

	public string			ID { get { return id; } }
	public KeyCode			KeyCodeUsed { get { return keyCode; } }
	public WhenEvent		DefaultWhenEvent { get { return defaultWhenEvent;  } }

	private void Init() {
		if (validKeyCodes != null) return;
		validKeyCodes = System.Enum.GetValues(typeof(KeyCode)) as KeyCode[];
	}

	public bool Check() {
		return Check(defaultWhenEvent);
	}

	public bool Check(WhenEvent whenEvent) {
		if (keyCode != KeyCode.None) {
			// Modifiers must match exactly: a Shift+A binding does not fire while Ctrl is also
			// held.
			if (ctrl != (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))) return false;
			if (shift != (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) return false;
			if (alt != (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))) return false;
			switch (whenEvent) {
				case WhenEvent.OnPress: return Input.GetKeyDown(keyCode);
				case WhenEvent.OnRelease: return Input.GetKeyUp(keyCode);
				case WhenEvent.While: return Input.GetKey(keyCode);
				default: return false;
			}
		}
		// With no key set, only the first set modifier is tested, and the held state of the other
		// modifiers is ignored.
		if (ctrl) {
			switch (whenEvent) {
				case WhenEvent.OnPress: return ((Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl)));
				case WhenEvent.OnRelease: return ((Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl)));
				case WhenEvent.While: return ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)));
				default: return false;
			}
		}
		if (shift) {
			switch (whenEvent) {
				case WhenEvent.OnPress: return ((Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift)));
				case WhenEvent.OnRelease: return ((Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift)));
				case WhenEvent.While: return ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)));
				default: return false;
			}
		}
		if (alt) {
			switch (whenEvent) {
				case WhenEvent.OnPress: return ((Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt)));
				case WhenEvent.OnRelease: return ((Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.RightAlt)));
				case WhenEvent.While: return ((Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)));
			}
		}
		return false;
	}

	/// <summary>
	/// In modifier-only mode, holding any modifier returns a modifier-only combination at once.
	/// Otherwise it looks for a non-modifier key released this frame and pairs it with the held
	/// modifiers. It returns null when nothing qualifies, so callers poll every frame. The id and
	/// when-event are copied into the result.
	/// </summary>
	public KeyCombination GetActual(bool modifierOnly = false) {
		bool ctrl = (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl));
		bool shift = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
		bool alt = (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt));
		if (modifierOnly) {
			if (alt || shift || ctrl) {
				return new KeyCombination(ctrl, shift, alt, KeyCode.None, this.id, this.defaultWhenEvent);
			}
		}
		// Uses GetKeyUp, so a key is recorded when it is released.
		foreach (var key in validKeyCodes) {
			if (Input.GetKeyUp(key)) {
				if (key != KeyCode.LeftControl
					&& key != KeyCode.RightControl
					&& key != KeyCode.LeftShift
					&& key != KeyCode.RightShift
					&& key != KeyCode.LeftAlt
					&& key != KeyCode.RightAlt) return new KeyCombination(ctrl, shift, alt, key, this.id, this.defaultWhenEvent);
			}
		}
		return null;
	}

	/// <summary>
	/// The result takes its modifiers from the first argument, its key and when-event from the
	/// second, and the given id.
	/// </summary>
	public static KeyCombination Combine(KeyCombination modifier, KeyCombination keyCombo, string id) {
		KeyCombination result = new KeyCombination(keyCombo);
		result.ctrl = modifier.ctrl;
		result.shift = modifier.shift;
		result.alt = modifier.alt;
		result.id = id;
		return result;
	}

	public System.Xml.XmlElement GetXmlElement(System.Xml.XmlDocument xmlDoc) {
		XmlElement xmlKeyCombination = xmlDoc.CreateElement(KeyCombination.XmlTagName);
		xmlKeyCombination.SetAttribute("ID", id);
		xmlKeyCombination.SetAttribute("ModCtrl", ctrl ? "true" : "false");
		xmlKeyCombination.SetAttribute("ModShift", shift ? "true" : "false");
		xmlKeyCombination.SetAttribute("ModAlt", alt ? "true" : "false");
		xmlKeyCombination.SetAttribute("Key", keyCode.ToString());
		xmlKeyCombination.SetAttribute("DefaultWhenEvent", defaultWhenEvent.ToString());
		return xmlKeyCombination;
	}

	public void SetByXmlElement(System.Xml.XmlElement element) {
		// An element with any other tag name leaves the fields unchanged.
		if (element.Name == KeyCombination.XmlTagName) {
			this.id = element.GetAttribute("ID");
			this.ctrl = (element.GetAttribute("ModCtrl") == "true") ? true : false;
			this.shift = (element.GetAttribute("ModShift") == "true") ? true : false;
			this.alt = (element.GetAttribute("ModAlt") == "true") ? true : false;
			// Unknown names fall back to None and OnRelease. Enum.TryParse also accepts numeric
			// strings, and IsDefined rejects numbers that are not enum values.
			if (!System.Enum.TryParse(element.GetAttribute("Key"), out this.keyCode) || !System.Enum.IsDefined(typeof(KeyCode), this.keyCode)) {
				this.keyCode = KeyCode.None;
			}
			if (!System.Enum.TryParse(element.GetAttribute("DefaultWhenEvent"), out this.defaultWhenEvent) || !System.Enum.IsDefined(typeof(WhenEvent), this.defaultWhenEvent)) {
				this.defaultWhenEvent = WhenEvent.OnRelease;
			}
		}
	}

	/// <summary>
	/// Searches only direct children and takes the first one whose ID matches.
	/// </summary>
	public void SetByXmlElement(System.Xml.XmlElement elementRoot, string id) {
		XmlNodeList list = elementRoot.ChildNodes;
		if (list == null) return;
		if (list.Count == 0) return;
		for (int idx = 0; idx  < list.Count; ++idx) {
			if (list[idx].Name == KeyCombination.XmlTagName) {
				if ((list[idx] as XmlElement).GetAttribute("ID") == id) {
					SetByXmlElement((list[idx] as XmlElement));
					break;
				}
			}
		}
	}

	int ParseNumber(string valueStr, int fallback) {
		int result = 0;
		try {
			result = System.Convert.ToInt32(valueStr);
		}
		catch {
			result = fallback;
		}
		return result;
	}

	public string GetCombinationString() {
		string combinationStr = string.Empty;
		if (ctrl) combinationStr += "+Ctrl";
		if (shift) combinationStr += "+Shift";
		if (alt) combinationStr += "+Alt";
		if (keyCode != KeyCode.None) combinationStr += "+" + keyCode.ToString();
		// Example: Ctrl, Shift and F1 build "+Ctrl+Shift+F1", and Substring(1) drops the leading
		// plus. A binding with nothing set gives an empty string.
		return (combinationStr.Length > 0) ? combinationStr.Substring(1) : combinationStr;
	}
}
