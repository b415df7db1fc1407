/*
 * Popup that opens and pauses the game unless GameUI has already flagged out-of-storage; Hide
 * unpauses, then closes.
 */
using UnityEngine;

public class CantSavePopup : PopUp
{
	public override void Open(bool onTop = false, int orderInLayer = 0)
	{
		if (GameUI.I.OutOfStorageNotified)
			return;
		
		gameObject.SetActive(true);
		
 		GameManager.I.Pause();
		
		base.Open(onTop, orderInLayer);
	}

	public void Hide()
	{
		GameManager.I.Unpause();
		
		Close();
	}
}
