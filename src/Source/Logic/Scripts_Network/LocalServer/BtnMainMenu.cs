using UnityEngine;

public class BtnMainMenu : MonoBehaviour
{
	void OnClick()
	{
		NetworkMaster.Instance.OnEndGame();
	}
}
