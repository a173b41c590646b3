/*
 * A condition that is never met, while its status text always reports OK.
 */
using UnityEngine;

public class ConNever : Condition
{
	public ConNever()
	{
		this.nameLocKey = "MCon-Never";
		
	}
	
	public override bool Check (AFPlayer player)
	{
		return false;
	}
	
	public override string StatusString (AFPlayer player)
	{
		return this.nameLocKey + "|MCon-OK";
	}
	
}
