using UnityEngine;
using System.Collections.Generic;

// This script is attached to a gameobject that is supposed to be vanish in the fog. Put this script to a child of the unit you want to scare away.
public class FogOfWarSubject : MonoBehaviour {

	// the shadow is left behind where the subject vanishes into the fog
	[SerializeField]
	private GameObject shadowPrefab;

	/// <summary>
	/// Maps player ID to the last time seen. -1 means permanently visible, and 0 means never seen.
	/// </summary>
	private Dictionary<int, float> lastTimeSeenBy;
	
	[SerializeField]
	private float desolveTime = 20;
	
	private GamePiece subjectGamePiece;

	private bool initialized = false;
	
	void Awake () {
		
		lastTimeSeenBy = new Dictionary<int, float>();
		
		if(NetworkMaster.LocalPlayer == null){
			
			// Without a local player there is nothing to hide, so the subject removes itself.
			Destroy(gameObject);
			return;
		}

		// This must be a child of a GamePiece. Otherwise the object is destroyed.
		subjectGamePiece = transform.parent.GetComponent<GamePiece>();

		if(subjectGamePiece == null){
			Destroy(gameObject);
			return;
		}
		if(NetworkMaster.Instance != null){
			AFPlayer[] players = NetworkMaster.Instance.GetAllPlayer();
			for(int i = 0; i < players.Length; i++){
				// Add throws if two players share an ID.
				lastTimeSeenBy.Add(players[i].ID, subjectGamePiece.FoWMode == GamePiece.FoWModes.visible ? -1 : 0);
			}
		}
	}
	
	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {

	}
	
	void FixedUpdate () {

		// Nothing runs until InitVisibility has been called.
		if(!initialized) return;
		
		if(subjectGamePiece.FoWMode == GamePiece.FoWModes.visible) return;
		
		// non-hostile pieces that are already shown need no further checks
		if(!subjectGamePiece.Owner.IsEnemyOf(NetworkMaster.LocalPlayer) && transform.parent.renderer.enabled == true){
			return;
		}
			
		// finall, look after visibility
		SetRendererStatus(IsVisibleFor(NetworkMaster.LocalPlayer, true));
	}

	public void InitVisibility(){
	
		if(subjectGamePiece.Owner == null){
			Debug.Log("FoW Init:" + transform.parent.name +" no owner set!");
			return;
		}
		
		if(NetworkMaster.Instance != null){
			AFPlayer[] players = NetworkMaster.Instance.GetAllPlayer();
			for(int i = 0; i < players.Length; i++){
				lastTimeSeenBy[players[i].ID] = subjectGamePiece.FoWMode == GamePiece.FoWModes.visible ? -1 : 0;
			}
			
			lastTimeSeenBy[subjectGamePiece.Owner.ID] = Time.time; // make sure owner can always see
		}

		// No shadow is left when the initial visibility is applied.
		SetRendererStatus(subjectGamePiece.Owner.IsLocalPlayer() || subjectGamePiece.FoWMode == GamePiece.FoWModes.visible, false);
		
		initialized = true;
	}

	public void SeenBy(AFPlayer player){
		// In fow mode the entry stores the sighting time. In discover mode one sighting reveals
		// the piece for good. Visible mode stores nothing.
		if(subjectGamePiece.FoWMode == GamePiece.FoWModes.fow){
			lastTimeSeenBy[player.ID] = Time.time;
		}else if(subjectGamePiece.FoWMode == GamePiece.FoWModes.discover){
			lastTimeSeenBy[player.ID] = -1;
		}
	}

	// Just tell me whether or not this opponent may see me
	public bool IsVisibleFor(AFPlayer player, bool considerAllies){
		
		try{
			if(subjectGamePiece.Owner == null){
				return false;
			}
		}catch{
			Debug.Log("AccError: subjectGamePiece.Owner");
			return false;
		}
		
		if(subjectGamePiece.FoWMode == GamePiece.FoWModes.visible){ return true; }
		
		if(!subjectGamePiece.Owner.IsEnemyOf(player)){
			return true;
		}

		if(!considerAllies)
			return CheckVisibility(lastTimeSeenBy[player.ID]);

		bool visible = false;
		// The piece is visible if any ally saw it recently.
		AFPlayer[] allies = NetworkMaster.Instance.GetAlliesOf(player);
		for(int i = 0; i < allies.Length && !visible; i++){
			visible = CheckVisibility(lastTimeSeenBy[allies[i].ID]);
		}
		return visible;
	}

	private bool CheckVisibility(float lastTimeSeen){
		if(lastTimeSeen == -1) return true; // if there's -1 it is supposed to be always discovered or revealed
		// A one-second window. A sighting at t = 10 counts until t reaches 11.
		if(lastTimeSeen + 1 > Time.time) // otherwise, if time has passed, he can't see me anymore
			return true;
		return false;
	}

	private void SetRendererStatus(bool status){
		SetRendererStatus(status, true);
	}
	
	private void SetRendererStatus(bool status, bool createShadow){
		// A parent without a renderer is never toggled.
		if(transform.parent.renderer == null)
			return;
		
		if(transform.parent.renderer.enabled == status) // no change
			return;
		
		if(!status && createShadow){
			if(subjectGamePiece != null && shadowPrefab != null){ // create shadow
				// if there's any shadow prefab
				GameObject shadow = Instantiate(shadowPrefab, transform.parent.position, Quaternion.identity) as GameObject;
				shadow.transform.localScale = new Vector3( subjectGamePiece.Radius, subjectGamePiece.Radius, subjectGamePiece.Radius);
				
				// clean up static shadows as well
				if(subjectGamePiece.Mobile){
					Destroy(shadow, desolveTime);
				}
			}
		}
		
		SetRenderStatusRecursiv( status, transform.parent);
	}
	
	private void SetRenderStatusRecursiv(bool status, Transform t){
		// Recursion stops at any child without a renderer, so its descendants are left unchanged.
		if(t.renderer == null){ return; }
		
		t.renderer.enabled = status;
		foreach(Transform child in t){
			// Children tagged Drone, CaUnit or MovementTarget are skipped, along with their whole
			// subtrees.
			if(child.tag != "Drone" && child.tag != "CaUnit" && child.tag != "MovementTarget") 
				SetRenderStatusRecursiv(status, child);
		}
	}
}
