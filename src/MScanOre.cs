using UnityEngine;

public class MScanOre : Module
{
	
	public int range;
	
	//--functions--
	// Use this for initialization
	void Awake ()
	{
		// Set in Awake so the ability is in place before any Start runs.
		ability = Abilitys.scanOre;
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
