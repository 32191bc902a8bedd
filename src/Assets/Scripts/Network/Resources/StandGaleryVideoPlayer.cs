/*
 * Plays one video resource through an AVPro MediaPlayer and keeps its playback in step with a
 * shared state. Play, pause, stop and seek from the UI don't change playback directly: they record
 * a target state, a position in milliseconds and a UTC timestamp, then notify the parent gallery.
 * Serialize packs those three values, and Deserialize reads them, waits for any load in progress
 * and applies them. It does this by stopping, by pausing at the position, or by playing from the
 * position plus the time elapsed since the timestamp.
 */
using RenderHeads.Media.AVProVideo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class StandGaleryVideoPlayer : SimpleWindow , IPointerHoverUiHandler
{
    [SerializeField] private StandScreenGalery _parentGalery;

    #region Prewindow Properties
    //UI
    [SerializeField] private MediaPlayer _videoPlayer;
    [SerializeField] private Slider _volumeSlider;
    [SerializeField] private Slider _progressFillSlider;
    [SerializeField] private TextMeshProUGUI _videoTimeField;
    [SerializeField] private LanrolinToggle _playTogle;
    [SerializeField]
    private GameObject _downMenu;
    #endregion Prewindow Properties

    //Properties
    private VideoState _potencialVideoState;
    /// <summary>
    /// _potencialVideoState is what Serialize sends, while _currentVideoState follows what this
    /// player has actually done.
    /// </summary>
    private VideoState _currentVideoState;
    private float _currentVideoTime;
    /// <summary>
    /// The anchor position (ms into the video) and the UTC moment it was taken let a receiver work
    /// out where playback should be now.
    /// </summary>
    private float _lastOnVideoActionTimeSinceStartVideoMs;
    private DateTime _playVideoTime;
    private Coroutine _playingRoutine;

    public VideoState CurrentVideoState => _currentVideoState;

    protected override void Start()
    {
        base.Start();
        // This gives Serialize a valid timestamp even before any user action.
        _playVideoTime = System.DateTime.UtcNow;
        _videoPlayer.Events.AddListener(OnMediaPlayerEvent);
        _volumeSlider.onValueChanged.AddListener(OnVolumeChange);
        _progressFillSlider.onValueChanged.AddListener(OnSeekVideo);
    }

    public void SetVideoSeekingEnable(bool enable)
    {
        _progressFillSlider.interactable = enable;
    }

    public void SetPlayerActive(bool active)
    {
        if (!active)
        {
            if (_playingRoutine != null)
            {
                StopCoroutine(this._playingRoutine);
                this._playingRoutine = null;
            }
            this._videoPlayer.Control.CloseVideo();
        }

        _videoPlayer.gameObject.SetActive(active);
    }

    public void OnMediaPlayerEvent(MediaPlayer player, MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
    {
        switch (eventType)
        {
            case MediaPlayerEvent.EventType.FirstFrameReady:
                this._playTogle.SetIsOnWithoutNotify(false);
                // The without-notify setters keep this reset from running OnSeekVideo, which would
                // report a seek to the parent gallery.
                this._progressFillSlider.SetValueWithoutNotify(0f);

                this._videoPlayer.Control.SetVolume(this._volumeSlider.value);

                // Fires the pending load callback once, which ends LoadVideo's wait loop. The
                // Error branch does the same, so a failed open also releases that loop.
                if (_actionAfterVideoLoaded != null)
                {
                    _actionAfterVideoLoaded.Invoke();
                    _actionAfterVideoLoaded = null;
                }
                break;
            case MediaPlayerEvent.EventType.FinishedPlaying:
                // Only the local state changes here; the state that Serialize sends is left as it
                // was.
                _currentVideoState = VideoState.FinishedPlaying;
                break;
            case MediaPlayerEvent.EventType.Error:
                if (_actionAfterVideoLoaded != null)
                {
                    _actionAfterVideoLoaded.Invoke();
                    _actionAfterVideoLoaded = null;
                }
                break;
        }
    }

    public void OnVolumeChange(float value)
    {
        this._videoPlayer.Control.SetVolume(value);
    }

    public void OnPlayingSwitcherClick(bool isPlay)
    {
        if(isPlay)
            OnPlayClick();
        else
            OnPauseClick();
    }

    public void OnPlayClick()
    {
        if (_videoPlayer.Control.IsPlaying())
            return;

        // The anchor becomes the current position and the timestamp becomes now, so a receiver
        // adds the elapsed time to this position.
        this._potencialVideoState = VideoState.VideoPlaying;
        this._playVideoTime = System.DateTime.UtcNow;
        this._lastOnVideoActionTimeSinceStartVideoMs = _videoPlayer.Control.GetCurrentTimeMs();

        _parentGalery.HandleVideoPlayerEvent_Play();
    }

    public void OnStopClick()
    {
        this._potencialVideoState = VideoState.VideoStopped;
        _parentGalery.HandleVideoPlayerEvent_Stop();
    }

    public void OnSeekVideo(float percentOfVideo)
    {
        // The slider value is a fraction of the duration: 0.25 of a 120000 ms video sets the
        // anchor to 30000 ms.
        this._lastOnVideoActionTimeSinceStartVideoMs = _videoPlayer.Info.GetDurationMs() * percentOfVideo;
        this._playVideoTime = System.DateTime.UtcNow;

        _parentGalery.HandleVideoPlayerEvent_Seek();
    }

    //Слегка костыль для воспроизведения видео с первого фрейма
    public void StopWithoutSynchronize()
    {
        // Unlike OnStopClick, nothing is sent to the parent gallery; only the values that a later
        // Serialize reports are changed.
        this.StopVideo();
        this._potencialVideoState = VideoState.VideoPaused;
        this._lastOnVideoActionTimeSinceStartVideoMs = 1000f;
        this._playVideoTime = System.DateTime.UtcNow;
    }

    public void OnPauseClick()
    {
        if (_videoPlayer.Control.IsPaused())
            return;

            this._potencialVideoState = VideoState.VideoPaused;
            this._lastOnVideoActionTimeSinceStartVideoMs = _videoPlayer.Control.GetCurrentTimeMs();

            _parentGalery.HandleVideoPlayerEvent_Pause();
    }

    public async Task<int> Deserialize(byte[] buffer, int offset,int length)
    {
        // Layout: one state byte, a four-byte float anchor, then UTF-8 timestamp text running up
        // to index length, which is an end position rather than a count. The returned offset stops
        // after the float.
        if (buffer == null || buffer.Length == 0)
            return offset;

        VideoState videoState = (VideoState)buffer[offset++];

        this._lastOnVideoActionTimeSinceStartVideoMs = BitConverter.ToSingle(buffer, offset);
        offset += sizeof(float);

        string playVideoTimeSTR = Encoding.UTF8.GetString(buffer, offset, length - offset);
        DateTime playVideoTime = DateTime.ParseExact(playVideoTimeSTR, "O", CultureInfo.InvariantCulture);

        // Polls every 10 ms until LoadVideo finishes, so the state is applied to the newly opened
        // video.
        while (_isVideoLoading)
        {
            await Task.Delay(10);
        }

        if (videoState == VideoState.VideoReady)
            return offset;

        if (videoState == VideoState.VideoStopped)
        {
            this.StopVideo();
            return offset;
        }

        // The playing target is the anchor plus the time since the sender's timestamp: an anchor
        // of 5000 ms sent 2000 ms ago gives 7000 ms. With a 6000 ms video that target is past the
        // end, so the player is stopped instead.
        double diff = (System.DateTime.UtcNow - playVideoTime).TotalMilliseconds + _lastOnVideoActionTimeSinceStartVideoMs;

        if (_videoPlayer.Info != null && diff >= _videoPlayer.Info.GetDurationMs() && videoState == VideoState.VideoPlaying)
            this.StopVideo();
        else
        {
            if (videoState == VideoState.VideoPaused)
            {
                // The paused state ignores elapsed time and holds at the anchor.
                this.SeekVideo(_lastOnVideoActionTimeSinceStartVideoMs);
                this.PauseVideo();
            }
            else
            {
                if (videoState == VideoState.VideoPlaying)
                {
                    this.SeekVideo((float)diff);
                    this.PlayVideo();
                }
            }
        }

        return offset;
    }

    public byte[] Serialize()
    {
        List<byte> data = new List<byte>();
        // The enum is cast to one byte, and the timestamp uses the round-trip "O" format that
        // Deserialize parses with ParseExact.
        data.Add((byte)_potencialVideoState);

        data.AddRange(BitConverter.GetBytes(this._lastOnVideoActionTimeSinceStartVideoMs));

        string dataStr = _playVideoTime.ToString("O", CultureInfo.InvariantCulture);
        byte[] dataByte = Encoding.UTF8.GetBytes(dataStr);
        data.AddRange(dataByte);
        return data.ToArray();
    }

    #region Video
    public async Task<bool> LoadVideo(VideoResource resource)
    {
        // Deserialize waits on this flag, so it is cleared on both return paths below.
        this._isVideoLoading = true;
        if (this._videoPlayer.Control.IsPlaying())
            this.StopVideo();

        bool isVideoLoaded = false;
        // The callback flips the local flag when OnMediaPlayerEvent reports FirstFrameReady or
        // Error.
        this._actionAfterVideoLoaded += () => { isVideoLoaded = true; };

        string url = await resource.GetPlayable() as string;
        // The video opens without auto-play; playback starts only through PlayVideo.
        if (this._videoPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, url, false))
        {
            this._currentVideoState = VideoState.VideoReady;
            this.SeekVideo(0f);
            this.SetActiveVideoDefaultImage(true);
            while (!isVideoLoaded)
            {
                await Task.Delay(10);
            }
            this._isVideoLoading = false;
            return true;
        }

        this._isVideoLoading = false;
        return false;
    }

    public void PlayVideo()
    {
        this.SetActiveVideoDefaultImage(false);

        // Restarting the coroutine keeps only one progress loop running.
        if (_playingRoutine != null)
        {
            StopCoroutine(this._playingRoutine);
            this._playingRoutine = null;
        }

        this._videoPlayer.Play();
        this._playingRoutine = this.StartCoroutine(this.PlayingRoutine());

        this._currentVideoState = VideoState.VideoPlaying;

        this._playTogle.SetIsOnWithoutNotify(true);
    }

    public void StopVideo()
    {
        // Stopping is a seek to 0 followed by a pause, so the local state ends as VideoPaused.
        this.SeekVideo(0f);
        this.PauseVideo();
       
    }

    public void PauseVideo()
    {
        if (_playingRoutine != null)
        {
            StopCoroutine(this._playingRoutine);
            this._playingRoutine = null;
        }

        this._videoPlayer.Pause();
        this._currentVideoState = VideoState.VideoPaused;

        this._playTogle.SetIsOnWithoutNotify(false);

        this.SetActiveVideoDefaultImage(false);
    }

    public void SeekVideoToSynchronizedState()
    {
        this.SeekVideo(_lastOnVideoActionTimeSinceStartVideoMs);
    }

    private void SetActiveVideoDefaultImage(bool active)
    {
        _parentGalery.SetActiveSplashAndLoadingScreen(false, active);
    }

    public void SeekVideo(float timeMs = 0f)
    {
        bool wasPlaying = false;

        // The progress loop is halted during the seek and restarted afterwards only if it was
        // running.
        if (_playingRoutine != null)
        {
            StopCoroutine(this._playingRoutine);
            this._playingRoutine = null;
            wasPlaying = true;
        }

        this._videoPlayer.Control.SeekFast(timeMs);
        this._currentVideoTime = timeMs;

        float durationTime = _videoPlayer.Info.GetDurationMs();

        float normalTime = 0f;

        // An infinite duration shows zeros and a zero ratio.
        if (float.IsInfinity(durationTime))
        {
            normalTime = 0f;
            this._videoTimeField.text = "00:00 / 00:00";
        }
        else
        {
            normalTime = this._currentVideoTime / durationTime;
            // The mm format shows only the minutes part, so 3725000 ms (1 h 2 min 5 s) prints as
            // 02:05.
            this._videoTimeField.text = TimeSpan.FromMilliseconds(this._currentVideoTime).ToString("mm\\:ss") + " / " + TimeSpan.FromMilliseconds(durationTime).ToString("mm\\:ss");
        }

        // A NaN ratio, such as 0 ms of a 0 ms duration, leaves the slider unchanged and returns
        // before the progress loop is restarted.
        if (float.IsNaN(normalTime))
            return;

        this._progressFillSlider.SetValueWithoutNotify(normalTime);

        if (wasPlaying)
        {
            _playingRoutine = StartCoroutine(this.PlayingRoutine());
        }

    }
    #endregion Video

    private IEnumerator PlayingRoutine()
    {
        // Runs while a video is open, reading the position after each frame ends and updating the
        // slider and time text without triggering OnSeekVideo.
        while (this._videoPlayer.VideoOpened)
        {
            yield return new WaitForEndOfFrame();

            this._currentVideoTime = _videoPlayer.Control.GetCurrentTimeMs();

            float durationTime = _videoPlayer.Info.GetDurationMs();
            float normalTime = this._currentVideoTime / durationTime;

            this._progressFillSlider.SetValueWithoutNotify(normalTime);

            this._videoTimeField.text = TimeSpan.FromMilliseconds(this._currentVideoTime).ToString("mm\\:ss")+" / "+TimeSpan.FromMilliseconds(durationTime).ToString("mm\\:ss");
        }
    }

    /// <summary>
    /// The pending callback is run once by the next FirstFrameReady or Error event.
    /// </summary>
    private Action _actionAfterVideoLoaded;
    private bool _isVideoLoading;

    /// <summary>
    /// The bottom menu is shown only while the pointer is over the UI.
    /// </summary>
    public void SetPointerOnUIStatus(bool isPointerOnUI)
    {
        _downMenu.SetActive(isPointerOnUI);
    }
}
