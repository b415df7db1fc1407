/*
 * Keeps a notification object hidden from Start onward and hides it again each time the game-saved
 * event fires; OnDestroy removes that listener.
 */
using UnityEngine;
using UnityEngine.Events;

public class CantSaveNotification : MonoBehaviour
{
	[SerializeField] private GameObject contentObject;

	private void Start()
	{
		contentObject.SetActive(false);
		
		EventManager.Events.OnGameSaved.AddListener(Hide);
	}

	private void OnDestroy()
	{
		EventManager.Events.OnGameSaved.RemoveListener(Hide);
	}

	private void Show()
	{
		contentObject.SetActive(true);
	}
	
	private void Hide()
	{
		contentObject.SetActive(false);
	}
}
