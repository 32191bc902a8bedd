/*
 * A gift box that plays an opening sequence when clicked and spawns a bunny for the local user to
 * pick up. It removes itself at start if the user's profile already has one. A static event shared
 * by every instance makes all gifts in the scene destroy themselves once any one of them is
 * opened.
 */
using UnityEngine;

public class Gifter : MonoBehaviour, IClickableObject
{
    [SerializeField] Animator _animator;
    [SerializeField] GameObject _boom;
    [SerializeField] AudioSource _boomAudio;

    private static event System.Action OnBunnyPickedUp;
    private bool _isOpening;

    private void Start()
    {
        if (LanrolinApplication.Instance.CloudProvider.LocalUserProfile.HasBunny)
        {
            Destroy(gameObject);
            return;
        }
        OnBunnyPickedUp += Gifter_OnBunnyPickedUp;
    }

    private void OnDestroy()
    {
        // Unsubscribing matters because the event is static and outlives each instance.
        OnBunnyPickedUp -= Gifter_OnBunnyPickedUp;
    }

    private void Gifter_OnBunnyPickedUp()
    {
        Destroy(gameObject);
    }

    public void OnLocalUserClick()
    {
        if (_isOpening)
            return;
        _isOpening = true;
        StartCoroutine(OpenGift());
    }

    private System.Collections.IEnumerator OpenGift()
    {
        _animator.SetTrigger("Open");
        _boomAudio.Play();
        yield return new WaitForSeconds(0.5f);
        _boom.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        var eulerAngles = ExhibitionBehaviour.Instance.LocalVisitor.transform.rotation.eulerAngles;
        // Turns the bunny to the reverse of the visitor's heading, so a visitor at yaw 30 gets a
        // bunny at 210.
        eulerAngles.y += 180;


        GameObject bunnyGO = Instantiate(Resources.Load<GameObject>("Bunny"));
        bunnyGO.transform.position = transform.position;
        bunnyGO.transform.rotation = Quaternion.Euler(eulerAngles);

        ExhibitionBehaviour.Instance.UI.PickUpBunny(bunnyGO);
        OnBunnyPickedUp?.Invoke();
    }
}
