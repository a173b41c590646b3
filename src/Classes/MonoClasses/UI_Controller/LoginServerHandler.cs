using UnityEngine;

using System;
using System.Xml;
	
public class LoginServerHandler : MonoBehaviour {
	[SerializeField]
	private string[] serverURLs;
	
	private int actualCheckIndex = 0;
	private bool fetching = false;
	
	[SerializeField]
	private string pingURL;
	[SerializeField]
	private string getVersionURL;
	
	
	[SerializeField]
	private GameObject startMenu;
	[SerializeField]
	private GameObject versionWarning;
	
	
	private string availableServer = string.Empty;
	private string newVersionURL = string.Empty;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (!Screen.fullScreen){
			// In windowed mode an odd size is rounded down to even, e.g. 1025x769 becomes
			// 1024x768.
			if(Screen.width % 2 != 0 || Screen.height % 2 != 0){
				Screen.SetResolution((Screen.width%2 != 0 ? Screen.width-1:Screen.width),
				                     (Screen.height%2 != 0 ? Screen.height-1:Screen.height),
				                     Screen.fullScreen);
			}
		}

		// Only one ping runs at a time. The index advances when the request is sent, which is why
		// OnPing reads index-1.
		if(availableServer == string.Empty && !fetching){
			// solange durchlaufen, bist der Server gefunden ist
			if(actualCheckIndex < serverURLs.Length){
				fetching = true;
				gameObject.AddComponent<WWWFetch>().Fetch (new WWW(serverURLs[actualCheckIndex++]+pingURL), 
				0.5f, OnPing, OnPingFailed);
			}else{
				// Every URL failed: show the menu and remove this component so Update stops
				// pinging.
				startMenu.SetActive(true);
				Debug.Log ("No server reachable");
				Destroy(this);
			}
		}
	}
	
	/// <summary>
	/// Raises the ping event.
	/// </summary>
	/// <param name="www">Www.</param>
	private void OnPing (WWW www) {
		// A non-empty availableServer stops further pings in Update.
		availableServer = serverURLs[actualCheckIndex-1];
		GameSettings.availableServer = availableServer;
		fetching = false;
		
		// Bit 1 adds Test, 2 adds Alpha, 4 adds Release, and Hotfix is always included; for
		// example, 5 gives "?type=Hotfix|Test|Release".
		int vtype = GameSettings.ValidVersionTypes;
		string typeParse = "?type=Hotfix";
		if ((vtype & 1) != 0){
			typeParse+="|Test";
		}
		if ((vtype & 2) != 0){
			typeParse+="|Alpha";
		}
		if ((vtype & 4) != 0){
			typeParse+="|Release";
		}
		
		// hole versionsinformationen
		gameObject.AddComponent<WWWFetch>().Fetch (new WWW(availableServer+getVersionURL+typeParse), 2.0f,	
		                                           OnGetVersion, OnFetchFailed);
	}
	
	/// <summary>
	/// Raises the ping failed event.
	/// </summary>
	/// <param name="www">Www.</param>
	private void OnPingFailed (WWW www) {
			fetching = false;
	}
	
	/// <summary>
	/// Raises the get version event.
	/// </summary>
	/// <param name="www">Www.</param>
	private void OnGetVersion (WWW www) {
		XmlDocument mXmlDocument = new XmlDocument();
		// No resolver, so external DTDs or entities in the reply are not fetched.
		mXmlDocument.XmlResolver = null;
		try{
			mXmlDocument.LoadXml(www.text);
		}catch(XmlException exc){
			// überprüfung auf Serverinfo
			if(www.text == "no such version"){
				startMenu.SetActive(true);
				return;
			}

			Debug.Log (exc.Message);
			Debug.Log (www.text);
			startMenu.SetActive(true);
			return;
		}
		
		XmlElement versionInfo = mXmlDocument.DocumentElement;	
		// 0: letzte Version aus den holen (im leichten Server liegt da nur eine)
		XmlElement versionNode = (XmlElement) versionInfo.GetElementsByTagName("version")[0];
		// Without a versionNum attribute the client counts as up to date.
		if(versionNode.GetAttribute("versionNum") != string.Empty){
			// lokale Version kleiner als serverversion
			if(GameSettings.versionNum < Convert.ToInt32(versionNode.GetAttribute("versionNum"))){
				newVersionURL = versionNode.GetAttribute("sourceLink");
				versionWarning.SetActive(true);
				
				// editiere die meldung
				versionWarning.transform.FindChild("LabelMsg").GetComponent<UILabel>().text = ToolTip.Parse(
					Localization.instance.Get("LS-Version"), new string [] {"LS-Version", versionNode.GetAttribute("name")});
			}else{
				startMenu.SetActive(true);			
			}
		}else{
			startMenu.SetActive(true);
		}
	}
	
	/// <summary>
	/// Raises the fetch failed event.
	/// </summary>
	/// <param name="www">Www.</param>
	private void OnFetchFailed (WWW www) {
		// A null www stands for a timeout, not an HTTP error.
		if(www != null){
			Debug.Log(www.error);
		}else{
			Debug.Log("Server timeout: "+availableServer);
		}
		startMenu.SetActive(true);
	}
	
	/// <summary>
	/// Raises the version confirm event.
	/// </summary>
	/// <param name="btn">Button</param>
	private void OnVersionConfirm (GameObject btn) {
		btn.SetActive(false);
		startMenu.SetActive(true);
	}
	
	/// <summary>
	/// Raises the version download event.
	/// </summary>
	private void OnVersionDownload () {
		if(newVersionURL != string.Empty){
			// sourceLink is a path under the server's "Sources/" folder.
			Application.OpenURL (availableServer+"Sources/"+newVersionURL);
		}
		// Quits even without a download link; Application.Quit has no effect in the editor.
		Application.Quit();		// @see http://docs.unity3d.com/Documentation/ScriptReference/Application.Quit.html
	}
}
