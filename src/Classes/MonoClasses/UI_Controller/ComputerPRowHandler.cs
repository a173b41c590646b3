using UnityEngine;

/// <summary>
/// Computer player row handler. verteilt die änderung am computerspieler 
/// an die ServerLobby.
/// </summary>
public class ComputerPRowHandler : MonoBehaviour {
	[SerializeField]
	private ServerLobby serverlobby;
	
	/// <summary>
	/// Stays 0 until Init is called, and every change handler ignores slot 0.
	/// </summary>
	private int playerSlotNum;
	/// <summary>
	/// -1 until Init assigns the computer player's ID.
	/// </summary>
	private int playerID = -1;
	
	private UIPopupList uiPLDifficulty;
	private UIPopupList uiPLColor;
	private UIPopupList uiPLTeam;
	private UIPopupList uiPLSpawn;
		
	/// <summary>
	/// Awake this instance.
	/// find quickly the UIPopupLists
	/// </summary>
	void Awake () {
		// Child names must match exactly; if one is missing, FindChild returns null and
		// GetComponent throws.
		uiPLDifficulty = transform.FindChild("PopupList Difficulty").GetComponent<UIPopupList>();
		uiPLColor = transform.FindChild("PopupList PlayerColor").GetComponent<UIPopupList>();
		uiPLTeam = transform.FindChild("PopupList PlayerTeam").GetComponent<UIPopupList>();
		uiPLSpawn = transform.FindChild("PopupList PlayerSpawn").GetComponent<UIPopupList>();
	}
	
	/// <summary>
	/// Init the specified rownumber and computerID.
	/// </summary>
	/// <param name="rownumber">Rownumber.</param>
	/// <param name="computerID">Computer I.</param>
	public void Init (int rownumber, int computerID) {
		playerSlotNum = rownumber;
		playerID = computerID;
	}

	/// <summary>
	/// Raises the difficulty change event.
	/// </summary>
	public void OnDifficultyChange () {
		// Repeats the Awake lookup for a change event that arrives before Awake has run.
		if(uiPLDifficulty == null){
			uiPLDifficulty = transform.FindChild("PopupList Difficulty").GetComponent<UIPopupList>();
		}
		
		// Slot 0 is never forwarded, and neither is a row without a lobby reference.
		if(playerSlotNum == 0 ||
		   serverlobby == null || 
		   uiPLDifficulty == null){
			return;
		}
		
		serverlobby.OnComputerDifficultyChange (playerSlotNum, playerID, uiPLDifficulty.value);
	}

	/// <summary>
	/// Raises the color change event.
	/// </summary>
	public void OnColorChange () {
		if(uiPLColor == null){
			uiPLColor = transform.FindChild("PopupList PlayerColor").GetComponent<UIPopupList>();
		}
		
		if(playerSlotNum == 0 ||
		   serverlobby == null || 
		   uiPLColor == null){
			return;
		}
		
		serverlobby.OnComputerColorChange (playerSlotNum, playerID, uiPLColor.value);
	}

	/// <summary>
	/// Raises the spawn change event.
	/// </summary>
	public void OnSpawnChange () {
		if(uiPLSpawn == null){
			uiPLSpawn = transform.FindChild("PopupList PlayerSpawn").GetComponent<UIPopupList>();
		}
		
		if(playerSlotNum == 0 ||
		   serverlobby == null || 
		   uiPLSpawn == null){
			return;
		}
		
		serverlobby.OnComputerSpawnChange (playerSlotNum, playerID, uiPLSpawn.value);
	}

	/// <summary>
	/// Raises the team change event.
	/// </summary>
	public void OnTeamChange () {
		if(uiPLTeam == null){
			uiPLTeam = transform.FindChild("PopupList PlayerTeam").GetComponent<UIPopupList>();
		}
		
		if(playerSlotNum == 0 ||
		   serverlobby == null || 
		   uiPLTeam == null){
			return;
		}
		
		serverlobby.OnComputerTeamChange (playerSlotNum, playerID, uiPLTeam.value);
	}
}
