/*
 * Drives the build-station submenu button: on press, it lists each template the assigned build
 * module can build as a submenu button. Each button gets a Btn_BuildSHandler wired with this
 * component's prefab, root panel and camera, plus a pipe-separated tooltip of cost, build time,
 * name and stats. Templates that the active unit's met conditions do not allow are disabled and
 * get a collider and a second tooltip listing the unmet conditions.
 */
using UnityEngine;


public class BtnSubMenu_BuildSHandler : MonoBehaviour 
{
	public GameObject rootUIPanel;
	public GameObject subMenuUIPanel;
	public GameObject cammera;
	
	private GameObject activeUnit;
	public MBuildStations activeModule;

	public GameObject phantomPrefab;
	
	private GUI_SubMenu subMenuGUI;	
	
	/// <summary>
	/// Caches the submenu's GUI_SubMenu, which OnPress relies on.
	/// </summary>
	void Start () 
	{
		subMenuGUI = (GUI_SubMenu) subMenuUIPanel.GetComponent("GUI_SubMenu");
	}
	
	void Update () 
	{

	}
	
	/// <summary>
	/// Acts only on press-down and only when UnitGUI reports an active unit; activeModule must be
	/// set before then. The submenu is wiped first so buttons from an earlier press are not kept.
	/// </summary>
	void OnPress (bool isPressed) 
	{
		if(isPressed == false)
			return;
			
		LevelEngine.IgnoreInputs();	
		
		activeUnit = ((UnitGUI)	rootUIPanel.GetComponent("UnitGUI")).getActiveUnit();
		if(activeUnit)
		{
			subMenuGUI.Wipe();
			subMenuGUI.Open();
			
			GameObject[] buildableTemplates = activeModule.GetBuildableTemplates();
			foreach(GameObject template in buildableTemplates)
			{
				GameObject btnBuildS = subMenuGUI.AddButton("btn_buildS"+template.name, template.name, true);
				
				Btn_BuildSHandler btnBuildHandler = (Btn_BuildSHandler)btnBuildS.AddComponent("Btn_BuildSHandler");
				btnBuildHandler.phantomPrefab = this.phantomPrefab;
				
				btnBuildHandler.rootUIPanel = this.rootUIPanel;
				btnBuildHandler.cammera = this.cammera;
				btnBuildHandler.templateToBuildGO = subMenuGUI.GetTemplate(template.name);
	
				UnitTemplate templateScript = (UnitTemplate) template.GetComponent("UnitTemplate");
				
				// A tooltip key followed by |-separated fields; the cost is formatted for the
				// active unit with line breaks between goods.
				btnBuildS.GetComponent<ToolTip>().Text = "UUI-SM-BUTT|"+
							MCargo.GoodsToString(templateScript.GetUnitBuildCost(), activeUnit.GetComponent<Unit>(), "\n  ")+"|"+
							templateScript.GetCombinedBuildTime()+"|"+
							template.name+"|"+
							ToolTip.Parse(Localization.instance.Get("UUI-StatsS"), templateScript.GetUnitStats(), Localization.instance);

				// The button is enabled only when the template accepts the active unit's met build
				// conditions.
				bool  buildable = template.GetComponent<UnitTemplate>().IsBuildable(activeUnit.GetComponent<Unit>().getBuildConditionsMeet());

				UIButton btnScript = (UIButton) btnBuildS.GetComponent("UIButton");

				btnScript.isEnabled = buildable;
				if(buildable == false)
				{
					// Setup child BG collider for registering mouse over events for the tooltip displaying missing build conditions
					GameObject childBG = btnBuildS.transform.Find("BG").gameObject;
					BoxCollider bgCollider = (BoxCollider) childBG.AddComponent("BoxCollider");									
					bgCollider.size = new Vector3(40, 40, 1);
					
					string conditionMisses = string.Empty;
					BuildCondition[] missingConditions = templateScript.GetUnmeetConditions(activeUnit.GetComponent<Unit>().getBuildConditionsMeet());
					for(int i = 0; i < missingConditions.Length; ++i)
						conditionMisses += "\n- " + Localization.instance.Get(missingConditions[i].size.ToString()) + " " + Localization.instance.Get(missingConditions[i].ability.ToString());
					
					ToolTip toolTip = (ToolTip) childBG.AddComponent("ToolTip");
					toolTip.parseValues = true;
					// Holds the same fields as the enabled tooltip with the missing-condition list
					// inserted before the stats; the cost here is formatted without the unit.
					toolTip.Text = "UUI-SM-BUNTT|" +
						MCargo.GoodsToString(templateScript.GetUnitBuildCost(), "\n  ")+"|"+
							templateScript.GetCombinedBuildTime()+"|"+
							template.name+"|"+
							conditionMisses+"|"+
							ToolTip.Parse(Localization.instance.Get("UUI-StatsS"), templateScript.GetUnitStats(), Localization.instance);
				}
			}
		}
	}
	
	void OnDestroy()
	{
		
	}
	
	/// <summary>
	/// Closes the submenu that OnPress opened.
	/// </summary>
	void StopSubMenuBuildSItf()
	{
				subMenuGUI.Close();
	}
}
