using UnityEngine;

public class Btn_GrpStopAll : MonoBehaviour {
	
	/* local and remote references */
	[SerializeField] GroupGUI groupGUI;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnPress(bool isPressed) {
		if (isPressed) {
			LevelEngine.IgnoreInputs();
			
			groupGUI.ActiveGroup.StopAll();
			// After stopping, the group's position handler is reset to the group's average
			// position.
			groupGUI.ActiveGroup.PositionHandler.SetToAvgGroupPosition();
		}
	}
}
