/*
 * Enables AIGameObject on start when the Offline preference equals 1.
 */
using UnityEngine;

public class OfflineMode : MonoBehaviour
{
	public GameObject AIGameObject;

	private void Start()
	{
		if (PlayerPrefs.GetInt("Offline", 0) == 1)
			AIGameObject.SetActive(true);
	}

	private void Update()
	{
		
	}
}
