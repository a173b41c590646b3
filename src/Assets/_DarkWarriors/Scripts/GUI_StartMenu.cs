/*
 * Drives the start menu: player name, server address and the option panels for camera speeds,
 * audio volumes, language, accepted version types and detail distance. Start initializes
 * GameSettings, finds each slider and toggle by child path under Options, loads their values from
 * GameSettings, hides every panel and then sets isInitialized. Slider handlers write the slider
 * position back into the matching GameSettings entry, and audio handlers also push the new volume
 * to UIAudioController. Player name and server address are kept in PlayerPrefs.
 */
using UnityEngine;

public class GUI_StartMenu : MonoBehaviour {

	[SerializeField]
	private GameObject levelEngine;
	[SerializeField]
	private UIInput uiIPlayerName;
	[SerializeField]
	private UIEditablePopupList uiEPLServerAddr;
	[SerializeField]
	private GameObject playerMat0;
	
	private Unit demoMShip;
	
	// CamMovement
	private Transform speedOptions;
	private UISlider uiSCamTurnSpeed;
	private UISlider uiSCamMoveSpeed;
	private UISlider uiSCamWheelSpeed;
	private UISlider uiSCamMouseXSpeed;
	
	// Audio
	private Transform audioOptions;
	private UISlider uiSAudioVol;
	private UISlider uiSAudioVolSystem;
	private UISlider uiSAudioVolMusik;
	private UISlider uiSAudioVolEffect;

	
	// Server
	private Transform serverOptions;
	
	// general
	private Transform serverGeneral;
	private UIPopupList					uiPLLanguage;
	private UISlider uiSLevelOfDetail;
	private Localization localization;
	
	// general
	private bool isInitialized = false;
	
	// input
	private Color playerNameTextColor;
	
