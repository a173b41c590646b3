/*
 * Places a screen-space icon over a group of units. Each frame it averages the members' screen
 * positions, moves itself 20 pixels down and left of that point, clamps itself inside the camera's
 * pixel area and shows the member count. Once a group that has had members is empty, the icon
 * destroys itself. Presses select the group or center the camera, depending on which key
 * combination is held.
 */
using UnityEngine;

/// <summary>
/// Visual represantation of a UnitGroup
/// </summary>
public class StratGroupIcon : MonoBehaviour {
	UnitGroup	uGroup;
	public UnitGroup UGroup {
		get { 
			// The group is created lazily so callers can reach it before Awake runs, and Awake
			// keeps that same instance because of its own null check.
			if (uGroup == null) uGroup = new UnitGroup(this);
			return uGroup;
		}
	}

	UILabel		uiLGId;
	UILabel		uiLGMCount;
	UISprite	uiSBG;
	
	// ----------------------------
	Vector3		avgScreenPos = Vector3.zero; 
	public Vector3 ScreenPos { get { return avgScreenPos; } }

	// ----------------------------

	void Awake () {
		uiLGId = transform.FindChild("Lable_GroupID").GetComponent<UILabel>();
		uiLGMCount = transform.FindChild("Lable_GroupMCount").GetComponent<UILabel>();
		uiSBG = transform.FindChild("BG").GetComponent<UISprite>();
		if (uGroup == null) uGroup = new UnitGroup(this);
		GroupId = 0;
	}

	void Update () {
		if (uGroup == null) {
			Destroy(gameObject);
			return;
		}
		// Only an empty group that reports HadMembers removes the icon, so a new group that starts
		// empty keeps it.
		if (uGroup.Count == 0 && uGroup.HadMembers == true) {
			Destroy(gameObject);
			return;
		}
		avgScreenPos = uGroup.GetAvgScreenPos();
		// Example: an average x of 300.4 gives Ceil(280.4) = 281, which is then limited to between
		// 0 and the screen width minus the background's width (984 for a 1024-pixel screen and a
		// 40-wide background).
		transform.localPosition = new Vector3(
			Mathf.Clamp(Mathf.Ceil(avgScreenPos.x - 20.0f), 0.0f, Camera.main.pixelWidth - uiSBG.transform.localScale.x),
			Mathf.Clamp(Mathf.Ceil(avgScreenPos.y - 20.0f), 0.0f, Camera.main.pixelHeight - uiSBG.transform.localScale.y),
			transform.localPosition.z
		);

		this.MemberCount = uGroup.Count;
	}

	public void Init() {
	}

	// ----------------------------
	public int MemberCount
	{
		set {
			uiLGMCount.text = value.ToString();
		}
	}

	public int GroupId {
		set {
			// Zero clears the label, and any other id is shown after the localized prefix.
			uiLGId.text = (value != 0) ? Localization.instance.Get("SUI-SGIGID") + value.ToString() : string.Empty;
		}
	}
	// ----------------------------

	void OnPress(bool isPressed) {
		if (!isPressed || uGroup == null) return;
		LevelEngine.IgnoreInputs();
		// The two checks are independent, so one press can both select the group and center the
		// camera on it.
		if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress)) {
			LevelEngine.Instance.SelectActiveGroup(this);
		}
		if (KeyCombinationsHandler.Check("CenterOnTarget", KeyCombination.WhenEvent.OnPress)) {
			CamMovement.Instance.setCenterHard(uGroup.GetAvgMapPos());
		}
	}
}
