/*
 * Each public handler opens one fixed web address in the system browser through
 * Application.OpenURL; the handlers share no state, and a UI button calls them by name.
 */
using UnityEngine;

public class BtnCreditsLinkhandler : MonoBehaviour {
	
	// just a bunch of handlers to open links in the browser

	void Start () 
	{
	
	}
	
	
	void Update () 
	{
	
	}
	
	
	/// <summary>
	/// The handlers differ only in the address they open.
	/// </summary>
	public void OnLoadCCBy()
	{
		Application.OpenURL("http://creativecommons.org/licenses/by/3.0/deed.en_US");
	}
	
	public void OnLoadKMLTheComplex()
	{
		Application.OpenURL("http://incompetech.com/music/royalty-free/index.html?isrc=USUAN1300025");
	}
	
	public void OnLoadKMLFiveArmies()
	{
		Application.OpenURL("http://incompetech.com/music/royalty-free/index.html?isrc=USUAN1100875");
	}
	
	public void OnLoadKMLHeroicAge()
	{
		Application.OpenURL("http://incompetech.com/music/royalty-free/index.html?isrc=USUAN1100848");
	}
	
	public void OnLoadKMLFinalCount()
	{
		Application.OpenURL("http://incompetech.com/music/royalty-free/index.html?isrc=USUAN1100657");
	}
	
	public void OnLoadKMLInterloper()
	{
		Application.OpenURL("http://incompetech.com/music/royalty-free/index.html?isrc=USUAN1100401");
	}
	
	public void OnLoadKMLChase()
	{
		Application.OpenURL("http://incompetech.com/music/royalty-free/index.html?isrc=USUAN1100399");
	}
	
	public void OnLoadKMLAllThis()
	{
		Application.OpenURL("http://incompetech.com/music/royalty-free/index.html?isrc=USUAN1300001");
	}
	
	public void OnLoadKMLPreludeAndAction()
	{
		Application.OpenURL("http://incompetech.com/music/royalty-free/index.html?isrc=USUAN1100887");
	}
	
	public void OnLoadKMLDeepHaze()
	{
		Application.OpenURL("http://incompetech.com/music/royalty-free/index.html?isrc=USUAN1100886");
	}
	
	public void OnLoadKMLFailingDefense()
	{
		Application.OpenURL("http://incompetech.com/music/royalty-free/index.html?isrc=USUAN1100726");
	}
	
	public void OnLoadSpaceFighterLoop()
	{
		Application.OpenURL("http://incompetech.com/music/royalty-free/index.html?isrc=USUAN1100672");
	}
	
	public void OnLoadKMLPlansInMotion()
	{
		Application.OpenURL("http://incompetech.com/music/royalty-free/index.html?isrc=USUAN1100429");
	}
	
	public void OnLoadKMLWeGotTrouble()
	{
		Application.OpenURL("http://incompetech.com/music/royalty-free/index.html?isrc=USUAN1100015");
	}
	
	public void OnLoadKMLTheDescent()
	{
		Application.OpenURL("http://incompetech.com/music/royalty-free/index.html?isrc=USUAN1200094");
	}
	
	public void OnLoadKMLAudionautix()
	{
		Application.OpenURL("http://audionautix.com/index.php");
	}
	
	public void OnLoadKSLBenboncan()
	{
		Application.OpenURL("http://www.freesound.org/people/sounduser-one/");
	}
	
	public void OnLoadKSLBenboncan1()
	{
		Application.OpenURL("http://www.freesound.org/people/sounduser-one/sounds/75727/");
	}
	
	public void OnLoadKSLgcmax()
	{
		Application.OpenURL("http://www.freesound.org/people/sounduser-two/");
	}
	
	public void OnLoadKSLgcmax1()
	{
		Application.OpenURL("http://www.freesound.org/people/sounduser-two/sounds/115818/");
	}
	
	public void OnLoadKSLgcmax2()
	{
		Application.OpenURL("http://www.freesound.org/people/sounduser-two/sounds/106617/");
	}
}
