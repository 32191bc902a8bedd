/*
 * Builds a strip of thumbnail views from catalog images and videos, and shows the chosen item on a
 * shared screen. Initialize clears the previous views, creates one GaleryResource per usable item
 * and selects the first one. Select switches between the image screen and the AVPro video display
 * and moves the highlight. Player events set two flags in Start, and Update checks them every
 * frame. This way the aspect ratio is set and the video is revealed only after playback has
 * started and its resolution is known.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;

public class Galery : MonoBehaviour
{
    [SerializeField] private AspectRatioFitter _screenRatioFitter;

    [SerializeField] private Image _imageScreen;
    [SerializeField] private DisplayUGUI _videoScreen;
    [SerializeField] private MediaPlayer _videoPlayer;

    [SerializeField] private GaleryResource _recourceViewPrefab;
    [SerializeField] private RectTransform _recourceViewsContainer;

    /// <summary>
    /// Kept in the order the views were added. The indexes passed to Select and OnResourceSelected
    /// refer to this list.
    /// </summary>
    private List<GaleryResource> _activeResources = new List<GaleryResource>();
    private GaleryResource _lastSelectedResource;
    private int _lastSelectedResourceIndex;

    /// <summary>
    /// Set from the media player's event callback and consumed in HandleVideoStateChanges. Both
    /// must be true before the video display is revealed.
    /// </summary>
    private bool video_ResolutionChanged;
    private bool video_Started;

    private void Start()
    {
        // Black keeps the video display hidden until HandleVideoStateChanges turns it white. The
        // Closing event sets it back to black when a video closes.
        _videoScreen.color = Color.black;
        _videoScreen._mediaPlayer.Events.AddListener((player, type, error) =>
        {
            if (type == MediaPlayerEvent.EventType.ResolutionChanged)
            {
                video_ResolutionChanged = true;
            }
            
            if (type == MediaPlayerEvent.EventType.Started)
            {
                video_Started = true;
            }

            if (type == MediaPlayerEvent.EventType.Closing)
                _videoScreen.color = Color.black;
        });
    }

    private void Update()
    {
        HandleVideoStateChanges();
    }
    
    public void Initialize(List<CatalogImage> imageResources, List<CatalogVideo> videoResources)
    {
        _imageScreen.sprite = null;
        ClearViewsContainer();
        // Scrolls the strip back to its start for the new set of items.
        _recourceViewsContainer.anchoredPosition = Vector2.zero;

        //upload binaryImages
        foreach (var imageResource in imageResources)
        {
            // Images without binary data get no view, so they take no index.
            if (imageResource.Binary != null)
            {
                var newChildView = Instantiate(_recourceViewPrefab, _recourceViewsContainer);
                newChildView.Initialize(this, GaleryResourceType.Photo, null, imageResource.Binary.DeserializeToSprite());
                _activeResources.Add(newChildView);
            }
        }

        //upload urlVideos
        foreach (var videoResource in videoResources)
        {
            // Every video gets a view even without a preview, and the null-conditionals then pass
            // a null sprite. Videos follow all photos, so with 3 usable images the first video is
            // at index 3.
            var newChildView = Instantiate(_recourceViewPrefab, _recourceViewsContainer);
            newChildView.Initialize(this, GaleryResourceType.Video, videoResource.URL, videoResource.Preview?.Binary?.DeserializeToSprite());
            _activeResources.Add(newChildView);
        }

        // With an empty list the loop in Select never runs, so nothing is shown or highlighted.
        Select(0);
    }

    private void Select(int id)
    {
        // One pass highlights the chosen item and clears the highlight on every other one. An id
        // outside the list leaves all items unhighlighted and keeps the last selection.
        for (int i = 0; i < _activeResources.Count; i++)
        {
            if (i == id)
            {
                if (_activeResources[i].ResourceType == GaleryResourceType.Photo)
                {
                    // Any running video is stopped and closed before the photo is shown.
                    StopPlayingVideo();
                    _imageScreen.enabled = true;
                    _videoScreen.enabled = false;
                    _screenRatioFitter.aspectRatio = _activeResources[i].GetAspectRatio();
                    _imageScreen.sprite = _activeResources[i].Sprite;                
                }
                else if (_activeResources[i].ResourceType == GaleryResourceType.Video)
                {
                    _imageScreen.enabled = false;
                    _videoScreen.enabled = true;
                    // Opens with autoplay on. The aspect ratio is set later, once both the Started
                    // and ResolutionChanged events have arrived.
                    _videoPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, _activeResources[i].PathToSource, true);
                }

                _activeResources[i].SetActiveHiglight(true);
                _lastSelectedResource = _activeResources[i];
                _lastSelectedResourceIndex = i;
            }
            else
            {
                _activeResources[i].SetActiveHiglight(false);
            }
        }
    }

    public void SelectPrevious(bool fromFullRes = false)
    {
        // At the first item the selection does not move, but the full-screen handler is still
        // called when fromFullRes is set.
        if (_lastSelectedResourceIndex == 0)
        {
            if (fromFullRes)
            {
                OnOpenFullScreenButtonClick();
            }
            return;
        }
        
        Select(_lastSelectedResourceIndex - 1);

        if (fromFullRes)
        {
            OnOpenFullScreenButtonClick();
        }
    }

    public void SelectNext(bool fromFullRes = false)
    {
        // The Count check also catches an empty gallery, where Count - 1 is -1 and would never
        // match the index.
        if (_activeResources.Count == 0 || _lastSelectedResourceIndex == _activeResources.Count - 1)
        {
            if (fromFullRes)
            {
                OnOpenFullScreenButtonClick();
            }
            return;
        }

        Select(_lastSelectedResourceIndex + 1);

        if (fromFullRes)
        {
            OnOpenFullScreenButtonClick();
        }
    }

    private void ClearViewsContainer()
    {
        // Destroy is deferred to the end of the frame, so childCount stays the same during this
        // loop. DetachChildren then empties the container at once, so the new views are not mixed
        // with the ones being destroyed.
        for (int i = 0; i < _recourceViewsContainer.childCount; i++)
        {
            Destroy(_recourceViewsContainer.GetChild(i).gameObject);
        }

        _recourceViewsContainer.DetachChildren();

        _activeResources.Clear();
    }

    public void OnResourceSelected(int index)
    {
        Select(index);
    }

    public void StopPlayingVideo()
    {
        _videoPlayer.Stop();
        _videoPlayer.Control.CloseVideo();
    }

    public void PauseVideo()
    {
        _videoPlayer.Pause();
    }

    public void OnOpenFullScreenButtonClick()
    {
    }

    public void UnloadResources()
    {
        // Calls DestroyImage on each view, but the views stay in _activeResources until the next
        // ClearViewsContainer.
        foreach (var resource in _activeResources)
        {
            resource.DestroyImage();
        }
    }

    public void OnSwitchPauseClick()
    {
        if (_videoPlayer.Control.IsPaused())
        {
            _videoPlayer.Play();
        }
        else
        {
            _videoPlayer.Pause();
        }
    }

    private void HandleVideoStateChanges()
    {
        // Runs once per pair of events because both flags are cleared afterwards. For example, a
        // 1920x1080 texture gives an aspect ratio of 1920 / 1080 ≈ 1.78.
        if (video_ResolutionChanged && video_Started)
        {
            float width  = _videoScreen.mainTexture.width;
            float height = _videoScreen.mainTexture.height;

            _screenRatioFitter.aspectRatio = width / height;
            _videoScreen.color = Color.white;

            video_ResolutionChanged = false;
            video_Started = false;
        }
    }
}
