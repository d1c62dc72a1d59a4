using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Plays music and sound effects. Callers name a clip by its bare name; the Addressables catalog
/// holds the AudioClip under "Music/" + name or "SFX/" + name. The saved state is the name of the
/// music playing, "" for none.
/// </summary>
public class AudioManager : MonoBehaviour
{
    private static AudioManager _instance;
    public static AudioManager Instance => _instance;

    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource fadingMusicSource;
    [SerializeField] private AudioSource sfxSource;
    [SerializeField] private AudioSource storySfxSource;

    private string currentMusic = "";
    // Counts music changes, so a change that is still waiting or loading gives way to a later one.
    private int musicRequest;
    private Coroutine fadeOutCoroutine;

    private void Awake()
    {
        _instance = this;
    }

    private void OnEnable()
    {
        EventManager.StartListening("RunnerSFX", OnRunnerSFX);
        EventManager.StartListening("StopRunnerMusic", OnStopRunnerMusic);
    }

    private void OnDisable()
    {
        EventManager.StopListening("RunnerSFX", OnRunnerSFX);
        EventManager.StopListening("StopRunnerMusic", OnStopRunnerMusic);
    }

    private void OnRunnerSFX(Dictionary<string, object> message)
    {
        PlayAddressableSFX((string)message["name"]);
    }

    private void OnStopRunnerMusic(Dictionary<string, object> message)
    {
        StopMusic((float)message["fadeoutDuration"]);
    }

    public void StopMusic(float fadeOutDuration)
    {
        ChangeMusic("", null, fadeOutDuration, 0);
    }

    public void PlayAddressableMusic(string musicName, float delay)
    {
        ChangeMusic(musicName, null, delay, 0);
    }

    public void PlayMusicAfterDelay(string musicName, float delay, float overlap)
    {
        ChangeMusic(musicName, null, delay, overlap);
    }

    public void PlayPreloadedMusic(AudioClip clip, string musicName, float delay)
    {
        ChangeMusic(musicName, clip, delay, 0);
    }

    public void PlaySFX(AudioClip clip)
    {
        sfxSource.PlayOneShot(clip);
    }

    /// <summary>
    /// Story sounds play on their own source, one at a time; other sounds overlap on the SFX source.
    /// </summary>
    public void PlayAddressableSFX(string sfxName, bool storySound = false)
    {
        Addressables.LoadAssetAsync<AudioClip>("SFX/" + sfxName).Completed += handle =>
        {
            if (handle.Result == null)
            {
                return;
            }
            if (storySound)
            {
                storySfxSource.clip = handle.Result;
                storySfxSource.Play();
            }
            else
            {
                sfxSource.PlayOneShot(handle.Result);
            }
        };
    }

    public string GetState()
    {
        return currentMusic;
    }

    public void LoadState(string state)
    {
        ChangeMusic(state, null, 0, 0);
    }

    /// <summary>
    /// The music playing fades out over delay. The new music starts overlap seconds before that
    /// fade ends and fades in over those seconds; with no overlap it starts at full volume once the
    /// old one is gone. Asking for the music already playing changes nothing.
    /// </summary>
    private void ChangeMusic(string musicName, AudioClip clip, float delay, float overlap)
    {
        if (musicName == currentMusic)
        {
            return;
        }
        int request = ++musicRequest;
        currentMusic = musicName;

        if (fadeOutCoroutine != null)
        {
            StopCoroutine(fadeOutCoroutine);
        }
        fadingMusicSource.Stop();
        (musicSource, fadingMusicSource) = (fadingMusicSource, musicSource);
        fadeOutCoroutine = StartCoroutine(FadeOut(fadingMusicSource, delay));

        if (musicName != "")
        {
            StartCoroutine(StartMusic(request, musicName, clip, Mathf.Max(0, delay - overlap), overlap));
        }
    }

    private IEnumerator FadeOut(AudioSource source, float duration)
    {
        float startVolume = source.volume;
        for (float t = 0; t < duration; t += Time.deltaTime)
        {
            source.volume = startVolume * (1 - t / duration);
            yield return null;
        }
        source.Stop();
    }

    private IEnumerator StartMusic(int request, string musicName, AudioClip clip, float delay, float fadeInDuration)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        if (clip == null)
        {
            var handle = Addressables.LoadAssetAsync<AudioClip>("Music/" + musicName);
            while (!handle.IsDone)
            {
                yield return null;
            }
            clip = handle.Result;
        }
        if (request != musicRequest || clip == null)
        {
            yield break;
        }

        AudioSource source = musicSource;
        source.clip = clip;
        source.loop = true;
        source.volume = fadeInDuration > 0 ? 0 : 1;
        source.Play();
        for (float t = 0; t < fadeInDuration && request == musicRequest; t += Time.deltaTime)
        {
            source.volume = t / fadeInDuration;
            yield return null;
        }
        if (request == musicRequest)
        {
            source.volume = 1;
        }
    }
}
