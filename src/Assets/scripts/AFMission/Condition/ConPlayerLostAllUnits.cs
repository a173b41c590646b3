/*
 * Met once the player has no units left; the status text then shows failure instead of OK.
 */
using UnityEngine;

public class ConPlayerLostAllUnits  : Condition 
{
	public ConPlayerLostAllUnits()
	{
		this.nameLocKey = "MCon-PLAllU";
	}
	
	public override bool Check (AFPlayer player)
	{
		return (player.PlayerUnitCount == 0);
	}
	
	public override int[] Status (AFPlayer player)
	{
		int[] tmp = new int[1];
		tmp[0] = player.PlayerUnitCount;
		return tmp;
	}
	
	public override string StatusString (AFPlayer player)
	{
		return this.nameLocKey + "|" + (Check(player)?"MCon-Fail":"MCon-OK");
	}
	
}
