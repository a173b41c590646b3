/*
 * Restores the stored time scale, then ends the game.
 */
using UnityEngine;

public class BtnMainMenu : MonoBehaviour
{
	void OnClick()
	{
		Time.timeScale = LevelEngine.currentTimeScale;
		NetworkMaster.Instance.OnEndGame();
	}
}
