/*
 * Shows a two-step picker that lists the local player's idle units by role and module size.
 * OnSelectType, fed by a type button, remembers the role and shows the size selector.
 * OnSelectSize, fed by a size button, filters NetworkMaster.LocalPlayer.PlayerUnits into
 * validUnits and builds one button per match; a click on one of those buttons reaches
 * OnUnitClicked with its index. validUnits and unitButtons share indexes and are emptied together
 * by WipeUnitList. The panel closes when LevelEngine reports the escape level taken in
 * OnSelectType.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUI_FindUnits : MonoBehaviour
{
    [SerializeField]
    private GameObject sizeSelector;
    [SerializeField]
    private GameObject unitList;
    [SerializeField]
    private GameObject unitBtnPrefab;
    [SerializeField]
    private UnitGUI unitGUI;

    /// <summary>
    /// Escape level claimed on first open; zero means the panel holds none, and Close resets it to
    /// zero.
    /// </summary>
    private int localEscLevel = 0;
    private GameObject[] unitButtons = null;
    private List<Unit> validUnits = null;

    private string unitType = string.Empty;

    // Use this for initialization
    void Awake()
    {
        // Fixed at 15 slots, which caps how many matching units one search can list.
        unitButtons = new GameObject[15];
        validUnits = new List<Unit>();
    }

    void Start()
    {
        Close();
    }

    void OnDestroy()
    {
        Close();
    }

    // Update is called once per frame
    void Update()
    {
        if (LevelEngine.EscLevelReached(localEscLevel))
            Close();
    }

    public void OnSelectType()
    {
        // The type choice is ignored while the cursor is in any mode from selectUnit through
        // selectEnemyUnit in enum order.
        if (UIMouseCursor.Get() >= UIMouseCursor.Mode.selectUnit && UIMouseCursor.Get() <= UIMouseCursor.Mode.selectEnemyUnit)
            return;

        // Only the first open claims a level, so picking another type while the panel is open
        // keeps the same one.
        if (localEscLevel == 0)
            localEscLevel = LevelEngine.EscLevelUp();
		
        // The role is whatever follows the seven-character prefix, and the role strings compared
        // in OnSelectSize must match these suffixes.
        unitType = UIEventTrigger.current.name.Substring(7);		// starter length "btn_FU_"
		unitGUI.deselectUnit();

        sizeSelector.SetActive(true);
        unitList.SetActive(false);
    }

    public void OnSelectSize()
    {
		Module.Sizes size = Module.getSizeFromTag(UIEventTrigger.current.name.Substring(7));		// starter length "btn_FU_"
        unitList.SetActive(true);

        // Destroys the previous buttons and empties validUnits before refilling, so indexes
        // restart at zero.
        WipeUnitList();
        Unit[] units = NetworkMaster.LocalPlayer.PlayerUnits;
        int buttonsUsed = 0;

        if (unitType == "Cargo")
        {
            // Each search loop stops once buttonsUsed reaches the 15 slots, so later matches are
            // dropped.
            for (int i = 0; i < units.Length && buttonsUsed < unitButtons.Length; ++i)
            {
                if (units[i].GetUnitType() == Unit.UnitTypes.Freighter && units[i].getModulesWithAbility(Module.Abilitys.holdCargo, size).Length > 0 && units[i].IsIdle())
                {
                    validUnits.Add(units[i]);
                    ++buttonsUsed;
                }
            }
        }
        else if (unitType == "Supply")
        {
            for (int i = 0; i < units.Length && buttonsUsed < unitButtons.Length; ++i)
            {
                if (units[i].GetUnitType() == Unit.UnitTypes.Supply)
                {
                    // A supply unit qualifies with any one of the four service modules of the
                    // chosen size, provided it is also idle.
                    if (units[i].getModulesWithAbility(Module.Abilitys.refuel, size).Length > 0 ||
                        units[i].getModulesWithAbility(Module.Abilitys.reload, size).Length > 0 ||
                        units[i].getModulesWithAbility(Module.Abilitys.repair, size).Length > 0 ||
                        units[i].getModulesWithAbility(Module.Abilitys.energy, size).Length > 0)
                    {
                        if (units[i].IsIdle())
                        {
                            validUnits.Add(units[i]);
                            ++buttonsUsed;
                        }
                    }
                }
            }
        }
        else
        {
            // An unrecognised role leaves none, so no unit is listed and the list panel shows
            // empty.
            Module.Abilitys findAbility = Module.Abilitys.none;
            switch (unitType)
            {
				case "BUnit":		findAbility = Module.Abilitys.buildUnits;		break;
				case "BStation":	findAbility = Module.Abilitys.buildStations;	break;
				case "BModule":		findAbility = Module.Abilitys.buildModules;		break;
                case "Tow":		    findAbility = Module.Abilitys.tow;		        break;
			}
			
			if(findAbility != Module.Abilitys.none) {
				for (int i=0; i < units.Length && buttonsUsed < unitButtons.Length; ++i)
					if (units[i].getModulesWithAbility(findAbility, size).Length > 0 && units[i].IsIdle()) {
						validUnits.Add(units[i]);
						++buttonsUsed;
					}
			}
        }

        for (int i = 0; i < validUnits.Count; i++)
        {
            // Three buttons per row, 40 apart; i is an int, so i / 3 already floors. For i = 4:
            // row 1, column 4 - 3 = 1, giving an offset of (+40, -40) from the prefab's position.
            float yIndex = Mathf.Floor(i / 3); 

			GameObject unitButton = NGUITools.AddChild(unitList, unitBtnPrefab);
			// The numeric suffix is what OnUnitClicked parses back into a validUnits index.
			unitButton.name = "btn_unit_"+i;
			unitButton.transform.localPosition = new Vector3(unitBtnPrefab.transform.localPosition.x + ((i - yIndex * 3) * 40),
			                                               unitBtnPrefab.transform.localPosition.y - yIndex * 40, 0);

            UISprite icon = unitButton.transform.FindChild("BG").GetComponent<UISprite>();
            // The sprite name is the unit object's name without its first five characters.
            icon.spriteName = validUnits[i].name.Substring(5);
            icon.MakePixelPerfect();
            unitButton.transform.GetComponent<ToolTip>().Text = "GUI-UFBtn|" + validUnits[i].unitName;
			unitButton.SetActive(true);

            unitButtons[i] = unitButton;
		}
    }
	
	void OnUnitClicked(GameObject button) {
		int buttonNr = System.Convert.ToInt32(button.name.Substring(9));		// btn_unit_
		if(buttonNr>=0 && buttonNr<validUnits.Count) {
			// A unit destroyed after the list was built compares equal to null under Unity's
			// object equality, so its button is removed instead.
			if(validUnits[buttonNr]==null) {
				Object.Destroy(button);
				return;
			}
			// The two key checks are independent: one press can both center the camera and select
			// the unit.
			if(KeyCombinationsHandler.Check("CenterOnTarget", KeyCombination.WhenEvent.OnPress))
				CamMovement.Instance.setCenterHard(validUnits[buttonNr].transform.position);
			if(KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress))
				unitGUI.setActiveUnit(validUnits[buttonNr].gameObject);
		}
	}

    public void Close()
    {
        // Also run from Start and OnDestroy, so the panel starts hidden with no buttons.
        WipeUnitList();
        sizeSelector.SetActive(false);
        unitList.SetActive(false);

        localEscLevel = 0;
    }


    private void WipeUnitList()
    {
        for (int i = 0; i < unitButtons.Length; ++i) {
			if(unitButtons[i] != null)
				Destroy(unitButtons[i]);
		}

        validUnits.Clear();
    }
}
