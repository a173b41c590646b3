/*
 * Displays the mission name, description, player status and win/fail conditions taken from a
 * MissionHandler. Before the first mission status check, player status is polled every half
 * second; from then on it refreshes only when OnMissionStatusChecked runs. Once OnWin or OnLoose
 * sets isFinal, later checks no longer overwrite the result labels.
 */
using UnityEngine;

public class GUI_Mission : MonoBehaviour {

	[SerializeField]
	private MissionHandler missionHandler;

	[SerializeField]
	private UILabel uiLMissionName;
	[SerializeField]
	private UILabel uiLMissionDesc;
	[SerializeField]
	private UILabel uiLMissionStatusWin;
	[SerializeField]
	private UILabel uiLMissionStatusFail;
	[SerializeField]
	private UILabel uiLPlayerStatus;
	private bool isFinal=false;
	private bool gameStarted = false;

	void Start() {
		InvokeRepeating("OnUpdatePlayerStatus", 0f, 0.5f);
	}
	
	// Update is called once per frame
	void Update () {

	}
	
	public void OnUpdatePlayerStatus() {
		if(missionHandler) {
			uiLPlayerStatus.text = missionHandler.PlayerStatus();
		}
	}
	
	public void OnMissionStatusChecked() {
		// The first check stops the half-second polling started in Start.
		if(!gameStarted) {
			CancelInvoke("OnUpdatePlayerStatus");
			gameStarted = true;
		}
		if(missionHandler) {
			uiLMissionName.text = missionHandler.AMissionName;
			uiLMissionDesc.text = missionHandler.AMissionDesc;
			OnUpdatePlayerStatus();
			if(NetworkMaster.Instance && !isFinal) {
				uiLMissionStatusWin.text = missionHandler.MissionStatusWin(NetworkMaster.LocalPlayer);
				uiLMissionStatusFail.text = missionHandler.MissionStatusFail(NetworkMaster.LocalPlayer);
			}
		}
	}

	public void OnWin() {
		isFinal=true;
		uiLMissionStatusWin.text = Localization.instance.Get("MUI-Won");
		uiLMissionStatusFail.text = string.Empty;
	}
	
	public void OnLoose() {
		isFinal=true;
		uiLMissionStatusWin.text = Localization.instance.Get("MUI-Loose");
		uiLMissionStatusFail.text = string.Empty;
	}
}
