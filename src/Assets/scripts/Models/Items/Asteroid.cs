using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

/// <summary>
/// stationObjs runs parallel to stationSlots. A null entry marks a free slot.
/// </summary>
public class Asteroid : GamePiece {


	[SerializeField]
	private GameObject[] stationSlots;
	
	private GameObject[] stationObjs;
	//we will use the asteroids orbit animation for more natural rotation 
	private float yRotation;
	[SerializeField]
	private Vector3 rotationOffset;
	[SerializeField]
	private Vector2 yRotationRndLimit;
	public int unminiedMass;
	
	
	//UI
	private string toolTipText;
	
	//this list is for all the asteroids on the map, so that player can request it, getting all the asteroids he knows
	private static BetterList<Asteroid> asteroids;
	/// <summary>
	/// Returns a copy. The list exists only after the first Awake, so this is null-dereferenced
	/// before then.
	/// </summary>
	public static Asteroid[] Asteroids {
		get { return asteroids.ToArray(); }
	}
	
	void Awake () {
		base.Awake(); //unit class has some awake to perform
		
		if(asteroids==null){ //if the funrray dont exists
			asteroids = new BetterList<Asteroid>(); //start it empty
		}
		
		//init station objects
		stationObjs = new GameObject[stationSlots.Length];
		
		//set initial ownership
		owner = NetworkMaster.EnviromentPlayer;
		
	}
	
	
	void Start () {

		// only set up the rotation here if it is a local match
		if(Network.peerType == NetworkPeerType.Disconnected){
			//random rotation:
			if((yRotationRndLimit.x!=0f)||(yRotationRndLimit.y!=0f)){ //if we have a random y rotation we set it and set that
				// Only runs with no network peer. Otherwise rotationOffset keeps its serialized or
				// customized value.
				rotationOffset.y = Random.Range(yRotationRndLimit.x,yRotationRndLimit.y);
			}else{
				rotationOffset.y = 0f;
			}
			
			initRotationAnim(); // set the rotation for the animation
		}


		#region required toolTip
		// The tooltip shows only if the localized text differs from the key itself. [br] and [2]
		// are fixed and filled once here; [1] and [3] change, so they are filled each time it is
		// shown.
		toolTipText = Localization.instance.Get("IGAstTT");
		toolTipText=toolTipText.Replace("[br]","\n");
		toolTipText=toolTipText.Replace("[2]",stationSlots.Length.ToString());
		#endregion
		
		fowSubject.InitVisibility();
		
		//registring the asteroid
		asteroids.Add(this);
	}




	//method for the customization of the asteroid, at the start the game
	//material customization
	public void CustomizeMat(Material newMat){ // a materia is passed from the genarator
		renderer.sharedMaterial = newMat;
	}
	
	//scale of the asteroid
	public void CustomizeScale(float scale){
		// Compounds: radius 5 scaled by 2 twice becomes 20, while localScale ends at 2 because it
		// is set absolutely.
		radius *= scale;
		this.transform.localScale = new Vector3(scale,scale,scale);
	}
	
	//amount
	public void CustomizeMass(int newMassAmount){
		unminiedMass = newMassAmount;
	}
	[RPC] public void CustomizePos(Vector3 pos){
		this.transform.position = pos;
	}
	
	//animation rotation
	public void CustomizeRotationAnim(Vector3 newRotation){
		rotationOffset = newRotation;
		initRotationAnim();
	}
	public Vector3 GetRotationAnim(){
		return rotationOffset;
	}
	
	[RPC] public void CustomizeInit(int newMassAmount, Vector3 newRotation, float scale){ //initialize all the parameters of the asteroid
		CustomizeScale(scale);
		CustomizeMass(newMassAmount);
		CustomizeRotationAnim(newRotation);
	}
	public void CustomizeFull(Material newMat, int newMassAmount, Vector3 newRotation, float scale){ //initialize all the parameters of the asteroid
		CustomizeMat(newMat);
		CustomizeScale(scale);
		CustomizeMass(newMassAmount);
		CustomizeRotationAnim(newRotation);
	}
	//end of asteroite customization methods




