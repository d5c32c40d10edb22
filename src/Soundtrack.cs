using UnityEngine;

/// <summary>
/// One persistent music player. It is silent until Resume is first called.
/// </summary>
public class Soundtrack : MonoBehaviour
{
    public AudioClip[] clips;

    static Soundtrack instance;
    AudioSource source;
    bool paused;
    float fadeStep;

    void Awake()
    {
        if (!GameController.KeepFirst(ref instance, this)) return;
        source = GetComponent<AudioSource>();
        source.clip = clips[0];
    }

    void Update()
    {
        if (fadeStep <= 0f) return;

        // The volume drops by the step each frame, then the music stops
        source.volume -= fadeStep;
        if (source.volume <= 0f)
        {
            source.Stop();
            fadeStep = 0f;
        }
    }

    /// <summary>
    /// Starts the music, or unpauses it after Pause.
    /// </summary>
    public static void Resume()
    {
        if (instance.paused) instance.source.UnPause();
        else instance.source.Play();
        instance.paused = false;
    }

    public static void Pause()
    {
        instance.source.Pause();
        instance.paused = true;
    }

    public static void SetNextClipIndex(int index)
    {
        instance.source.clip = instance.clips[index % instance.clips.Length];
        instance.source.Play();
    }

    public static void FadeOut(float step)
    {
        instance.fadeStep = step;
    }

    /// <summary>
    /// Back to the first clip at full volume.
    /// </summary>
    public static void Reset()
    {
        instance.fadeStep = 0f;
        instance.source.volume = 1f;
        instance.source.clip = instance.clips[0];
        instance.source.Play();
    }
}
