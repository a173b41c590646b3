/*
 * Drives the sub-menu of a cargo converter module. At Start it decorates its own button with a
 * sprite for the module's first product and a module-type indicator, and appends the product name
 * to the button tooltip. On press it rebuilds the shared sub-menu with a production-mode button, a
 * product popup (left out for the InOut production type), labels, and feedstock and product
 * indicators. OnProductChange and OnProdModeChange are the callbacks of the popup and the mode
 * button; they write ProductIndex and Production on the module. Update copies Production into the
 * mode label each frame, showing "[inf]" for negative values.
 */
using UnityEngine;
using System.Collections.Generic;

public class Btn_SubMenu_CargoConverter : MonoBehaviour {

    public UnitGUI rootUIPanel;
    public GameObject subMenuUIPanel;


    public Unit activeUnit;
    public MCargoConverter activeModule;

    private GUI_SubMenu subMenuGUI;
    private UILabel         lab_ProdMode;
    private UIPopupList     pl_Product;
    private UISprite        aBtnCargoProdIndSprite;
    private ToolTip         toolTip;
    /// <summary>
    /// Keeps the tooltip text as it was at Start, so each product change appends one product name
    /// to the base text instead of adding names onto earlier ones.
    /// </summary>
    private string          aBtnCargoProdTTText = string.Empty;

    void Start()
    {
        subMenuGUI = subMenuUIPanel.GetComponent<GUI_SubMenu>();


        aBtnCargoProdIndSprite = NGUITools.AddChild<UISprite>(base.gameObject);
        aBtnCargoProdIndSprite.name = "ind_Prod";
        aBtnCargoProdIndSprite.atlas = base.gameObject.transform.FindChild("BG").GetComponent<UISprite>().atlas;
        aBtnCargoProdIndSprite.color = Color.white;
        // Products[0] is treated as the module's displayed product, so Start needs the module to
        // have at least one product.
        aBtnCargoProdIndSprite.spriteName = "Cargo" + activeModule.Products[0].type.ToString();
        aBtnCargoProdIndSprite.pivot = UIWidget.Pivot.TopLeft;
        aBtnCargoProdIndSprite.transform.localPosition = new Vector3(-10, 3, 0);
        aBtnCargoProdIndSprite.MakePixelPerfect();
        toolTip = base.gameObject.GetComponent<ToolTip>();
        aBtnCargoProdTTText = toolTip.ParsedText;
        toolTip.ParsedText = aBtnCargoProdTTText + "\n " + Localization.instance.Get(activeModule.Products[0].type.ToString());

        // Add ModulIndicator
        UISprite modInd = NGUITools.AddChild<UISprite>(base.gameObject);
        modInd.name             = "ind_Module";
        modInd.atlas            = base.gameObject.transform.FindChild("BG").GetComponent<UISprite>().atlas;
        // The sprite name is the module object's name without "(Clone)", so an instantiated prefab
        // "X(Clone)" uses sprite "X".
        modInd.spriteName       = activeModule.gameObject.name.Replace("(Clone)", string.Empty);
        modInd.depth            = 3;
        modInd.pivot            = UIWidget.Pivot.Center;
        modInd.color            = Color.white;
        modInd.transform.localPosition = new Vector3(-7, 11, modInd.transform.localPosition.z);
        modInd.width            = 14;
        modInd.height           = 14;
    }


    void Update()
    {
        if (lab_ProdMode)
        {
            // lab_ProdMode stays null until the first press, so nothing is written before the menu
            // exists. A negative Production means unlimited: -1 shows "[inf]", 20 shows "20".
            lab_ProdMode.text = activeModule.Production < 0 ? "[inf]" : activeModule.Production.ToString();
        }
    }


