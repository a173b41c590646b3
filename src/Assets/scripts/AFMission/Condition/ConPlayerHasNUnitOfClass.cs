/*
 * Compares the player's unit count for one template name with a minimum.
 */
using UnityEngine;

public class ConPlayerHasNUnitOfClass : Condition 
{
	private string templateName;
	
	private int number;
	
	public ConPlayerHasNUnitOfClass(string templateName, int minimum)
	{
		this.nameLocKey = "MCon-PLHasNU";
		this.templateName = templateName;
		// Not clamped, so a minimum of zero or less is met by any count.
		this.number = minimum;
	}
	
	
	public override bool Check (AFPlayer player)
	{
		return (player.PlayerUnitCountOf(templateName) >= number);
	}
	
	public override int[] Status (AFPlayer player)
	{
		// Returns [current count, minimum].
		return new int[]{player.PlayerUnitCountOf(templateName),number};
	}
	
	public override string StatusString (AFPlayer player)
	{
		return this.nameLocKey + "|" + templateName + "|" + player.PlayerUnitCountOf(templateName) + "|" + number;
	}
}
