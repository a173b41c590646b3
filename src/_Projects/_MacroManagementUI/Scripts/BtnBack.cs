using UnityEngine;

public class BtnBack : MonoBehaviour {
	
	// Hides the Main Menu again and cancels the pause.
	
	
	[SerializeField]
	GameObject MainMenuUIPanel;
	
	
	void OnClick()
	{
		MainMenuUIPanel.SetActive(false);
		// Resumes at the game's own time scale rather than 1, so a changed game speed is kept.
		Time.timeScale = LevelEngine.currentTimeScale; 
		
	}
	
}
