/*
 * Window showing a visitor's profile, including the local user's own. Initialize fills the text
 * fields, hides social icons that have no link, sets a photo or an initial-letter placeholder, and
 * picks the favorite and admin controls. Adding a favorite asks for confirmation, updates the
 * cloud list and reruns Initialize so the toggle reflects the new state. Admin actions address the
 * visitor by RemoteId through the exhibition singleton, and the onDestroy callback passed to
 * Initialize runs when the window is destroyed.
 */
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VisitorProfileWindow : UICanvasResizableWindow
{
    [SerializeField] private LanrolinToggle _favoriteToggle;
    [SerializeField] private TextMeshProUGUI _displayNameTextField;
    [SerializeField] private TextMeshProUGUI _companyTextField;
    [SerializeField] private TextMeshProUGUI _jobPostTextField;
    [SerializeField] private TextMeshProUGUI _countryCityTextField;
    [SerializeField] private TextMeshProUGUI _aboutTextField;
    [SerializeField] private TextMeshProUGUI _phoneTextField;
    [SerializeField] private TextMeshProUGUI _mailTextField;
    [SerializeField] private TextMeshProUGUI _siteTextField;
    [SerializeField] private Image _photo;
    [SerializeField] private TextMeshProUGUI _photoHack;
    [SerializeField] private GameObject _twitter;
    [SerializeField] private GameObject _discord;
    [SerializeField] private GameObject _facebook;
    [SerializeField] private GameObject _instagram;
    [SerializeField] private GameObject _youtube;
    [SerializeField] private GameObject _linkedin;
    [SerializeField] private GameObject _telegram;
    [SerializeField] private GameObject _vk;
    [SerializeField] private GameObject _adminControls;
    [SerializeField] private LanrolinToggle _muteForAllToggle;
    [SerializeField] private LanrolinButton _refreshButton;

    private Action _onDestroy;
    private UserProfile _profile;
    private ImageResource _photoResource;
    /// <summary>
    /// Set by Admin_Refresh and cleared by the mute status callback; the polling loop there waits
    /// on it.
    /// </summary>
    private bool m_refreshing;

    /// <summary>
    /// Can rerun for the same profile: the photo is loaded only while _photoResource is null, so a
    /// rerun keeps the sprite already shown.
    /// </summary>
    public async void Initialize(UserProfile profile, Action onDestroy)
    {
        _profile = profile;
        _onDestroy = onDestroy;

        _displayNameTextField.text = profile.DisplayName;
        _companyTextField.text = profile.organization;
        _jobPostTextField.text = profile.job_post;

        // If either part is empty the two are joined with no separator, e.g. "France" and "" give
        // "France"; with both present the result is "France, Paris".
        if (String.IsNullOrEmpty(profile.country) || String.IsNullOrEmpty(profile.city))
            _countryCityTextField.text = profile.country + profile.city;
        else
            _countryCityTextField.text = profile.country + ", " + profile.city;

        _aboutTextField.text = profile.about;
        _phoneTextField.text = profile.phone;
        _mailTextField.text = profile.email;
        _siteTextField.text = profile.web;

        // Icons are only ever hidden here; the ones with a link keep their prefab state.
        if (String.IsNullOrEmpty(profile.twitter))
            _twitter.SetActive(false);

        if (String.IsNullOrEmpty(profile.discord))
            _discord.SetActive(false);

        if (String.IsNullOrEmpty(profile.facebook))
            _facebook.SetActive(false);

        if (String.IsNullOrEmpty(profile.instagram))
            _instagram.SetActive(false);

        if (String.IsNullOrEmpty(profile.youtube))
            _youtube.SetActive(false);

        if (String.IsNullOrEmpty(profile.linkedin))
            _linkedin.SetActive(false);

        if (String.IsNullOrEmpty(profile.telegram))
            _telegram.SetActive(false);

        if (String.IsNullOrEmpty(profile.vkontakte))
            _vk.SetActive(false);

        // A missing photo, or one equal to the bare API link, gets a placeholder: the first letter
        // of the first name on a colored background, or a fully transparent image when there is no
        // first name.
        if (String.IsNullOrEmpty(profile.photo_url) || profile.photo_url == LanrolinApplication.CLOUD_API_LINK)
        {
            if (String.IsNullOrEmpty(profile.first_name))
            {
                _photo.color = new Color(0, 0, 0, 0);
            }
            else
            {
                _photo.color = new Color(85f / 255, 23f / 255, 111f / 255, 255f);
                _photoHack.text = profile.first_name[0].ToString();
            }
        }
        else if (_photoResource == null)
        {
            _photoResource = new ImageResource();
            _photoResource.Initialize(profile.photo_url);
            _photo.sprite = await _photoResource.GetPlayable() as Sprite;
        }

        // Viewing one's own profile shows neither the favorite toggle nor admin controls.
        if (Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.Profile.CommunicationId == profile.CommunicationId)
        {
            _favoriteToggle.gameObject.SetActive(false);
        }
        else
        {
            if (Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.Profile.IsExhibitionAdmin)
                _adminControls.SetActive(true);

            // SetIsOnWithoutNotify sets the toggle without firing onValueChanged; the listener is
            // attached only while the user is not yet a favorite, and an existing favorite is
            // shown on and locked.
            if (LanrolinApplication.Instance.CloudProvider.FavoriteUsers.Find(fu => fu.user_id == profile.user_id) == null)
            {
                _favoriteToggle.SetIsOnWithoutNotify(false);
                _favoriteToggle.onValueChanged.AddListener(OnAddUserToFavoriteClick);
            }
            else
            {
                _favoriteToggle.SetIsOnWithoutNotify(true);
                _favoriteToggle.interactable = false;
            }
        }
    }

    /// <summary>
    /// The toggle value is ignored and every click asks first; Yes adds the favorite, refreshes the
    /// list and reruns Initialize, which then finds the user and locks the toggle on; No turns the
    /// toggle back off without notifying.
    /// </summary>
    private void OnAddUserToFavoriteClick(bool added)
    {
        Singleton<ExhibitionBehaviour>.Instance.UI.ShowQuestion("Add user to favorite?",
        async () =>
        {
            await LanrolinApplication.Instance.CloudProvider.AddUserToFavorite(_profile.user_id, _profile.DisplayName, "");
            await LanrolinApplication.Instance.CloudProvider.UpdateFavoriteUsersList();

            Initialize(_profile, _onDestroy);
        },
        () => { _favoriteToggle.SetIsOnWithoutNotify(false); });
    }
    public void OnCloseClick()
    {
        if (_photoResource != null)
            _photoResource.Dispose();

        Destroy(gameObject);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Running the callback here rather than in OnCloseClick notifies the owner however the
        // window goes away.
        _onDestroy?.Invoke();
    }
    public void OnTwittwerClick()
    {
        OpenProfileLink(_profile.twitter);
    }
    public void OnDiscordClick()
    {
        OpenProfileLink(_profile.discord);
    }
    public void OnFacebookClick()
    {
        OpenProfileLink(_profile.facebook);
    }
    public void OnInstagramClick()
    {
        OpenProfileLink(_profile.instagram);
    }
    public void OnYoutubeClick()
    {
        OpenProfileLink(_profile.youtube);
    }
    public void OnLinkedinClick()
    {
        OpenProfileLink(_profile.linkedin);
    }
    public void OnTelegramClick()
    {
        OpenProfileLink(_profile.telegram);
    }
    public void OnVKClick()
    {
        OpenProfileLink(_profile.vkontakte);
    }
    /// <summary>
    /// Only absolute http or https links are opened; relative text or any other scheme is ignored
    /// without a message.
    /// </summary>
    private static void OpenProfileLink(string link)
    {
        if (Uri.TryCreate(link, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
            Application.OpenURL(link);
        }
    }

    /// <summary>
    /// Requests the visitor's current mute state and polls every 100 ms until the callback clears
    /// m_refreshing; the refresh button stays disabled until that callback runs.
    /// </summary>
    public async void Admin_Refresh()
    {
        _refreshButton.interactable = false;
        m_refreshing = true;

        Singleton<ExhibitionBehaviour>.Instance.UpdateMuteStatus(_profile.RemoteId, muted =>
        {
            // Unlike SetIsOnWithoutNotify, assigning isOn raises onValueChanged with the received
            // state.
            _muteForAllToggle.isOn = muted;
            m_refreshing = false;
        });

        while (m_refreshing)
        {
            await Task.Delay(100);
        }

        _refreshButton.interactable = true;
    }




    /// <summary>
    /// Sends mute-for-all or unmute-for-all for this visitor's RemoteId to match the toggle.
    /// </summary>
    public void Admin_OnMuteForAllToggleChanged(bool muted)
    {
        if (muted)
            Singleton<ExhibitionBehaviour>.Instance.SendMuteForAll(_profile.RemoteId);
        else
            Singleton<ExhibitionBehaviour>.Instance.SendUnmuteForAll(_profile.RemoteId);
    }
    public void Admin_OnKickVisitorClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.SendKick(_profile.RemoteId);
    }
    public void Admin_OnTeleportToVisitorClick()
    {
        // Moves the local user to the visitor's transform, whereas the other admin actions send
        // requests by RemoteId.
        Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.TeleportTo(_profile.Visitor.transform);
    }
    public void Admin_OnTeleportVisitorToMeClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.SendTeleportToAdmin(_profile.RemoteId);
    }
}
