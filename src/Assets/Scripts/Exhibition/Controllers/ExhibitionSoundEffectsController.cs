/*
 * Plays interface and ambient sounds, each on a newly created GameObject that holds its own
 * AudioSource. Hover and click sounds get one-shot sources that are destroyed after the clip's
 * length. Ambient playback either loops the default clip or, if AddAmbientSound was called at
 * least once, cycles through downloaded clips in a coroutine. The flag is read only in
 * StartPlayingAmbient, so AddAmbientSound has to come first for the download path to be chosen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ExhibitionSoundEffectsController : MonoBehaviour
{
    [Range(0.01f, 1)]
    [SerializeField] private float _volume = 0.2f;
    [SerializeField] private AudioClip _defaultAmbientSound;
    [SerializeField] private AudioClip _buttonHover;
    [SerializeField] private AudioClip _buttonClick;

    /// <summary>
    /// Filled by DownloadSound as downloads finish, so the playback coroutine sees clips appear
    /// over time; a failed download adds the default clip only while the list is still empty.
    /// </summary>
    private List<AudioClip> _ambientClips = new List<AudioClip>(); 
    private AudioSource _ambientSource;
    private bool _hasCustomAmbient = false;

    public void StartPlayingAmbient()
    {
        _ambientSource = CreateSource();
        // Ambient volume is fixed here, replacing the _volume that CreateSource set.
        _ambientSource.volume = 0.3f;

        if (_hasCustomAmbient)
        {
            _ambientSource.loop = false;
            StartCoroutine(PlayingAmbientProcess());
        }
        else
        {
            _ambientSource.clip = _defaultAmbientSound;
            _ambientSource.loop = true;
            _ambientSource.Play();
        }
    }

    public void PlayButtonHover()
    {
        AudioSource source = CreateSource();
        source.clip = _buttonHover;
        ConfigureDestroyAndPlay(source);
    }

    public void PlayButtonClick()
    {
        AudioSource source = CreateSource();
        source.clip = _buttonClick;
        ConfigureDestroyAndPlay(source);
    }

    private AudioSource CreateSource()
    {
        var go = new GameObject("AudioSource");
        AudioSource source = go.AddComponent<AudioSource>();
        source.volume = _volume;
        return source;
    }

    private void ConfigureDestroyAndPlay(AudioSource source)
    {
        // Destroy is scheduled with the clip length as its delay, so the temporary object lives as
        // long as the sound plays.
        Destroy(source.gameObject, source.clip.length);
        source.Play();
    }

    public void AddAmbientSound(string audioUrl)
    {
        _hasCustomAmbient = true;
        StartCoroutine(DownloadSound(audioUrl));
    }
    
    private IEnumerator DownloadSound(string url)
    {
        // Requests the URL as MPEG audio; the request is disposed when the using block ends, after
        // the clip has been extracted.
        using (UnityWebRequest www_audio =
            UnityWebRequestMultimedia.GetAudioClip(url, AudioType.MPEG))
        {
            yield return www_audio.SendWebRequest();

            if (www_audio.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www_audio.error);
                if (_ambientClips.Count == 0)
                    _ambientClips.Add(_defaultAmbientSound);
            }
            else
            {
                AudioClip sound = DownloadHandlerAudioClip.GetContent(www_audio);
                _ambientClips.Add(sound);
            }
        }
    }

    private IEnumerator PlayingAmbientProcess()
    {
        // Wraps to 0 after the last clip; with 3 clips the order is 0, 1, 2, 0. While the list is
        // empty, the loop polls once per real-time second.
        int _currentSoundIndex = 0;
        while (true)
        {
            if (_ambientClips.Count == 0)
            {
                yield return new WaitForSecondsRealtime(1);
                continue;
            }
            
            _ambientSource.clip = _ambientClips[_currentSoundIndex];
            _ambientSource.Play();

            // This wait uses scaled time, unlike the real-time poll above, so a time scale of 0
            // holds the cycle here.
            yield return new WaitForSeconds(_ambientClips[_currentSoundIndex].length);

            _ambientSource.Stop();


            if (_ambientClips.Count > _currentSoundIndex + 1)
            {
                _currentSoundIndex++;
            }
            else
            {
                _currentSoundIndex = 0;
            }
        }
    }
}