	// Use this for initialization
	void Start () {
		GameSettings.Init();
		
		// input
		playerNameTextColor = uiIPlayerName.label.color;
		// An empty stored name falls back to the placeholder, which is saved and shown in red as
		// not yet chosen.
		if(PlayerPrefs.GetString("PlayerName") != string.Empty) {
			uiIPlayerName.value = PlayerPrefs.GetString("PlayerName");
		} else {
			uiIPlayerName.value = "PlayerName";
			PlayerPrefs.SetString("PlayerName", "PlayerName");
			uiIPlayerName.label.color = Color.red;
		}
		
		// every actual server is initially empty
		PlayerPrefs.SetString("actualServer", string.Empty);
		
		
		// cameraOptions
		speedOptions 			= transform.FindChild("Options").FindChild("Options_Speeds");
		// Sliders are found by exact child name under Options/Options_Speeds, so renaming a child
		// in the scene breaks this lookup.
		uiSCamWheelSpeed 		= speedOptions.FindChild("SliderMouseWheel").GetComponent<UISlider>();
		uiSCamMouseXSpeed 		= speedOptions.FindChild("SliderMouseX").GetComponent<UISlider>();
		uiSCamMoveSpeed 		= speedOptions.FindChild("SliderScrollSpeed").GetComponent<UISlider>();
		uiSCamTurnSpeed 		= speedOptions.FindChild("SliderTurnSpeed").GetComponent<UISlider>();
		uiSCamWheelSpeed.value 	= GameSettings.CamWheelSpeed.GetSliderValue();
		uiSCamMouseXSpeed.value	= GameSettings.CamMouseXSpeed.GetSliderValue();
		uiSCamMoveSpeed.value 	= GameSettings.CamMoveSpeed.GetSliderValue();
		uiSCamTurnSpeed.value 	= GameSettings.CamTurnSpeed.GetSliderValue();
		// Each options panel starts hidden once its controls are loaded.
		speedOptions.gameObject.SetActive(false);
		
		// audioOptions
		audioOptions 				= transform.FindChild("Options").FindChild("Options_Audio");
		uiSAudioVol 				= audioOptions.FindChild("SliderVolume").GetComponent<UISlider>();
		uiSAudioVolSystem 			= audioOptions.FindChild("SliderVolumeSystem").GetComponent<UISlider>();
		uiSAudioVolMusik 			= audioOptions.FindChild("SliderVolumeMusik").GetComponent<UISlider>();
		uiSAudioVolEffect 			= audioOptions.FindChild("SliderVolumeEffect").GetComponent<UISlider>();
		uiSAudioVol.value 			= GameSettings.AudioVolume.GetSliderValue();
		uiSAudioVolSystem.value 	= GameSettings.AudioVolumeSystem.GetSliderValue();
		uiSAudioVolEffect.value 	= GameSettings.AudioVolumeEffect.GetSliderValue();
		uiSAudioVolMusik.value 		= GameSettings.AudioVolumeMusik.GetSliderValue();
		audioOptions.gameObject.SetActive(false);
		
		// serverOptions
		serverOptions = transform.FindChild("Options").FindChild("Options_Server");
		serverOptions.gameObject.SetActive(false);
		
		// generalOptions
		serverGeneral = transform.FindChild("Options").FindChild("Options_General");
		uiPLLanguage = serverGeneral.FindChild("PopupList Language").GetComponent<UIPopupList>();
		localization = (Localization)FindObjectOfType(typeof(Localization));
		// The starting language follows the system language: German maps to ger-de and every other
		// language to uk-en.
		localization.startingLanguage = string.Empty;
		switch(Application.systemLanguage) {
			case SystemLanguage.German: 			localization.startingLanguage = "ger-de"; break;
			case SystemLanguage.English: 			localization.startingLanguage = "uk-en"; break;
			default: 								localization.startingLanguage = "uk-en"; break;
		}
		// The popup shows the language Localization is currently using; any unknown code is shown
		// as the UK English entry.
		switch(localization.currentLanguage) {	
			case "ger-de": uiPLLanguage.value = "Deutsch (Ger)"; break;
			case "uk-en": uiPLLanguage.value = "Enlish (UK)"; break;
			default: uiPLLanguage.value = "Enlish (UK)"; break;
		}
		Transform t = serverGeneral.FindChild("VersionCheck");
		// Each toggle is on exactly when its VersionType bit is set in ValidVersionTypes.
		t.FindChild("Opt_Test").GetComponent<UIToggle>().value = (GameSettings.ValidVersionTypes & (int)GameSettings.VersionType.IsTest) == 0 ? false : true;
		t.FindChild("Opt_Release").GetComponent<UIToggle>().value = (GameSettings.ValidVersionTypes & (int)GameSettings.VersionType.IsRelease) == 0 ? false : true;
		t.FindChild("Opt_Alpha").GetComponent<UIToggle>().value = (GameSettings.ValidVersionTypes & (int)GameSettings.VersionType.IsAlpha) == 0 ? false : true;
		uiSLevelOfDetail = serverGeneral.FindChild("SliderDetailLevelDistance").GetComponent<UISlider>();
		uiSLevelOfDetail.value = GameSettings.SqrDetailFade.GetSliderValue();
		serverGeneral.gameObject.SetActive(false);
		
		// Set last; the guarded handlers do nothing before this point, so no change raised while
		// sliders are being filled is written into GameSettings.
		isInitialized = true;
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void OnSetPlayerName() {
		// Empty text or the placeholder counts as no name and turns red, but the value is still
		// saved.
		if(uiIPlayerName.value == string.Empty || uiIPlayerName.value == "PlayerName") {
			uiIPlayerName.label.color = Color.red;
		} else {
			uiIPlayerName.label.color = playerNameTextColor;
		}
		PlayerPrefs.SetString("PlayerName", uiIPlayerName.value);
		PlayerPrefs.Save();
	}
	
	public void OnSetServerAddr() {
		// Kept only in PlayerPrefs under actualServer, which Start clears each time the menu
		// starts.
		PlayerPrefs.SetString("actualServer", uiEPLServerAddr.Text);
	}
	
	
	public void OnSetSpeedsToDefault() {
		if(!isInitialized) return;
		GameSettings.SetSpeedsToDefault();
		// After the reset, the sliders are reloaded so they show the new default values.
		uiSCamWheelSpeed.value = GameSettings.CamWheelSpeed.GetSliderValue();
		uiSCamMouseXSpeed.value = GameSettings.CamMouseXSpeed.GetSliderValue();
		uiSCamMoveSpeed.value = GameSettings.CamMoveSpeed.GetSliderValue();
		uiSCamTurnSpeed.value = GameSettings.CamTurnSpeed.GetSliderValue();
	}
	
	public void OnMouseSpeedWheelChange() {
		if(!isInitialized) return;
		// GameSettings converts the slider position into the stored setting; the same pattern
		// holds for the other speed, volume and detail handlers.
		GameSettings.CamWheelSpeed.SetValBySliderVal(uiSCamWheelSpeed.value);
	}
	public void OnMouseSpeedXChange() {
		if(!isInitialized) return;
		GameSettings.CamMouseXSpeed.SetValBySliderVal(uiSCamMouseXSpeed.value);
	}
	public void OnScrollSpeedChange() {
		if(!isInitialized) return;
		GameSettings.CamMoveSpeed.SetValBySliderVal(uiSCamMoveSpeed.value);
	}
	public void OnTurnSpeedChange() {
		if(!isInitialized) return;
		GameSettings.CamTurnSpeed.SetValBySliderVal(uiSCamTurnSpeed.value);
	}
	
	public void OnSetAudioToDefault() {
		if(!isInitialized) return;
		GameSettings.SetAudioToDefault();
		uiSAudioVol.value = GameSettings.AudioVolume.GetSliderValue();
		uiSAudioVolSystem.value = GameSettings.AudioVolumeSystem.GetSliderValue();
		uiSAudioVolEffect.value = GameSettings.AudioVolumeEffect.GetSliderValue();
		uiSAudioVolMusik.value = GameSettings.AudioVolumeMusik.GetSliderValue();
	}
	
	public void OnAudioVolChange() {
		if(!isInitialized) return;
		GameSettings.AudioVolume.SetValBySliderVal(uiSAudioVol.value);
		// Master volume uses the overload without a control type, while the other volume handlers
		// refresh only controllers of their own type.
		UIAudioController.UpdateAllControlledVolumes();
	}
	public void OnAudioVolSystemChange() {
		if(!isInitialized) return;
		GameSettings.AudioVolumeSystem.SetValBySliderVal(uiSAudioVolSystem.value);
		UIAudioController.UpdateAllControlledVolumes(UIAudioController.AudioControlType.System);
	}
	public void OnAudioVolEffectChange() {
		if(!isInitialized) return;
		GameSettings.AudioVolumeEffect.SetValBySliderVal(uiSAudioVolEffect.value);
		UIAudioController.UpdateAllControlledVolumes(UIAudioController.AudioControlType.Effect);
	}
	public void OnAudioVolMusikChange() {
		if(!isInitialized) return;
		GameSettings.AudioVolumeMusik.SetValBySliderVal(uiSAudioVolMusik.value);
		UIAudioController.UpdateAllControlledVolumes(UIAudioController.AudioControlType.Musik);
	}
	
	/// <summary>
	/// Server General
	/// </summary>
	public void OnLanguageChange() {
		if(uiPLLanguage) {
			switch(uiPLLanguage.value) {
				// Maps the popup's display text back to a language code; any unmatched text
				// selects uk-en.
				case "Deutsch (Ger)": localization.currentLanguage = "ger-de"; break;
				case "Enlish (UK)": localization.currentLanguage = "uk-en"; break;
				default: localization.currentLanguage = "uk-en"; break;
			}
		}
	}
	
	public void OnVersion_Test() {
		// Clears the test bit, then sets it again only if the toggle that raised the event is on.
		// For example, with the release bit already set and this toggle on, both bits end up set.
		GameSettings.ValidVersionTypes &= ~(int)GameSettings.VersionType.IsTest;
		GameSettings.ValidVersionTypes |= UIToggle.current.value ? (int)GameSettings.VersionType.IsTest : 0;
	}
	public void OnVersion_Release() {
		GameSettings.ValidVersionTypes &= ~(int)GameSettings.VersionType.IsRelease;
		GameSettings.ValidVersionTypes |= UIToggle.current.value ? (int)GameSettings.VersionType.IsRelease : 0;
	}
	public void OnVersion_Alpha() {
		GameSettings.ValidVersionTypes &= ~(int)GameSettings.VersionType.IsAlpha;
		GameSettings.ValidVersionTypes |= UIToggle.current.value ? (int)GameSettings.VersionType.IsAlpha : 0;
	}
	public void OnLoDChange() {
		if(!isInitialized) return;
		GameSettings.SqrDetailFade.SetValBySliderVal(uiSLevelOfDetail.value);
	}
}