	//we need to set the asteroid to rotate "how the orbit does" stablishin gthe original rotation
	//the indexes here create a locck rotation around x,y,and z axes if you want to change some of then you sould comment the others
	void initRotationAnim(){
		// Rotate is relative, so every call adds x and z tilt on top of the current rotation.
		// Start and CustomizeRotationAnim both call it.
		transform.Rotate(rotationOffset.x,0,rotationOffset.z); //first we need to set the initial rotation witch is random in the y axes
		yRotation = rotationOffset.y; // this attribute has the rotation wi hich we will rotate over the y axes during the game
	}


	//here we ask the state to say if wr rotate or not the roids
	void Update () {
		//update where rotates the asteroid
		// do not rotate if it is in enviroment mode 
		if(yRotation!=0f && owner.IsHandledByLocalClient()){
			// yRotation is degrees per second. Only the client that handles the owner spins the
			// asteroid.
			transform.Rotate(0, yRotation*Time.deltaTime, 0); //default y rotation
		}
	}
	
	void OnMouseEnter(){
		// Shows after a one second hover. Leaving earlier cancels it.
		Invoke("ShowTooltip",1.0f);
	}
	void OnMouseExit(){
		CancelInvoke("ShowTooltip");
	}
	
	void ShowTooltip(){
		if(toolTipText=="IGAstTT" || NetworkMaster.LocalPlayer==null){ //if the text is not localized or there is no local player, we dont show the tooltip
			return;
		}
	
		// The "#.##" format drops a leading zero, so 0.5 prints as ".5".
		string finalText = toolTipText.Replace("[1]",(Camera.main.transform.position-transform.position).magnitude.ToString("#.##"));
		
		finalText=finalText.Replace("[3]",NumberOfSlotsOcupyedBy(NetworkMaster.LocalPlayer).ToString());
		
		UITooltip.ShowText(finalText);
	}
	
	//here we destroy all the objects that belong to the asteroid
	void OnDestroy(){
		if(stationObjs != null){
			for(uint i=0;i<stationObjs.Length;++i){ //we go throug every slot
				if(stationObjs[i]!=null){
					Destroy(stationObjs[i]);
				}
			}
		}
		//Inform FOW to remove us from the known roids
		asteroids.Remove(this);
	}
	
	#region station methods
	// ask the first free slot. (0<=slot<stationSlots.Length)
	public int GetSlotIndex(){
		// Returns the first free slot in slot order, or -1 when every slot is taken.
		for(int i = 0; i < stationObjs.Length; ++i){
			if(stationObjs[i] == null) {
				return i;
			}
		}
		return -1;
	}
	// ask the closest free slot. (0<=slot<stationSlots.Length)
	public int GetSlotIndexNear(Vector3 position){
		float minDist = float.MaxValue;
		int indexClosest = -1;
		for(int i = 0; i < stationObjs.Length; ++i){
			if(stationObjs[i] == null) {
				// Squared distance is enough for the comparison. Stays -1 when no slot is free.
				float distance =(stationSlots[i].transform.position - position).sqrMagnitude;
				if(distance < minDist) {
					minDist = distance;
					indexClosest = i;
					
				}
			}
		}
		return indexClosest;
	}
	
	// parent the transform in the slot. 
	public void ParentToSlotIndex(Transform tr, int slotIndex){
		// An object already in the slot is neither moved nor rotated.
		if(tr.parent == stationSlots[slotIndex].transform)
			return;
		
		tr.position = stationSlots[slotIndex].transform.position;
		tr.rotation = stationSlots[slotIndex].transform.rotation;
		tr.parent = stationSlots[slotIndex].transform;
	}
	
	//	method to add phantoms to the asteroid position
	public GameObject addPhantom(GameObject phantom, int slotIndex){
		// The phantom gets the slot's pose but is parented to the asteroid, not the slot. It
		// returns null when the slot is taken. slotIndex is not range-checked.
		if(stationObjs[slotIndex] == null){
			phantom.transform.position = stationSlots[slotIndex].transform.position;
			phantom.transform.rotation = stationSlots[slotIndex].transform.rotation;
			phantom.transform.parent = transform;
			stationObjs[slotIndex] = phantom;
			return phantom;
		}
		return null;
	}
	
	// Add station at a free slot, return the new station or null if no slot is free.
	public GameObject addStation(GameObject station){
		for(int i = 0; i < stationObjs.Length; ++i){
			if(stationObjs[i] == null) {
				stationObjs[i] = (GameObject) Instantiate(station,stationSlots[i].transform.position,stationSlots[i].transform.rotation);
				stationObjs[i].transform.parent = transform;
				return stationObjs[i];
			}
		}
		return null;
	}

