/*
 * Builds an NGUI submenu at runtime by cloning inactive template objects (buttons, labels,
 * sprites, popup lists, check boxes, cargo indicators) as children of this object. Clones are
 * placed relative to the template positions. Each clone goes into a list kept for its kind, so
 * Wipe or the matching Clear method can destroy it later. Open claims one level on the LevelEngine
 * escape stack and shows the menu. Update closes the menu once that level is reached, and Close
 * resets the level so the next Open claims a fresh one.
 */
using UnityEngine;
using System.Collections;

public class GUI_SubMenu : MonoBehaviour{

	[SerializeField]
	GameObject btnEmpty;
	[SerializeField]
	GameObject btnEmpty2DTex;
	[SerializeField]
	GameObject spriteEmpty2DTex;
	[SerializeField]
	GameObject labEmpty;
	[SerializeField]
	GameObject popupEmpty;
	[SerializeField]
	GameObject btnCheckBoxEmpty;
	[SerializeField]
	GameObject cargoIndicatorEmpty;
	[SerializeField]
	GameObject templateHolder;
	/// <summary>
	/// Zero means the menu holds no escape level. Open claims a level only while this is zero, and
	/// Close sets it back to zero.
	/// </summary>
	int localEscLevel = 0;

    /// <summary>
    /// Each list holds the GameObjects made by one Add method. For labels that is the label's
    /// GameObject, not the UILabel that is returned.
    /// </summary>
    ArrayList subMenuButtons = new ArrayList();
    ArrayList subMenuLables = new ArrayList();
    ArrayList subMenuCargoInd = new ArrayList();
	ArrayList subMenuPopups = new ArrayList();
	ArrayList subMenuCheckBoxes = new ArrayList();
	ArrayList subMenuSprites = new ArrayList();
	string submenuTitle = string.Empty;

	public string Title{
		get{ return submenuTitle; }
		set{ submenuTitle = value; }
	}


	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

