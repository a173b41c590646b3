/*
 * Sums the player's team domination over one or more mission objects and compares the total with a
 * limit. Check tests the sum, Status returns [sum, limit], and StatusString adds the object names.
 */
using UnityEngine;

public class ConPlayerDominatesObject : Condition 
{
	private int limit = 50;
	
	private MissionObject[] missionObjects;
	
	public ConPlayerDominatesObject(MissionObject missionObject,int limit)
	{
		this.nameLocKey = "MCon-PlDomObjs";
		this.missionObjects = new MissionObject[]{missionObject};
		// Clamped to at least 1, so a total domination of zero never meets the condition.
		this.limit = Mathf.Clamp(limit,1,int.MaxValue);
	}
	
	public ConPlayerDominatesObject(MissionObject[] missionObjects, int limit)
	{
		this.nameLocKey = "MCon-PlDomObjs";
		this.missionObjects = missionObjects;
		this.limit = Mathf.Clamp(limit,1,int.MaxValue);
	}
	
	public override bool Check (AFPlayer player)
	{
		if(this.missionObjects == null){return false;}
		
		int loc = 0;
		for(int i =0; i < this.missionObjects.Length; i++)
		{
			if(this.missionObjects[i] != null)
			{
				loc = loc + this.missionObjects[i].GetDominationOf(player.TeamKey());
			}
		}
		// For example, dominations of 30 and 25 against a limit of 50 give 55, which passes.
		return (loc>=this.limit);
	}
	
	public override int[] Status (AFPlayer player)
	{
		// Stays [0, 0] when there is no list, because the limit is only written after the loop.
		int[] tmp = new int[2];
		if(this.missionObjects == null){return tmp;}
		for(int i =0; i < this.missionObjects.Length; i++)
		{	
			if(this.missionObjects[i] != null)
			{
				tmp[0] = tmp[0] + this.missionObjects[i].GetDominationOf(player.TeamKey());
			}
		}
		tmp[1] = this.limit;
		return tmp;
	}
	
	public override string StatusString (AFPlayer player)
	{
		int cDom = 0;
		string cStr = string.Empty;
		for(int i =0; this.missionObjects != null && i < this.missionObjects.Length; i++)
		{
			if(this.missionObjects[i] != null)
			{
				cDom = cDom + this.missionObjects[i].GetDominationOf(player.TeamKey());
				
				cStr = cStr + ", " + this.missionObjects[i].localizedName;
			}
		}
		// Drops the leading ", " that the loop puts before the first name.
		cStr = cStr != string.Empty ? cStr.Substring(2) : string.Empty;
		return this.nameLocKey + "|" + cStr + "|" + cDom + "|" + limit;
	}
}