	// Replace the station at the given slot , return the success. 
	// for any unit station, whether is phantom or not is deleted safely
	// and registred on the slot.
	public bool replaceStation(int slotIndex, GameObject newStation){
		if (slotIndex >= stationObjs.Length || slotIndex < 0)
			return false;
		
		if(stationObjs[slotIndex] == null) {
			return false;
		}
		
		// The unit is told first. Destroy only takes effect at the end of the frame.
		Unit u = stationObjs[slotIndex].GetComponent<Unit>();
		if(u != null) u.silentDestruction();
		
		
		Destroy(stationObjs[slotIndex]);
		stationObjs[slotIndex] = newStation;
		newStation.transform.parent = transform;
		
		// Buffered, so clients that join later get the same slot. newStation must carry a
		// networkView.
		networkView.RPC("SetAsteroidSlot", RPCMode.OthersBuffered, slotIndex, newStation.networkView.viewID);
		return true;
	}
	
	// Replace the station at the given station, return the success.
	public bool replaceStation(GameObject oldStation, GameObject newStation){
		for(int i = 0; i < stationObjs.Length; ++i){
			if(stationObjs[i] == oldStation)
				return replaceStation(i, newStation);
		}
		return false;
	}
	
	[RPC]
	void SetAsteroidSlot(int slotIndex, NetworkViewID netViewID){
		if (slotIndex >= stationObjs.Length || slotIndex < 0)
			return;
		
		if(stationObjs[slotIndex] != null)
			Destroy(stationObjs[slotIndex]);
		
		NetworkView nv = NetworkView.Find(netViewID);
		stationObjs[slotIndex] = nv.gameObject;
	}
	#endregion

	#region mining methods
	/// <summary>
	/// Returns the mass actually taken. Example: 30 left and 50 asked gives 30, leaving 0. A
	/// negative request returns 0 and sends nothing.
	/// </summary>
	public int mineMass(int amount){
		if(amount<0){
			return 0;
		}
		
		if(unminiedMass >= amount){ unminiedMass-=amount;
		}else{ amount=unminiedMass; unminiedMass=0;
		}
		
		//send the value
		networkView.RPC ("SyncMass",RPCMode.OthersBuffered,unminiedMass);
		return amount;
	}
	[RPC]private void SyncMass(int val){
		unminiedMass = val;
	}

	/// <summary>
	/// Not range-checked; the mass only grows by amount.
	/// </summary>
	public void returnMass(int amount){
		unminiedMass+=amount;
		networkView.RPC ("SyncMass",RPCMode.OthersBuffered,unminiedMass);
	}
	#endregion


	/* just for load and save
	 */
	public int GetUnminedMass(){
		return unminiedMass;
	}

	public void setUnitRadius(float val){
		if(val>=0){
			radius = val;
			return;
		}
		radius = 0;		
	}

	#region save and load

	public int GetFreeSlots(){
		int freeSlot = stationSlots.Length;
		for(int i = 0; i < stationObjs.Length; ++i){
			if(stationObjs[i] != null) {
				freeSlot--;
			}
		}
		return freeSlot;
	}

	public XmlElement GetXmlElementCustomization(XmlDocument xmlDoc)
	{
		XmlElement root = xmlDoc.CreateElement("asteroidCustomization");
		root.SetAttribute("materialName",this.renderer.sharedMaterial.name);
		root.SetAttribute("unminedMass",unminiedMass.ToString());
		// Invariant culture matches the parse in CustomizeFromXmlElement. Only x is stored, so
		// scale is taken as uniform.
		root.SetAttribute("scale",this.transform.localScale.x.ToString(System.Globalization.CultureInfo.InvariantCulture));
		
		root.AppendChild(XmlParserGameObject.GetXmlElemFromVector3(xmlDoc,"animRotation",rotationOffset));
		
		return root;
	}
	
