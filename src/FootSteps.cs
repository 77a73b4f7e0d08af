/*
 * Plays attack and footstep sounds through one AudioSource, only when the PLAYRPLS preference is
 * not 0 and FogShower is enabled. Attack first calls MainController.InitAttack in every case.
 */
using System;
using UnityEngine;

public class FootSteps : MonoBehaviour
{
    public bool IsRangeAttack;
    public bool IsMeatAttack;
    public bool IsSwordAttack;
    public Controller MainController;
    public Renderer FogShower;
    public AudioSource AudioSource;
	
	[SerializeField] private AudioClip[] stoneClips;
	[SerializeField] private AudioClip[] mudClips;
	[SerializeField] private AudioClip[] grassClips;
	
	[SerializeField] private AudioClip[] _attackRange = null;
	[SerializeField] private AudioClip[] _attackSword = null;
	[SerializeField] private AudioClip[] _attackMeat = null;

	void Awake () {
		
	}

	private void Attack ()
    {
        // Runs before the sound checks, so the attack starts even when sound is off or the
        // renderer is hidden.
        MainController.InitAttack();
        if (PlayerPrefs.GetInt("PLAYRPLS", 1) == 0)
        {
            return;
        }
		if (FogShower.enabled) {
            // If several flags are set, the later assignment wins, so range beats sword and sword
            // beats meat; with no flag, the clip stays null and nothing plays.
            AudioClip clip = null;
            if (IsMeatAttack)
            {
                // The integer Random.Range excludes its maximum, so the index runs from 0 to
                // Length-1.
                clip = _attackMeat[UnityEngine.Random.Range(0, _attackMeat.Length)];
            }
            if (IsSwordAttack)
            {
                clip = _attackSword[UnityEngine.Random.Range(0, _attackSword.Length)];
            }
            if (IsRangeAttack)
            {
                clip = _attackRange[UnityEngine.Random.Range(0, _attackRange.Length)];
            }
            if (clip)
            {
                AudioSource.PlayOneShot(clip);
            }
        }
	}

	private void Step() {
        if (PlayerPrefs.GetInt("PLAYRPLS", 1) == 0)
        {
            return;
        }
        if (FogShower.enabled) {
			var clip = GetRandomClip();
			AudioSource.PlayOneShot(clip);
		}
	}

	private AudioClip GetRandomClip() {
		// Draws uniformly from mudClips.
		return mudClips[UnityEngine.Random.Range(0, mudClips.Length)];
	}
}
