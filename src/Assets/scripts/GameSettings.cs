using UnityEngine;

/// <summary>
/// Globale Einstellungen des Spiels: Version, Netzwerk, Pfade der Datendateien und die gespeicherten Reglerwerte.
/// </summary>
public static class GameSettings {
	public const string version = "0.1";
	public const int versionNum = 1;
	public const int serverPort = 25000;
	public const int maxPlayer = 8;
	
	// der erreichbare Login-Server (von LoginServerHandler gesetzt)
	public static string availableServer = string.Empty;
	
	// Netzwerkgruppen der RPCs
	public enum NetGroup { General, ServerLobby, InGame, Chat }
	
	// Versionsarten als Bits (wie LoginServerHandler sie liest)
	public enum VersionType { IsTest = 1, IsAlpha = 2, IsRelease = 4 }
	
	public static int ValidVersionTypes {
		get { return PlayerPrefs.GetInt("ValidVersionTypes", (int)VersionType.IsRelease); }
		set { PlayerPrefs.SetInt("ValidVersionTypes", value); PlayerPrefs.Save(); }
	}
	
	// Pfade (Ordner enden mit "/")
	public static string pathMap;
	public static string pathMissions;
	public static string pathAIPlayerTiers;
	public static string pathKeyCombinations;
	
	// Reglerwerte
	public static SliderValueSaved CamWheelSpeed;
	public static SliderValueSaved CamMouseXSpeed;
	public static SliderValueSaved CamMoveSpeed;
	public static SliderValueSaved CamTurnSpeed;
	public static SliderValueSaved AudioVolume;
	public static SliderValueSaved AudioVolumeSystem;
	public static SliderValueSaved AudioVolumeMusik;
	public static SliderValueSaved AudioVolumeEffect;
	public static SliderValueSaved SqrDetailFade;
	
	// Rand in Pixeln, an dem die Karte scrollt
	public static float scrollBorder = 10;
	// Faktor der Kameraentfernung (von LevelEngine gesetzt)
	public static float distanceFac = 1;
	
	private static bool initialized = false;
	
	static GameSettings() {
		Init();
	}
	
	public static void Init() {
		if (initialized) return;
		initialized = true;
		
		pathMap = Application.dataPath + "/Maps/";
		pathMissions = Application.dataPath + "/Missions/";
		pathAIPlayerTiers = Application.dataPath + "/AIPlayerTiers/";
		pathKeyCombinations = Application.dataPath + "/KeyCombinations.xml";
		
		CamWheelSpeed = new SliderValueSaved(10, 1, 50, "CamWheelSpeed");
		CamMouseXSpeed = new SliderValueSaved(5, 0.5f, 20, "CamMouseXSpeed");
		CamMoveSpeed = new SliderValueSaved(100, 10, 500, "CamMoveSpeed");
		CamTurnSpeed = new SliderValueSaved(90, 10, 360, "CamTurnSpeed");
		AudioVolume = new SliderValueSaved(1, 0, 1, "AudioVolume");
		AudioVolumeSystem = new SliderValueSaved(1, 0, 1, "AudioVolumeSystem");
		AudioVolumeMusik = new SliderValueSaved(0.5f, 0, 1, "AudioVolumeMusik");
		AudioVolumeEffect = new SliderValueSaved(1, 0, 1, "AudioVolumeEffect");
		SqrDetailFade = new SliderValueSaved(250000, 10000, 4000000, "SqrDetailFade");
	}
	
	public static void SetSpeedsToDefault() {
		CamWheelSpeed.SetVal(10);
		CamMouseXSpeed.SetVal(5);
		CamMoveSpeed.SetVal(100);
		CamTurnSpeed.SetVal(90);
	}
	
	public static void SetAudioToDefault() {
		AudioVolume.SetVal(1);
		AudioVolumeSystem.SetVal(1);
		AudioVolumeMusik.SetVal(0.5f);
		AudioVolumeEffect.SetVal(1);
	}
	
	/// <summary>
	/// Mausbewegung: x, y = Bewegung (mit Geschwindigkeit und Kameraentfernung), z = Mausrad
	/// </summary>
	public static Vector3 GetMouseDelta() {
		float speed = CamMouseXSpeed.GetVal() * distanceFac;
		return new Vector3(Input.GetAxis("Mouse X") * speed, Input.GetAxis("Mouse Y") * speed,
		                   Input.GetAxis("Mouse ScrollWheel") * CamWheelSpeed.GetVal());
	}
	
	/// <summary>
	/// true = weit entfernt (hinter der Detailgrenze)
	/// </summary>
	public static bool DetailFade(float sqrDist) {
		return sqrDist > SqrDetailFade.GetVal();
	}
}
