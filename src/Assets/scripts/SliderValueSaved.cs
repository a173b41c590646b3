/*
 * Keeps a float clamped to a min–max range and maps it to and from a 0 to 1 slider position. When
 * given a key, it loads the value from PlayerPrefs and saves it back on every change.
 */
using UnityEngine;

public class SliderValueSaved {
	private float val;
	private float min;
	private float max;
	
	private string playerPrefsKey;	//für PlayerPrefs
	
	public SliderValueSaved(float valDefault, float min, float max, string playerPrefsKey = "") {
		// If min exceeds max, min is set 0.1 below max.
		if (min > max) min = max -.1f; 
		if (max < min) max = min + .1f;
		this.min = min;
		this.max = max;
		this.playerPrefsKey = playerPrefsKey;
		
		//initalisiere Value
		if(PlayerPrefs.GetFloat(playerPrefsKey, min-1) == min-1) {
			SetVal(valDefault);
		} else {
			SetVal(PlayerPrefs.GetFloat(playerPrefsKey));
		} 
	}
	
	//Getter
	public float Min { get { return min; } }
	public float Max { get { return max; } }
	
	public float GetVal() { return val; }
	
	public void SetVal(SliderValueSaved obj) {
		this.min = obj.min;
		this.max = obj.max;
		this.playerPrefsKey = obj.playerPrefsKey;
		SetVal(obj.val);
	}
	
	public void SetVal(float val){
		this.val = val;
		if(this.val > max) this.val = max;
		else if(this.val < min) this.val = min;
		//save Player Prefs
		if(playerPrefsKey != string.Empty) 
		{
			PlayerPrefs.SetFloat( playerPrefsKey, this.val );
			PlayerPrefs.Save();
		}
	}
	
	public void SetValBySliderVal(float sliderVal) {
		SetVal( GetValueBySliderVal(sliderVal) );
	}
		
	public float GetSliderValue() {
		// Example: with min 5 and max 10, a value of 7.5 gives 0.5; GetValueBySliderVal turns 0.5
		// back into 7.5.
		return ( GetVal() - Min ) / (Max - Min);
	}
	
	public float GetValueBySliderVal(float sliderVal) {
		return ( Max - Min ) * sliderVal + Min;
	}
}
