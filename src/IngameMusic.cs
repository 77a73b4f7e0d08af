/*
 * Plays looping background music through one AudioSource, starting with the pick-hero track, and
 * keeps it in step with the PLAYRPLS preference.
 */
using UnityEngine;

public class IngameMusic : MonoBehaviour
{
    public AudioClip PickHeroMusic;
    public AudioClip LiningMusic;
    public AudioSource AudioSource;

    // Use this for initialization
    void Start()
    {
        if (PlayerPrefs.GetInt("PLAYRPLS", 1) == 1)
        {
            PlaySound("PickHero");
        }
    }

    private void FixedUpdate()
    {
        // Polled every physics step, so a preference of 0 stops playback and 1 restarts the
        // assigned clip without any call into this component.
        if (AudioSource.isPlaying && PlayerPrefs.GetInt("PLAYRPLS", 1) == 0)
        {
            AudioSource.Stop();
        }

        if (!AudioSource.isPlaying && PlayerPrefs.GetInt("PLAYRPLS", 1) == 1)
        {
            AudioSource.Play();
        }
    }

    public void PlaySound(string soundType)
    {
        if (AudioSource.isPlaying)
        {
            AudioSource.Stop();
        }

        if (PlayerPrefs.GetInt("PLAYRPLS", 1) == 0)
        {
            return;
        }

        switch (soundType)
        {
            case "PickHero":
                AudioSource.clip = PickHeroMusic;
                break;
            case "LiningMusic":
                AudioSource.clip = LiningMusic;
                break;
            // An unrecognised name keeps the current clip and restarts it.
            default:
                break;
        }

        AudioSource.Play();
        AudioSource.loop = true;
    }
}
