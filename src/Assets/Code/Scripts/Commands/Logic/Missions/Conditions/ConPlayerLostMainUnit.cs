/// <summary>
/// Some Missions are won if a player loses his Main Building.
/// This condition will be true if the player in question has 
/// less then one unit-type MAIN in his or her selection
/// </summary>
public class ConPlayerLostMainUnit : Condition
{

    public ConPlayerLostMainUnit()
		: base()
    {
        nameLocKey = "MCon-PLMainU";
    }

	/// <summary>
	/// Scans every unit; one Mothership anywhere makes this false, and an empty unit array makes it
	/// true.
	/// </summary>
	override public bool  Check(AFPlayer player)
	{
		Unit[] units = player.PlayerUnits;
		for (int i = 0; i < units.Length; i++)
		{
			if (units[i].GetUnitType() == Unit.UnitTypes.Mothership)
			{
				return false;
			}
		}
		return true;
	}

	public override int[] Status(AFPlayer player)
	{
		int[] status = new int[1];
		// 1 means no Mothership is left, 0 means at least one remains.
		status[0] = Check(player) ? 1 : 0;
		return status;
	}

	public override string StatusString(AFPlayer player)
	{
        return nameLocKey + "|" + (Check(player) ? "MCon-Fail" : "MCon-OK");
	}
}