    void OnPress(bool isPressed)
    {
        if (!isPressed)
            return;

        LevelEngine.IgnoreInputs();

        if (activeUnit)
        {
            subMenuGUI.Wipe();
            subMenuGUI.Open();

            //Add Resource Label + Prod Mode
            subMenuGUI.AddLable("lab_Res", new Vector2( 81, 0), "UUI-SM-CCRess");

            UIButton btnChange = subMenuGUI.AddButton("btn_ProdMode", "btn_CargoConvert", false).GetComponent<UIButton>();
            subMenuGUI.PositionElement(btnChange.gameObject, new Vector2(174, -20));
            
            UIEventTrigger btnChangeUBM     = btnChange.gameObject.AddComponent<UIEventTrigger>();
            // Bound to onPress because OnProdModeChange reads which key combination is held at
            // that moment.
            EventDelegate.Set(btnChangeUBM.onPress, OnProdModeChange);

            lab_ProdMode                    = subMenuGUI.AddLableTo(btnChange.gameObject, "lab_ProdMode", Vector2.zero, string.Empty).GetComponent<UILabel>();
            lab_ProdMode.pivot              = UIWidget.Pivot.Top;
            lab_ProdMode.transform.localPosition = new Vector2(0,17);

            btnChange.gameObject.AddComponent<ToolTip>().Text = "UUI-SM-CCModeTT";

            //Add PopUp menu for prod change
            if (activeModule.ProductionType != MCargoConverter.ProdType.InOut)
            {
                pl_Product = subMenuGUI.AddPopupList("pl_Product", new Vector2(101, 1), new List<string>(), activeModule.Products[0].type.ToString()).GetComponent<UIPopupList>();
                pl_Product.GetComponent<ToolTip>().Text = "UUI-SM-CCPChooseTT";

                pl_Product.items.Clear();
                foreach (MCargo.CargoBox cB in activeModule.ProductList)
                {
                    // Each entry is prefixed with the sort priority right-aligned to four
                    // characters. For example, priority 3 with type Ore gives "   3Ore". After
                    // Sort, Substring(4) strips the prefix, leaving the names ordered by priority.
                    pl_Product.items.Add(string.Format("{0,4}{1}", MCargo.CargoSortPrio(cB.type), cB.type.ToString()));
                }
                pl_Product.items.Sort();
                for (int i = 0; i < pl_Product.items.Count; i++)
                {
                    pl_Product.items[i] = pl_Product.items[i].Substring(4);
                }
                // Hooked up only after the items are filled.
                EventDelegate.Add(pl_Product.onChange, OnProductChange);
            }

            //Add Production Label
            subMenuGUI.AddLable("lab_Prod", new Vector2(199, 0), "UUI-SM-CCProd");


            RedrawFeedProdIndicators();
        }// [END if] current unit is not null
    }


    public void OnProductChange()
    {
        if (activeModule.ProductionType == MCargoConverter.ProdType.InOut)
            return;

        // Stays -1 if no product name matches the popup value, and that -1 is then compared with
        // and written to ProductIndex.
        int chosenProductIndex = -1;
        
        MCargo.CargoBox[] prodList = activeModule.ProductList;
        // The loop ends at the first matching product.
        for (int i = 0; i < prodList.Length && chosenProductIndex < 0; i++)
        {
            if(prodList[i].type.ToString() == this.pl_Product.value)
            {
                chosenProductIndex = i;
            }
        }

        if (chosenProductIndex != activeModule.ProductIndex)
        {
            activeModule.ProductIndex = chosenProductIndex;
            // Products[0] is read again after ProductIndex changes, so the sprite and tooltip
            // follow the newly chosen product.
            this.aBtnCargoProdIndSprite.spriteName = "Cargo" + activeModule.Products[0].type.ToString();
            RedrawFeedProdIndicators();

            //change tooltip
            toolTip.ParsedText = aBtnCargoProdTTText + "\n " + Localization.instance.Get(activeModule.Products[0].type.ToString());
        }
    }

    public void OnProdModeChange()
    {
        // + 10
        if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.While))
        {
            // Steps apply only to finite production, so 25 becomes 35 while unlimited (-1) stays
            // unchanged.
            if(activeModule.Production >= 0)
                activeModule.Production += 10;
        }
        // - 10
        else if (KeyCombinationsHandler.Check("DeleteTarget", KeyCombination.WhenEvent.While))
        {
            if (activeModule.Production >= 0)
                activeModule.Production -= activeModule.Production < 10 ? activeModule.Production : 10;
        }
        //toggle inf
        else if (KeyCombinationsHandler.Check("UnitIToggleMode", KeyCombination.WhenEvent.While))
        {
            // Toggles between unlimited (-1) and 0, so the earlier finite value is not restored.
            if (activeModule.Production < 0)
                activeModule.Production = 0;
            else
                activeModule.Production = -1;
        }
    }


    private void RedrawFeedProdIndicators()
    {
        // Clears the old indicators first, so a product change does not stack new indicators on
        // the old ones.
        subMenuGUI.ClearCargoInd();

        MCargo.CargoBox[] feedStockList = activeModule.Feedstock;
        for (int i = 0; i < feedStockList.Length; i++ )
        {
            // Feedstock goes in column x=140 and products in column x=256, in rows 22 px apart
            // from y=75 downward; the second feedstock sits at (140, 53). Feedstock amounts are
            // negated to show consumption.
            subMenuGUI.AddCargoIndicator("cargoInd_Feed_" + i, new Vector2(140, 75 - i * 22), -feedStockList[i].Amount, feedStockList[i].type);
        }

        MCargo.CargoBox[] ProductList = activeModule.Products;
        for (int i = 0; i < ProductList.Length; i++)
        {
            subMenuGUI.AddCargoIndicator("cargoInd_Prod_" + i, new Vector2(256, 75 - i * 22), ProductList[i].Amount, ProductList[i].type);
        }       
    }

    void OnDestroy()
    {
        StopItf();
    }

    private void StopItf()
    {
        
    }
}
