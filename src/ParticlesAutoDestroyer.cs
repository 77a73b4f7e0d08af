using UnityEngine;
using System.Collections;

/// <summary>
/// Plays audio unless the PLAYRPLS pref is 0, waits TimeAlive, then hides or destroys. Networked
/// objects are destroyed only by their owner.
/// </summary>
public class ParticlesAutoDestroyer : MonoBehaviour
{
    public bool IsJustHide;
    public float TimeAlive;
    private AudioSource _audio;

    private bool _isStarted;

    private bool _wasEnabled;

	IEnumerator Start()
	{
		_audio = GetComponent<AudioSource>();

        if(_audio != null)
        {
            if(PlayerPrefs.GetInt("PLAYRPLS", 1) == 1)
            _audio.Play();
        }

		yield return new WaitForSeconds(TimeAlive);
        
		_isStarted = true;

        if (IsJustHide)
	    {
            _isStarted = false;
            gameObject.SetActive(false);	    
	        
	    }
		else
		{
			PhotonView view = GetComponent<PhotonView>();
			if (view != null && view.isMine)
			{
				PhotonNetwork.Destroy(view);
			}
			else if (view == null)
			{
				Destroy(gameObject);
			}
		}
	}

	void OnEnable()
	{
		// Hidden objects reset the flag, so each re-enable restarts the timer; the first enable
		// leaves it to the engine's own Start call.
		if (!_isStarted && _wasEnabled)
		{
			StartCoroutine(Start());
		}
		_wasEnabled = true;
	}
}
