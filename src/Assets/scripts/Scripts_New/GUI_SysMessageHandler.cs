/*
 * Acts as a singleton that spawns system-message objects from prefabs chosen by string key, with
 * keys and prefabs paired by index. New messages start at startPoint and are kept in order of
 * arrival, so a message can ask for the one before it. If startPoint or endPoint is missing, or
 * the key and prefab arrays are empty or unequal in length, Start removes the component. The end
 * point can be recomputed from the screen height each time a message is added.
 */
using UnityEngine;

public class GUI_SysMessageHandler : MonoBehaviour {
	
	[SerializeField]
	Transform startPoint;
	[SerializeField]
	Transform endPoint;
	public Transform EndPoint{get{ return endPoint; }}
	[SerializeField]
	float messageMoveSpeed = 50;
	public float MessageMoveSpeed{get{ return messageMoveSpeed; }}
	[SerializeField]
	float messageMargin = 2;
	public float MessageMargin{get{ return messageMargin; }}
	[SerializeField]
	int unusableScreenHeight;
	[SerializeField]
	string[] keys;
	[SerializeField]
	GameObject[] messagePrefabs;
		
	static GUI_SysMessageHandler instance;
	public static GUI_SysMessageHandler Instance{get{return instance;}}
	BetterList<SysMessage> messages;


	void Awake(){
		if( instance == null ){
			instance = this;
		}
		messages = new BetterList<SysMessage>();
	}

	// Use this for initialization
	void Start () {
		// Destroy(this) removes only this component, not its GameObject.
		if( startPoint == null )
			Destroy( this );
		if( endPoint == null )
			Destroy( this );
		if( keys.Length != messagePrefabs.Length )
			Destroy( this );
		if( keys.Length < 1 )
			Destroy( this );
		SetEndPoint();
	}

	void OnDestroy(){
		if( instance == this ){
			instance = null;
		}
		if( messages != null ){
			messages.Release();
		}
	}

	// Update is called once per frame
	void Update () {
	}

	public void Add( string key, Unit u, string toolTipText ){
		for( int i = 0; i < keys.Length; i++){
			if( keys[i] == key ){
				Add( messagePrefabs[i], u, toolTipText );
				return;
			}
		}
		// An unknown key falls back to prefab 0, with "SM-Default|" put in front of the tooltip
		// text, and the key is logged.
		Add( messagePrefabs[ 0 ], u, "SM-Default|" + toolTipText ); //0 is default
		Debug.Log( "Missing msgKey:" + key );
	}

	public void Add( GameObject messagePrefab, Unit u, string toolTipText ){

		//don't add same key messages
		for( int i = 0; i < messages.size; i++){
			// A message is skipped when an existing one already matches on both unit and text.
			if(messages[i].Equals( u, toolTipText ) ){
				return;
			}
		}

		// The end point is refreshed before each spawn so that a changed screen height is picked
		// up.
		SetEndPoint();
		GameObject go = NGUITools.AddChild( this.gameObject, messagePrefab );
		go.transform.localPosition = startPoint.localPosition;
		SysMessage sysMess = go.GetComponent<SysMessage>();
		sysMess.Init( u, toolTipText );
		messages.Add( sysMess );

	}

	public void Remove( SysMessage message ){
		messages.Remove( message );
		Destroy( message.gameObject );
	}

	public int IndexOf( SysMessage a ){
		
		for( int i = 0; i < messages.size; i++){
			if( messages[i] != null )
			if( messages[i] == a){
				return i;
			}
		}
		return -1;
	}

	public SysMessage Privious( SysMessage a ){
		int i = IndexOf( a );
		// Returns null for the first message, and for a message not in the list, because IndexOf
		// returns -1.
		if( i < 1 )
			return null;
		return messages[i-1];
	}

	void SetEndPoint(){
		// Places the end point straight below the start point. Example: a screen height of 1080
		// with 200 unusable puts it 880 units lower. When the value is 0 or less, the scene's end
		// point is kept.
		if( unusableScreenHeight > 0 )
			endPoint.transform.localPosition = new Vector3( startPoint.transform.localPosition.x, startPoint.transform.localPosition.y - ( Screen.height - unusableScreenHeight ), 0 );
	}
}