		if( LevelEngine.EscLevelReached( localEscLevel ) )
			Close();
	}

	/// <summary>
	/// A zero position is read as "use the default offset (364, -94)", so an exact zero offset
	/// cannot be requested. PositionElement then overrides the grid slot that AddButton assigned.
	/// The button is disabled when isBuildable is false, and its collider is forced to 20x20.
	/// </summary>
	public GameObject AddButtonModuleUpgrade( GameObject target, string funtionName, Module upgradeToModule, Unit parentUnit, bool isBuildable, Vector2 position ){

		if( position == Vector2.zero )
			position = new Vector2( 364, -94 );

		GameObject go = AddButton( "btn_ModuleUpgrade","btn_Upgrade20", false );
		PositionElement( go, position );

		UIButtonMessage uiBtnMess = go.AddComponent<UIButtonMessage>();
		uiBtnMess.target = target;
		uiBtnMess.functionName = funtionName;

		ToolTip toolTip = go.AddComponent<ToolTip>();
		toolTip.parseValues = true;
		// Builds a pipe-separated tooltip with parseValues on: a key, the build cost (one good per
		// line), the build time and the module name.
		toolTip.Text = "UUI-SM-UMTT|" + MCargo.GoodsToString( upgradeToModule.BuildCost, parentUnit, "\n  " ) + "|" + upgradeToModule.BuildTime + "|" + upgradeToModule.name;

		go.GetComponent<UIButton>().isEnabled = isBuildable;
		((BoxCollider)go.collider).size = new Vector3( 20,20,0.1f );

		return go;
	}

	public GameObject AddButton( string btn_name, string backgroundSpriteName, bool is2DTex ){

		GameObject go;
		if( is2DTex )
			go = NGUITools.AddChild( this.gameObject, btnEmpty2DTex );
		else
			go = NGUITools.AddChild( this.gameObject, btnEmpty	);

		// Lays buttons out in rows of 10, spaced 40 units apart. Count/10 is integer division.
		// Example with Count 13: x = base + 520 - 400 = base + 120, and y = base - 40.
		go.transform.localPosition = new Vector3( btnEmpty.transform.localPosition.x + subMenuButtons.Count*40 - Mathf.Floor( subMenuButtons.Count/10 ) * 40 * 10,
		                                          btnEmpty.transform.localPosition.y - Mathf.Floor( subMenuButtons.Count/10 ) * 40,
		                                          btnEmpty.transform.localPosition.z );

		go.name = btn_name;
		// The button template must have a child named "BG" that carries a UISprite, or this lookup
		// throws.
		UISprite spriteBg = go.transform.FindChild("BG").gameObject.GetComponent<UISprite>();
		spriteBg.spriteName = backgroundSpriteName;
		spriteBg.MakePixelPerfect();

		go.SetActive( true );

		subMenuButtons.Add( go );
		return go;
	}
	
    public GameObject GetButton( int index ){
		return( (GameObject) subMenuButtons[index] );
	}
	
	/// <summary>
	/// Destroys the button at index and moves the most recently added button into that slot and
	/// screen position, then drops the tail entry. Example: [A, B, C] with index 0 destroys A and
	/// gives C A's position, leaving [C, B].
	/// </summary>
	public void ReplaceWithLastAddedButton( int index ){
		Vector3 pos = ((GameObject)subMenuButtons[index]).transform.localPosition;
		Destroy( (GameObject) subMenuButtons[index] );
		subMenuButtons[index] = subMenuButtons[subMenuButtons.Count-1];
		( (GameObject) subMenuButtons[index] ).transform.localPosition = pos;
		subMenuButtons.RemoveAt( subMenuButtons.Count-1 );
	}

	/// <summary>
	/// Offsets pos by the button template's position. AddLableTo uses pos as given in the parent's
	/// local space and takes only z from the template.
	/// </summary>
	public UILabel AddLable( string lab_name, Vector2 pos, string text ){
		return AddLableTo( this.gameObject, lab_name, new Vector2( btnEmpty.transform.localPosition.x, btnEmpty.transform.localPosition.y ) + pos, text );
	}

	public UILabel AddLableTo( GameObject parent, string lab_name, Vector2 pos, string text ){

		GameObject go = NGUITools.AddChild( parent, labEmpty );
		go.SetActive( true );

		go.transform.localPosition = new Vector3( pos.x, pos.y, btnEmpty.transform.localPosition.z );

		go.name = lab_name;
		UILabel comLable = go.GetComponent<UILabel>();
		// Text is run through ToolTip.Parse with the current Localization before display.
		comLable.text = ToolTip.Parse( text, Localization.instance );

		// Labels placed under another parent are still tracked here, so ClearLables destroys them
		// too.
		subMenuLables.Add( go );
		return comLable;
	}

	/// <summary>
	/// Unlike AddLable, pos is used as is and is not offset by the button template.
	/// </summary>
	public UISprite AddSprite( string sp_name, Vector2 pos, string spriteName ){
		
		GameObject go = NGUITools.AddChild( this.gameObject, spriteEmpty2DTex	);
		go.SetActive( true );

		go.transform.localPosition = new Vector3( pos.x, pos.y, spriteEmpty2DTex.transform.localPosition.z );
		
		go.name = sp_name;
		UISprite comSprite = go.GetComponent<UISprite>();
		comSprite.spriteName = spriteName;
		
		subMenuSprites.Add( go );
		return comSprite;
	}

	public UISprite AddSprite( string sp_name, Vector2 pos, string spriteName, string toolTipText  ){
		
		UISprite spriteComponent = AddSprite( sp_name, pos, spriteName );
		spriteComponent.gameObject.AddComponent<ToolTip>().Text = ToolTip.Parse( toolTipText, Localization.instance );

		return spriteComponent;
	}

	public GameObject AddCargoIndicator( string ind_name, Vector2 pos, int cargoAmount, MCargo.CargoType cargoType ){

		GameObject go = NGUITools.AddChild( this.gameObject, cargoIndicatorEmpty );
		go.name = ind_name;
		// Content and position are filled in before the clone is activated.
		UpdateCargoIndicator( go, pos, cargoAmount, cargoType );
		go.SetActive(true);

		subMenuCargoInd.Add( go );
		return go;
	}

	/// <summary>
	/// Used both when an indicator is created and for later refreshes. The indicator needs a
	/// ToolTip plus children "Label" and "Icon".
	/// </summary>
	public void UpdateCargoIndicator( GameObject indicator, Vector2 pos, int cargoAmount, MCargo.CargoType cargoType ){

		indicator.transform.localPosition = new Vector3( pos.x, pos.y, btnEmpty.transform.localPosition.z );

		ToolTip tip = indicator.GetComponent<ToolTip>();
		tip.Text = cargoAmount.ToString() + " " + Localization.instance.Get( cargoType.ToString() );
		
		UILabel lable = indicator.transform.FindChild("Label").GetComponent<UILabel>();
		// Right-aligns the amount in four characters, so 7 is shown as "   7".
		lable.text = string.Format("{0,4}", cargoAmount.ToString());
		lable.MakePixelPerfect();
		UISprite icon = indicator.transform.FindChild("Icon").GetComponent<UISprite>();
		// Picks the icon by name, for example "Cargo" followed by the enum name of the cargo type.
		icon.spriteName = "Cargo" + cargoType.ToString();
		icon.MakePixelPerfect();
	}

	public void RemoveCargoIndicator( GameObject indicator ){
		// Removed from the list before destruction, so a later Wipe does not touch it.
		subMenuCargoInd.Remove( indicator );
		Destroy( indicator );
	}

	public GameObject AddPopupList( string pul_name, Vector2 pos, System.Collections.Generic.List<string> options, string value ){

		GameObject go = NGUITools.AddChild( this.gameObject, popupEmpty );

		// Positions are offsets from the popup template. z is forced to 0.
		go.transform.localPosition = new Vector3( popupEmpty.transform.localPosition.x + pos.x, popupEmpty.transform.localPosition.y + pos.y, 0 );
		go.name = pul_name;
		
		UIPopupList popupList = go.GetComponent<UIPopupList>();
		popupList.items = options;
		// Items are set first, so the initial value is chosen from the new option list.
		popupList.value = value;

		go.SetActive( true );

		subMenuPopups.Add( go );
		return go;
	}

	public GameObject AddCheckBox( string cB_name, Vector2 pos, bool cB_checked, string lableText, string toolTip ){

		// The check box template needs a UIToggle, a ToolTip and a child named "Lable" with a
		// UILabel.
		UIToggle checkBox = NGUITools.AddChild( this.gameObject, btnCheckBoxEmpty ).GetComponent<UIToggle>();

		checkBox.transform.localPosition = new Vector3( btnCheckBoxEmpty.transform.localPosition.x + pos.x, btnCheckBoxEmpty.transform.localPosition.y + pos.y, 0 );
		checkBox.name = cB_name;
		checkBox.value = cB_checked;

		// Unlike the sprite tooltip, this text is stored without ToolTip.Parse.
		checkBox.gameObject.GetComponent<ToolTip>().Text = toolTip;
		checkBox.transform.FindChild("Lable").GetComponent<UILabel>().text = lableText;

		checkBox.gameObject.SetActive( true );
		
		subMenuCheckBoxes.Add( checkBox.gameObject );
		return checkBox.gameObject;
	}

	/// <summary>
	/// Scales only the x and y of a BoxCollider, plus the full local scale of a "BG" child. Either
	/// part is skipped when it is missing.
	/// </summary>
	public static void ScaleElement( GameObject subject, float scale ){

		if( subject.collider ){
			Vector3 tempScale = ((BoxCollider)subject.collider).size;
			tempScale.x *= scale;
			tempScale.y *= scale;
			((BoxCollider)subject.collider).size = tempScale;
		}
		
		Transform bg = subject.transform.FindChild("BG");
		if( bg ){
			bg.localScale = bg.localScale * scale;
		}
	}

	public void PositionElement( GameObject subject, Vector2 newPosition ){
		// Places the element relative to the button template and keeps the element's own z.
		subject.transform.localPosition = new Vector3( btnEmpty.transform.localPosition.x + newPosition.x,
		                                               btnEmpty.transform.localPosition.y + newPosition.y,
		                                               subject.transform.localPosition.z );
	}

	public bool SetButtonBGColor( GameObject subject, Color bgColor ){

		// Returns false and changes nothing when there is no "BG-Color" child. Otherwise it
		// activates that child and tints it.
		Transform bgColorTransform = subject.transform.FindChild("BG-Color");

		if( bgColorTransform ){
			bgColorTransform.gameObject.SetActive( true );
			bgColorTransform.GetComponent<UISprite>().color = bgColor;
			return true;
		}
		return false;
	}

	public void Open(){
		// Calling Open again while the menu is already open does not stack another escape level.
		if( localEscLevel == 0 ){
			localEscLevel = LevelEngine.EscLevelUp();
		}
		gameObject.SetActive(true);
	}

	public void Close(){
		gameObject.SetActive(false);
		localEscLevel = 0;
	}

	/// <summary>
	/// Empties the title and destroys every tracked element, but leaves the menu's active state
	/// alone.
	/// </summary>
	public void Wipe(){
		submenuTitle = string.Empty;
		ClearButtons();
		ClearLables();
		ClearCargoInd();
		ClearPopups();
		ClearCheckBoxes();
		ClearSprites();
	}
	
    public void ClearButtons(){
        foreach( GameObject btn in subMenuButtons ){
            // The null test, using Unity's overloaded comparison, skips elements that were already
            // destroyed elsewhere.
            if( btn != null )
                Destroy( btn );
        }
        subMenuButtons.Clear();
    }

    public void ClearLables(){
        foreach( GameObject lab in subMenuLables ){
            if( lab != null )
                Destroy( lab );
        }
        subMenuLables.Clear();
    }

    public void ClearCargoInd(){
        foreach( GameObject ind in subMenuCargoInd ){
			if ( ind != null )
				Destroy( ind );
		}
		subMenuCargoInd.Clear();
	}
	
    public void ClearPopups(){
        foreach( GameObject pop in subMenuPopups ){
            if( pop != null )
                Destroy( pop );
        }
        subMenuPopups.Clear();
    }

	public void ClearCheckBoxes(){
		foreach( GameObject box in subMenuCheckBoxes ){
			if( box != null )
				Destroy( box );
		}
		subMenuCheckBoxes.Clear();
	}

	public void ClearSprites(){
		foreach( GameObject sp in subMenuSprites ){
			if( sp != null )
				Destroy( sp );
		}
		subMenuSprites.Clear();
	}

	public GameObject GetTemplate( string name ){
		// Looks up a direct child of templateHolder by name. An unknown name throws, because
		// FindChild returns null.
		return templateHolder.transform.FindChild( name ).gameObject;
	}
}
