/// <summary>
/// Condition checks if a player has no more unit of given class on the map.
/// If there ist at least one unit on the map, than this condition failse.
/// </summary>
public class ConPlayerLostAllUnitsOfClass : Condition
{
	string templateName;

	public ConPlayerLostAllUnitsOfClass(string templateName)
		: base()
	{
        nameLocKey = "MCon-PLAllUOf";
		this.templateName = templateName;
	}

	/// <summary>
	/// True only when the player owns zero units of templateName; a single remaining unit makes it
	/// false.
	/// </summary>
	public override bool Check(AFPlayer player)
	{
		return (player.PlayerUnitCountOf(templateName) == 0);
	}

	public override int[] Status(AFPlayer player)
	{
		int[] status = new int[1];
		// Reports the current count, so three remaining units give the status {3}.
		status[0] = player.PlayerUnitCountOf(templateName);
		return status;
	}

	public override string StatusString(AFPlayer player)
	{
        return nameLocKey + "|" + templateName + "|" + (Check(player) ? "MCon-Fail" : "MCon-OK");
	}
}
