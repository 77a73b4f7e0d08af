/*
 * Plays a random clip for a named player event, drawn from the Inspector list for that event.
 * PlaySound returns early when the PLAYRPLS preference is 0 or when the PhotonView is missing or
 * not owned by this client, so only the local owner's instance makes sound.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
public class PlayerAudio : MonoBehaviour
{
    public List<AudioClip> StartClips;
    public List<AudioClip> MovingClips;
    public List<AudioClip> AttackClips;
    public List<AudioClip> DamageClips;
    public List<AudioClip> DeathClips;
    [Header("-----------SKILL-------------")]
    public List<AudioClip> FSkillClips;
    public List<AudioClip> SSkillClips;
    public List<AudioClip> TSkillClips;
    public List<AudioClip> UltSkillClips;
    public AudioSource AudioSource;

    public PhotonView PhotonObject;

    private static Dictionary<string, int> dp;
    public void PlaySound(string soundType)
    {
        if (PlayerPrefs.GetInt("PLAYRPLS", 1) == 0)
            return;
        if (!(PhotonObject != null && PhotonObject.isMine))
        {
            return;
        }

        // An event name that matches no case still stops the source here and then plays nothing.
        if (AudioSource.isPlaying)
        {
            AudioSource.Stop();
        }

        switch (soundType)
        {
            case "Create":
                // Integer Random.Range excludes its upper bound, so 3 clips give index 0, 1 or 2;
                // an empty list yields 0 and the indexing throws, so each list in use needs at
                // least one clip.
                int ranIndex=Random.Range(0, StartClips.Count);
                AudioSource.PlayOneShot(StartClips[ranIndex]);
                break;
            case "Moving":
                // Variables declared in one case are scoped to the whole switch, so later cases
                // reuse ranIndex and ranIndexOneShot without redeclaring them; moving these
                // declarations breaks those cases.
                int ranIndexOneShot= Random.Range(0, MovingClips.Count);
                AudioSource.PlayOneShot(MovingClips[ranIndexOneShot]);
                break;
            case "Attack":
                ranIndexOneShot = Random.Range(0, AttackClips.Count);
                AudioSource.PlayOneShot(AttackClips[ranIndexOneShot]);
                break;
            case "Damage":
                ranIndexOneShot = Random.Range(0, DamageClips.Count);
                AudioSource.PlayOneShot(DamageClips[ranIndexOneShot]);
                break;
            case "Death":
                ranIndexOneShot = Random.Range(0, DeathClips.Count);
                AudioSource.PlayOneShot(DeathClips[ranIndexOneShot]);
                break;
            case "FSkill":
                ranIndex = Random.Range(0, FSkillClips.Count);
                AudioSource.PlayOneShot(FSkillClips[ranIndex]);
                break;
            case "SSkill":
                ranIndex = Random.Range(0, SSkillClips.Count);
                AudioSource.PlayOneShot(SSkillClips[ranIndex]);
                break;
            case "TSkill":
                ranIndex = Random.Range(0, TSkillClips.Count);
                AudioSource.PlayOneShot(TSkillClips[ranIndex]);
                break;
            case "UltSkill":
                ranIndex = Random.Range(0, UltSkillClips.Count);
                AudioSource.PlayOneShot(UltSkillClips[ranIndex]);
                break;
        }
    }
}
