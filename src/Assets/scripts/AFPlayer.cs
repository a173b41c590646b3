/*
 * Holds one participant of a match (human, computer or environment) with its name, color, team,
 * spawn point, status and the units it owns. Each new instance takes its id from a static counter,
 * and that id drives equality, enemy checks, team keys and the comparison with
 * NetworkMaster.LocalPlayer. Callers add and remove units, and the class answers queries by
 * distance or by template name. MessageHandler sends in-game system messages either to the local
 * human's GUI, music and chat or to the AIPlayer that drives a computer player on this client.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class AFPlayer
{
	public enum Status { lobby, loading, waitingForGameStart, playing, dead, won };
	
	/// <summary>
	/// IsBuildingAI treats CompPirate differently from the other computer types: it is not counted
	/// as a building AI.
	/// </summary>
	public enum Type : int { enviroment, human, CompPirate, CompEasy, CompNormal, CompHard };
	public const string namePattern = "^.{3,20}$";	// 3 bis 20 zeichen
	private string playerName = "PlayerName";
	private int id;
	private NetworkPlayer nwPlayer;
	private string plColor = "White";
	private int spawnpoint = -1;
	private int teamID = 0;
	public Status status;
	private Type type = Type.human;
	private List<Unit> playerUnits;
	
	public AIPlayer aiPlayer;
	
	/// <summary>
	/// Maps a difficulty label to a computer type; any string other than the four listed yields
	/// CompPirate, the initial value.
	/// </summary>
	public static Type GetTypeFromString(string val){
		Type type = Type.CompPirate;
		switch(val){
		case "Pirate":
			type = Type.CompPirate;
			break;
		case "Easy":
			type = Type.CompEasy;
			break;
		case "Normal":
			type = Type.CompNormal;
			break;
		case "Hard":
			type = Type.CompHard;
			break;
		}
		return type;
	}
	/** Konstruktoren **/
	public AFPlayer() { Init(); }
	public AFPlayer(string name, NetworkPlayer player) { 
		Init();
		playerName = name;
		nwPlayer = player;
		// The locally saved color is used only when the given name equals the name stored under
		// PlayerName in PlayerPrefs; otherwise the color set by Init stays.
		if(playerName == PlayerPrefs.GetString("PlayerName")) plColor = PlayerPrefs.GetString("PlayerColor");
	}
	public AFPlayer(string name, NetworkPlayer player, int id) { 
		Init();
		playerName = name;
		nwPlayer = player;
		// The id given here replaces the one Init took from the counter, but the counter has still
		// advanced.
		this.id = id;
		if(playerName == PlayerPrefs.GetString("PlayerName")) plColor = PlayerPrefs.GetString("PlayerColor");
	}
	
	/// <summary>
	/// Shared by all instances; Init reads it and then increments it, so players built without an
	/// explicit id get 0, 1, 2 in creation order.
	/// </summary>
	private static int NextId = 0;
	
	/** getter und setter **/
	
	public int ID { get { return id; } }

	public string PlayerName {
		get { return playerName; }
		
		// Names outside 3 to 20 characters, or containing a line break that the dot does not
		// match, are ignored without error, and the old name stays.
		set {
			if( Regex.IsMatch(value, namePattern) )
				playerName = value;
		}
	}
	
	public string PColor {
		get { return plColor; }
		set {
			// Accepts only names listed in PlayerMaterial.validColors, compared case-sensitively;
			// any other value leaves the color unchanged.
			if( PlayerMaterial.IsValidColor(value) )
				plColor = value;	
		}
	}
	
	public NetworkPlayer NwPlayer {
		get { return nwPlayer; }
		set { nwPlayer = value; }
	}
	
	public int Spawnpoint {
		get { return spawnpoint; }
		set { spawnpoint = value; }
	}
	
	public int TeamID { 
		get { return teamID; } 
		set {
			// Values outside 0 to 4 are dropped silently; IsEnemyOf and TeamKey treat 0 as no
			// team.
			if(0 <= value && value <= 4) teamID = value;
		}
	}
	/** generates
	 * playerID for noTeams
	 * teamID for teams
	 * */
	public int TeamKey() {
		// Example: teamID 3 gives 3, and teamID 0 with id 2 gives 16. Multiplying by 8 keeps the
		// keys of teamless players with id 1 or more above the team range 1 to 4.
		if(teamID > 0) return teamID; else return id*8;
	}
	
	public Status PStatus {
		get { return status; }
		set { status = value; }
	}
	
	public Type playerType { 
		get { return type; } 
		set {
			type = value;
		} 
	}
	
	/** UnitControl Local Units **/
	public Unit[] PlayerUnits { get { return playerUnits.ToArray();  } }
	/// <summary>
	/// sqrRadius is a squared distance, so a radius of 10 is passed as 100. An empty templateName
	/// matches every unit; otherwise the whole unit name must equal it.
	/// </summary>
	public Unit[] PlayerUnitsNear(Vector3 position, float sqrRadius, string templateName = "") {
		List<Unit> units = new List<Unit>();
		foreach(Unit u in playerUnits) {
			if ( (u.transform.position-position).sqrMagnitude <= sqrRadius ){
				if(templateName == string.Empty || templateName == u.name) units.Add(u);
			}
		}
		return units.ToArray();
	}
	public int PlayerUnitCount { get { return playerUnits.Count;  } }
	public int PlayerUnitCountOf(string templateName) {
		int templateCount = 0;
		foreach(Unit u in playerUnits) {
			// Unlike PlayerUnitsNear, this drops the first five characters of the unit name before
			// comparing with templateName.
			if(u.name.Substring(5) == templateName) templateCount++;
		}
		return templateCount;
	}
	
	public void AddPlayerUnit(Unit u) {
		playerUnits.Add(u);
	}
	
	public void RemovePlayerUnit(Unit u) {
		playerUnits.Remove(u);
	}
	
	void Init() {
		// Reads the shared counter before incrementing it, so the first player gets id 0.
		id = NextId;
		NextId++;
		playerName = "PlayerName";
		plColor = "blue";
		spawnpoint = -1;
		teamID = 0;
		status = Status.lobby;
		type = Type.human;
		playerUnits = new List<Unit>();
	}
	
	public bool IsEnemyOf(AFPlayer other){
		// A player with the same id is never an enemy. Otherwise a teamless player on either side
		// is an enemy, and two players with teams are enemies only when their team numbers differ.
		if(id == other.id) return false;
		else {
			if( teamID == 0 || other.teamID == 0 ) return true;
			else if( teamID == other.teamID ) return false;
			else return true;
		}
	}
	
	public bool IsLocalPlayer() {
		if(NetworkMaster.LocalPlayer == null) return false;
		// Compares ids, not network identity. IsHandledByLocalClient compares the NetworkPlayer
		// instead, so it is also true for computer players hosted on this client.
		return id == NetworkMaster.LocalPlayer.ID;
	}
	
	public bool IsHandledByLocalClient(){
		if(NetworkMaster.LocalPlayer == null) return false;
		return nwPlayer == NetworkMaster.LocalPlayer.NwPlayer;
	}
	
	public bool IsEnviroment() { return type == Type.enviroment; }
	
	/// <summary>
	/// True only for CompEasy, CompNormal and CompHard.
	/// </summary>
	public bool IsBuildingAI() { return type != Type.human && type != Type.enviroment && type != Type.CompPirate; }
	
	/// <summary>
	/// Also counts enviroment and CompPirate as AI.
	/// </summary>
	public bool IsAI() { return type != Type.human; }
	
	public bool Equals(AFPlayer p) { return id == p.id; }
	
	public void MessageHandler(string messageText, Unit u, MCargo.CargoBox[] goods = null) {
		// The key is the text before the first '|'; for example "IGSM-NFuel|..." gives
		// "IGSM-NFuel". The full text is still passed to the GUI and to chat.
		string key = messageText.Split('|')[0];
		// Messages for a human reach the GUI only on that player's own client. Humans on other
		// clients, and computer players hosted elsewhere, ignore the message.
		if( type == Type.human && IsLocalPlayer() ) {
			switch(key) {
			case "IGSM-UnderAttack":
				MusicHandler.Instance.StartFightMusik();
				GUI_SysMessageHandler.Instance.Add("Attack", u, messageText);
				break;
			case "IGSM-Destroyed":
				MusicHandler.Instance.StartFightMusik();
				GUI_SysMessageHandler.Instance.Add("Destroyed", u, messageText);
				break;
			case "IGSM-NFuel":
				GUI_SysMessageHandler.Instance.Add("LowFuel", u, messageText);
				break;
			case "IGSM-NFuelM":
			case "IGSM-NAmoM":
			case "IGSM-NRepM":
			case "IGSM-NEnergyM":
				GUI_SysMessageHandler.Instance.Add("DroneRange", u, messageText);
				break;
			case "IGSM-ConNSpace":
			case "IGSM-DMNMass":
			case "IGSM-DroneNMass":
			case "IGSM-FuelNMass":
			case "IGSM-AmoNMass":
			case "IGSM-EnergyNMass":
			case "IGSM-RepNMass":
			case "IGSM-BuildNMass":
			case "IGSM-MainNMass":
			case "IGSM-ConNCargo":
				GUI_SysMessageHandler.Instance.Add("LowMass", u, messageText);
				break;
			case "IGSM-NEnergy":
			case "IGSM-MainNEnergy":
				GUI_SysMessageHandler.Instance.Add("LowEnergy", u, messageText);
				break;
			case "IGSM-BadTarget":
			case "IGSM-BadTowTarget":
			case "IGSM-NMove":
			case "GUI-GA":
			case "GUI-GP":
				Chat.Instance.AddNewSystemMessage(messageText);
				break;
			default:
				Debug.Log("Unkown SysMsg key:"+key);
				GUI_SysMessageHandler.Instance.Add("SM-Default", u, messageText);
				break;
			}
		} else if( type != Type.human && IsHandledByLocalClient() ) {
			// The AIPlayer is looked up once and then cached. If the lookup returns null, this
			// message is dropped and the lookup runs again on the next message.
			if(aiPlayer == null) aiPlayer = AIPlayer.FindAIPlayerFor(this); // Player ist neu angelegt worden
			if(aiPlayer != null) aiPlayer.MsgHandler(key, u, goods);
		}
	}
	
	public override string ToString() {
		return "Pl:" + playerName + "["+ id +"] Nw:" + nwPlayer.ToString() + "(" + playerType.ToString() + ") Color:" + plColor + "Team:" + teamID;
	}
}
