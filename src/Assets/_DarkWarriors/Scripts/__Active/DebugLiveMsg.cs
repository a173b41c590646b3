/*
 * Keeps a single on-screen debug label, with the first instance whose label is assigned becoming
 * the static instance. Static calls append to or clear the label text, while FixedUpdate rewrites
 * the label with the permanent message on each physics step.
 */
using UnityEngine;

public class DebugLiveMsg : MonoBehaviour {

	private static DebugLiveMsg instance;
	private static string permMsg = string.Empty;
	
	[SerializeField]
	private UILabel label;
	
	public static DebugLiveMsg Instance { get { return instance; } }
	
	// Use this for initialization
	void Start () {
		// Without a label, the component removes itself and never registers.
		if(label==null) { Object.Destroy(this); return; }
		if(instance==null) instance = this;
	}
	
	public static void SetMsg(string val) {
		if(instance==null) return;
		instance.label.text+="\n"+val;
	}
	
	public static void SetPermMsg(string val) {
		permMsg = val;
	}
	
	public static void AddPermMsg(string val) {
		permMsg += "\n" + val;
	}
	
	public static void ClearMsg() {
		if(instance==null) return;
		instance.label.text=string.Empty;
	}
	
	void FixedUpdate () {
		instance.label.text = permMsg;
	}
	
	void OnDestroy() {
		if(instance==this) {
			instance = null;
		}
	}
}