	public void CustomizeFromXmlElement(XmlElement elementAsteroid)
	{
		XmlElement customization = (XmlElement) elementAsteroid.GetElementsByTagName("asteroidCustomization").Item(0);
		
		CustomizeMass(System.Convert.ToInt32(customization.GetAttribute("unminedMass")));
		// CustomizeScale multiplies radius, so loading onto an already scaled asteroid compounds
		// its radius.
		CustomizeScale(System.Convert.ToSingle(customization.GetAttribute("scale"), System.Globalization.CultureInfo.InvariantCulture));
		CustomizeRotationAnim(XmlParserGameObject.GetVector3FromXmlElem((XmlElement) customization.GetElementsByTagName("animRotation").Item(0)));
	}
	public void CustomizeFromXmlElement(XmlElement elementAsteroid, Material[] asteroidMaterials)
	{
		XmlElement customization = (XmlElement) elementAsteroid.GetElementsByTagName("asteroidCustomization").Item(0);
		
		// When no material name matches, null is assigned as sharedMaterial.
		CustomizeMat(FindMaterialWithName(asteroidMaterials,customization.GetAttribute("materialName")));
		
		CustomizeMass(System.Convert.ToInt32(customization.GetAttribute("unminedMass")));
		CustomizeScale(System.Convert.ToSingle(customization.GetAttribute("scale"), System.Globalization.CultureInfo.InvariantCulture));
		CustomizeRotationAnim(XmlParserGameObject.GetVector3FromXmlElem((XmlElement) customization.GetElementsByTagName("animRotation").Item(0)));
	}
	
	public static Material  FindMaterialWithName (Material[] asteroidMaterials,string name)
	{
		if(asteroidMaterials==null){
			return null;
		}
		if(asteroidMaterials.Length==0){
			return null;
		}
		for(int i=0;i<asteroidMaterials.Length;i++){
			if(asteroidMaterials[i].name==name){
				return asteroidMaterials[i];
			}
		}
		return null;
	}
	#endregion

	#region cargo methods
	// Miners are the only stations that can handle asteroid resources.
	// 'Fill' the given goods with asteroids owned by the player, and return a bool indicating the succes
	public bool CargoCheckFromMiners(AFPlayer owner, MCargo.CargoBox[] goods){return CargoCheckFromMiners(owner,goods,null);}
	public bool CargoCheckFromMiners(AFPlayer owner, MCargo.CargoBox[] goods, GameObject exclude){
		for(int i = 0; i < stationObjs.Length; ++i){
			if(stationObjs[i] != null && stationObjs[i] != exclude) {
				Unit u = stationObjs[i].GetComponent<Unit>();
				if(u!=null && !u.IsPhantom() && u.Owner==owner) {
					// goods carries what is still needed from one miner to the next. exclude skips
					// that station.
					goods = u.CargoCheckTransfer(goods);
				}
			}
		}
		return MCargo.IsEmpty(goods);
	}
	
	// 'Fill' the given goods with mining miners station asteroid from the player.
	// The asteroid's miner station owned by the player will be emptied by the ammount taken
	// and their localtransfer function will be called.
	public MCargo.CargoBox[] TransferCargoFromMiners(AFPlayer owner, MCargo.CargoBox[] goods){return TransferCargoFromMiners(owner, goods,null);}
	public MCargo.CargoBox[] TransferCargoFromMiners(AFPlayer owner, MCargo.CargoBox[] goods, GameObject exclude){
		for(int i = 0; i < stationObjs.Length; ++i){
			if(stationObjs[i] != null && stationObjs[i] != exclude) {
				Unit u = stationObjs[i].GetComponent<Unit>();
				if(u!=null && !u.IsPhantom() && u.Owner==owner) {
					goods = u.CargoTransferLocal(goods);
				}
			}
		}
		return goods;
	}
	
	public int GetAmountFromMinersOf(AFPlayer owner, MCargo.CargoType type){
		int sum = 0;
		for(int i = 0; i < stationObjs.Length; ++i){
			if(stationObjs[i] != null) {
				Unit u = stationObjs[i].GetComponent<Unit>();
				if(u!=null && !u.IsPhantom() && u.Owner==owner) {
					sum+= u.GetAmmountOf(type);
				}
			}
		}
		return sum;
	}
	#endregion
	
	public int NumberOfSlotsOcupyedBy(AFPlayer player){
		int sum=0;
		for(int i = 0; i < stationObjs.Length; ++i){
			if(stationObjs[i] != null) {
				Unit u = stationObjs[i].GetComponent<Unit>();
				// Unlike the cargo methods, phantoms are counted too.
				if(u!=null && u.Owner.Equals(player)) {
					sum++;
				}
			}
		}
		return sum;
	}
}
