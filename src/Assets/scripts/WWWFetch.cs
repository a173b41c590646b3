/*
 * Watches one WWW request from Update and reports its outcome once, either through delegates or by
 * calling SendMessage with a named method on a target object, then removes itself. Fetch must be
 * called to start watching. Until then, or if Fetch rejected its arguments, Update does nothing.
 */
using UnityEngine;

public class WWWFetch : MonoBehaviour {
	public enum Mode {callback, message};	//callback - funktionsname message - msg send
	public delegate void Callback(WWW www);
	private Mode mode;
	
	private float timeout;
	
	private WWW www;
	
	private GameObject target;
	private string fNameOK;
	private string fNameError;
	
	private Callback callbackOK;
	private Callback callbackError;
	
	void Awake() {
		target = null; 
		fNameOK = string.Empty;
		www = null;
	}
	
	/// <summary>
	/// Becomes negative once the deadline has passed.
	/// </summary>
	public float TimeLeft { get { return timeout - Time.time; } }
	
	public void Fetch(WWW www, float limit, GameObject target, string functionnameOK, string functionnameError) {
		if(www == null || target == null || functionnameOK == string.Empty) return;
		mode = Mode.message;
		// The limit is clamped to 0–120 seconds, so a negative limit times out at the next check.
		timeout = Time.time + Mathf.Clamp(limit, 0.0f, 120f);
		this.target = target;
		fNameOK = functionnameOK;
		fNameError = functionnameError;
		this.www = www;
	}
	
	public void Fetch(WWW www, float limit, Callback callbackOK, Callback callbackError) {
		if(www == null || callbackOK == null) return;
		mode = Mode.callback;
		timeout = Time.time + Mathf.Clamp(limit, 0.0f, 120f);
		this.callbackOK = callbackOK;
		this.callbackError = callbackError; 
		this.www = www;
	}
	
	void Update() {
		if(www != null){
			// Success needs a finished request with no error text.
			if(www.isDone && string.IsNullOrEmpty(www.error)){
				switch(mode){
					case Mode.callback:
						callbackOK(www);
						break;
					case Mode.message:
						target.SendMessage(fNameOK, www);
						break;
				}
				// Destroying the component stops further Update calls, so each outcome is reported
				// only once.
				Destroy(this);	
			}
			else {
				// The timeout is checked before the error, so a request that failed after its
				// deadline is reported with null instead of the WWW object.
				if(timeout < Time.time) {
					switch(mode){
						case Mode.callback:
							if(callbackError != null) callbackError(null);
							break;
						case Mode.message:
							if(fNameError != string.Empty) target.SendMessage(fNameError, null);
							break;
					}
					Destroy(this);
				}	// Timeout
				else if( !string.IsNullOrEmpty(www.error) ){
					switch(mode){
						case Mode.callback:
							if(callbackError != null) callbackError(www);
							break;
						case Mode.message:
							if(fNameError != string.Empty) target.SendMessage(fNameError, www);
							break;
					}
					Destroy(this);				
				} 	// Error
			}
		}
	}
}
