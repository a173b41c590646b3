/*
 * Builds and keeps current the cargo sub-menu for the unit that is active in the root panel. A
 * press wipes and reopens the shared sub-menu panel, then fills it with a mode toggle, "from" and
 * "to" transfer buttons, a cargo-type list, an amount list and a capacity label. The two lists
 * push their values into both Btn_CargoTransfer handlers through OnTypeChange and OnAmountChange,
 * so both buttons always carry the same type and amount. Once the label exists, Update rewrites
 * the capacity text every frame and redraws the cargo indicators only when the cargo differs from
 * the last drawn snapshot.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BtnSubMenu_Cargo : MonoBehaviour
{
    public GameObject rootUIPanel, subMenuUIPanel;
    private Unit activeUnit;
    public MCargo activeModule;
    private GUI_SubMenu subMenuGUI;
    private UILabel labMassC;
    private Btn_CargoTransfer btnTrCFromBHandler;
    private Btn_CargoTransfer btnTrCToBHandler;
    private UIPopupList plCTrAmountPL;
    private UIPopupList plCTrTypePL;
    private bool trLimit;
    private UISprite btnTrCModeBG;
    /// <summary>
    /// Negation of the sorted cargo that was drawn last. Update adds it to the current cargo with
    /// MCargo.Sum and redraws only when that sum is not empty.
    /// </summary>
    private MCargo.CargoBox[] lastCargoNegated;

    /// <summary>
    /// Read-only view of the transfer-mode toggle. OnToggleTrMode flips it, and each press that
    /// opens the menu resets it to true.
    /// </summary>
    public bool TrLimit
    {
        get { return this.trLimit; }
    }

    void Start()
    {
        subMenuGUI = subMenuUIPanel.GetComponent<GUI_SubMenu>();
        // The unit is resolved once here from the root panel and is not refreshed later by this
        // class.
        activeUnit = rootUIPanel.GetComponent<UnitGUI>().getActiveUnit().GetComponent<Unit>();
        lastCargoNegated = new MCargo.CargoBox[0];
    }

    void Update()
    {
        // The label is created only in OnPress, so Update does nothing before the menu has been
        // opened.
        if (labMassC)
        {
            // The first placeholder gets an empty string; the next two get the box count and the
            // capacity per box.
            labMassC.text = ToolTip.Parse(Localization.instance.Get("UUI-SM-CInfo"), new string[] { string.Empty, this.activeModule.CapacityBoxes.ToString(), this.activeModule.CapacityPerBox.ToString() });

            MCargo.CargoBox[] cargo = activeUnit.GetCargo();
            if (!MCargo.IsEmpty(MCargo.Sum(cargo, lastCargoNegated)))
            {
                subMenuGUI.ClearCargoInd();
                cargo = MCargo.SortGoods(cargo);
                // Indicators go in rows of four, at x = 228 + 50*xn and y = 87 - 22*yn. For
                // example, item n=5 lands in column 1 of row 1, at (278, 65).
                int xn = 0, yn = 0;
                for (int n = 0; n < cargo.Length; n++)
                {
                    this.subMenuGUI.AddCargoIndicator("cInd_" + n.ToString(), new Vector2(228 + 50 * xn, 87 - 22 * yn), cargo[n].Amount, cargo[n].type);
                    xn++;
                    if (xn > 3)
                    {
                        yn++;
                        xn = 0;
                    }
                }
                lastCargoNegated = MCargo.Negate(cargo);
            }
        }
    }

    void OnPress(bool isPressed)
    {
        if (!isPressed)
            return;

        LevelEngine.IgnoreInputs();

        if (this.activeUnit)
        {
            subMenuGUI.Wipe();
            subMenuGUI.Open();

            // Wipe removed the old indicators, so the snapshot is reset. For any non-empty cargo,
            // the next Update then sees a difference and redraws.
            this.lastCargoNegated = new MCargo.CargoBox[0];

            // True matches the "btn_CargoTrML" sprite that the mode button is created with, and
            // OnToggleTrMode keeps the two in step.
            this.trLimit = true;
            GameObject btnCTrMode = subMenuGUI.AddButton("btn_TrCargoMode", "btn_CargoTrML", false);
            this.btnTrCModeBG = btnCTrMode.transform.FindChild("BG").GetComponent<UISprite>();
            btnCTrMode.GetComponent<ToolTip>().Text = "UUI-SM-CTrMTT";
            UIButtonMessage btnCTrModec = btnCTrMode.AddComponent<UIButtonMessage>();
            btnCTrModec.trigger = UIButtonMessage.Trigger.OnClick;
            btnCTrModec.target = gameObject;
            // UIButtonMessage finds the handler by its name string, so renaming OnToggleTrMode
            // would break the click without a compile error.
            btnCTrModec.functionName = "OnToggleTrMode";
            GUI_SubMenu.ScaleElement(btnCTrMode, 0.7f);

            GameObject btnCTrFrom = subMenuGUI.AddButton("btn_TrCargoFrom", "btn_CargoTrFrom", false);
            btnCTrFrom.GetComponent<ToolTip>().Text = "UUI-SM-CFromTT";
            this.btnTrCFromBHandler = btnCTrFrom.AddComponent<Btn_CargoTransfer>();
            this.btnTrCFromBHandler.transferTo = false;
            this.btnTrCFromBHandler.rootUIPanel = this.rootUIPanel;
            // Both handlers start at "All" and change only when OnAmountChange copies the list
            // value into them.
            this.btnTrCFromBHandler.amount = "All";
            this.btnTrCFromBHandler.parent = this;
            GameObject btnCTrTo = subMenuGUI.AddButton("btn_TrCargoTo", "btn_CargoTrTo", false);
            btnCTrTo.GetComponent<ToolTip>().Text = "UUI-SM-CToTT";
            this.btnTrCToBHandler = btnCTrTo.AddComponent<Btn_CargoTransfer>();
            this.btnTrCToBHandler.transferTo = true;
            this.btnTrCToBHandler.rootUIPanel = this.rootUIPanel;
            this.btnTrCToBHandler.amount = "All";
            this.btnTrCToBHandler.parent = this;

            GameObject plTrType = subMenuGUI.AddPopupList("trType", new Vector2(1f, -40f), new List<string>(), MCargo.CargoType.Mass.ToString());
            plTrType.GetComponent<ToolTip>().Text = "UUI-SM-CTCTTT";
            this.plCTrTypePL = plTrType.GetComponent<UIPopupList>();
            this.plCTrTypePL.items.Clear();
            // Covers cargo type values 1 to 21 and skips names that start with "dummy". Each name
            // gets its sort priority as a right-aligned four-character prefix, so the string sort
            // orders the list by priority. For example, priority 5 with "Mass" becomes "   5Mass",
            // which sorts by the number and then is cut back to "Mass" at the Substring(4) step.
            for (int n = 1; n < 22; n++)
            {
                string name = ((MCargo.CargoType)n).ToString();
                if (!name.StartsWith("dummy"))
                    this.plCTrTypePL.items.Add(string.Format("{0,4}{1}", MCargo.CargoSortPrio((MCargo.CargoType)n), name));
            }
            this.plCTrTypePL.items.Sort();
            for (int n = 0; n < this.plCTrTypePL.items.Count; n++)
            {
                this.plCTrTypePL.items[n] = this.plCTrTypePL.items[n].Substring(4);
            }
            // The callback is registered before the initial value is assigned.
            EventDelegate.Add(this.plCTrTypePL.onChange, OnTypeChange);
            this.plCTrTypePL.value = MCargo.CargoType.Mass.ToString();

            GameObject plTrAmount = subMenuGUI.AddPopupList("trAmount", new Vector2(1f, -60f), new List<string>(), "All");
            this.plCTrAmountPL = plTrAmount.GetComponent<UIPopupList>();
            this.plCTrAmountPL.gameObject.GetComponent<ToolTip>().Text = "UUI-SM-CTATT";
            // Registered before the items are filled and before "B1" is selected.
            EventDelegate.Add(this.plCTrAmountPL.onChange, OnAmountChange);
            this.plCTrAmountPL.items.Clear();
            this.plCTrAmountPL.items.Add("All");
            this.plCTrAmountPL.items.Add("10");
            this.plCTrAmountPL.items.Add("50");
            this.plCTrAmountPL.items.Add("100");
            this.plCTrAmountPL.items.Add("B1");
            this.plCTrAmountPL.items.Add("B2");
            this.plCTrAmountPL.items.Add("B3");
            this.plCTrAmountPL.items.Add("B4");
            this.plCTrAmountPL.value = "B1";

            labMassC = subMenuGUI.AddLable("lab_CargoInfo", new Vector2(176, 23), "0");
            labMassC.width = 200;
        }
    }

    void OnDestroy()
    {
    }

    void StopSubMenu_CargoItf()
    {
        subMenuGUI.Close();
    }

    /// <summary>
    /// The raw list string, such as "All", "50" or "B2", goes unchanged to both transfer buttons.
    /// </summary>
    public void OnAmountChange()
    {
        this.btnTrCToBHandler.amount = plCTrAmountPL.value;
        this.btnTrCFromBHandler.amount = plCTrAmountPL.value;
    }

    public void OnTypeChange()
    {
        // CTypeFrom receives the bare type name, which works only because the priority prefix was
        // removed when the list was built.
        MCargo.CargoType cct = MCargo.CTypeFrom(plCTrTypePL.value);
        this.btnTrCToBHandler.cargoType = cct;
        this.btnTrCFromBHandler.cargoType = cct;
    }

    public void OnToggleTrMode()
    {
        this.trLimit = !this.trLimit;
        // The limited mode shows "btn_CargoTrML" and the other mode shows "btn_CargoTrMA".
        this.btnTrCModeBG.spriteName = trLimit ? "btn_CargoTrML" : "btn_CargoTrMA";
    }
}
