/*
 * Combines child conditions with OR: Check passes when any child passes, and StatusString joins
 * the children's parsed status texts with the localized "or" word.
 */
using UnityEngine;

public class ConLogicOr : Condition
{
	private Condition[] conditions;
	private string conectionLocalized = string.Empty;
	
	public ConLogicOr(Condition[] conditions)
	{
		this.nameLocKey = "MCon-Logic";
		this.conectionLocalized = Localization.instance.Get("MCon-Or");
		this.conditions = conditions;
	}
	
	public override bool Check (AFPlayer player)
	{
		if(this.conditions == null){return true;}
		// An empty list counts as met, unlike a plain OR over no terms, which would start and stay
		// false.
		if(this.conditions.Length == 0){return true;}
		
		bool tmp = false;
		for(int i = 0; i < conditions.Length; i++)
		{
			// The non-short-circuit | makes every child's Check run even after one has passed.
			tmp = tmp | conditions[i].Check(player);
		}
		
		return tmp;
	}
	
	public override string StatusString (AFPlayer player)
	{
		if(this.conditions == null || this.conditions.Length == 0){return string.Empty;}
		
		string tmp = string.Empty;
		for(int i = 0; i < conditions.Length; i++)
		{
			tmp += "\n" + this.conectionLocalized + " " + ToolTip.Parse(conditions[i].StatusString(player),Localization.instance);
		}
		// Removes the first "\n"+word+" " separator, so the text starts with the first child's
		// status.
		return this.nameLocKey + "|" + tmp.Substring(("\n " + this.conectionLocalized).Length);
	}
}
