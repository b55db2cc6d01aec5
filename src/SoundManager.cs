using UnityEngine;

/// <summary>
/// Singleton that plays the game's clips on the AudioSource that a ship hands it.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    [SerializeField]
    private AudioClip[] shootClips;

    [SerializeField]
    private AudioClip hitClip;

    [SerializeField]
    private AudioClip destroyClip;

    private void Awake()
    {
        if (instance == null)
            instance = this;
        else
            Debug.LogError("double SoundManager!");
    }

    /// <summary>
    /// Index 0 is the player's own broadside and 2 another ship's.
    /// </summary>
    public void ShootBall(ref AudioSource source, int index)
    {
        Play(source, shootClips[index]);
    }

    public void PlayHit(ref AudioSource source)
    {
        Play(source, hitClip);
    }

    public void PlayDestroy(ref AudioSource source)
    {
        Play(source, destroyClip);
    }

    private void Play(AudioSource source, AudioClip clip)
    {
        source.clip = clip;
        source.Play();
    }
}
