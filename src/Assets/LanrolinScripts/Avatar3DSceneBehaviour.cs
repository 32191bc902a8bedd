/*
 * Loads avatars by URL into two rows, one per outfit gender, each under its own root, and lets the
 * user step through the active row and submit the chosen URL. Initialize starts every load and
 * counts them. The completion and failure handlers place or drop each avatar. The handler that
 * brings the count to zero runs a deferred action that sorts the rows, picks the starting avatar
 * and selects it. After sorting, list index, child index and a local x of minus that index are
 * equal for every avatar, and selection, navigation and submit rely on this.
 */
using Numba.Tweens;
using ReadyPlayerMe;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Ease = Numba.Tweens.Ease;
using LoopType = Numba.Tweens.LoopType;

public class Avatar3DSceneBehaviour : MonoBehaviour
{
    [SerializeField]
    private List<string> _menAvatars;
    [SerializeField]
    private List<string> _womenAvatars;
    [SerializeField]
    private Transform _zeroPoint;
    [SerializeField]
    private Toggle _femaleToggle;

    private GameObject _mensRoot;
    private GameObject _womensRoot;

    /// <summary>
    /// Index of the selected avatar in the active gender's list and children. SelectAvatar also
    /// uses it to find the child to push back.
    /// </summary>
    private int _currentAvatarIndex;
    private OutfitGender _activeGender = OutfitGender.Masculine;
    private float _selectDuration = 0.4f;
    /// <summary>
    /// Set while SelectAvatar's tweens run; PreviousAvatar and NextAvatar ignore input meanwhile.
    /// </summary>
    private bool _isSelecting;

    /// <summary>
    /// Loads still outstanding; each completion or failure lowers it.
    /// </summary>
    private int _needLoadCount;
    private int _startAvatarIndex;

    /// <summary>
    /// Next free slot in each row; a finished avatar takes the current value as its slot.
    /// </summary>
    private volatile int _distanceMen;
    private volatile int _distanceWomen;

    public StringEvent OnAvatarSubmit = new StringEvent();

    private Action _internalAfterLoadingAllAvatarsAction;

    /// <summary>
    /// The count is set before any LoadAvatar call, so a completion raised during a call still sees
    /// the full total. With both lists empty and no extra avatar, no load starts, so the deferred
    /// action is never invoked.
    /// </summary>
    public async void Initialize(string currentAvatar, Action afterLoadingAllAvatarsAction)
    {
        _internalAfterLoadingAllAvatarsAction = async () =>
        {
            await new WaitForSeconds(1);
            SortAvatars();
            await new WaitForSeconds(1);
            // With no current avatar the first slot is chosen. A current avatar found in a list
            // switches to that gender's row and uses its list index.
            if (string.IsNullOrEmpty(currentAvatar))
            {
                _startAvatarIndex = 0;
            }
            else
            {
                if (_menAvatars.Contains(currentAvatar))
                {
                    ActivateAvatarGroup(OutfitGender.Masculine);
                    _startAvatarIndex = _menAvatars.IndexOf(currentAvatar);
                }
                else if (_womenAvatars.Contains(currentAvatar))
                {
                    ActivateAvatarGroup(OutfitGender.Feminine);
                    _startAvatarIndex = _womenAvatars.IndexOf(currentAvatar);
                    // Set without notify so OnSetFemaleGender does not fire and reset the index to
                    // 0.
                    _femaleToggle.SetIsOnWithoutNotify(true);
                }
            }
            await SelectAvatar(_startAvatarIndex);
            await new WaitForSeconds(1);
            afterLoadingAllAvatarsAction?.Invoke();
        };

        _needLoadCount = _menAvatars.Count + _womenAvatars.Count;

        AvatarLoader loader = new AvatarLoader();
        loader.OnCompleted += AvatarLoader_OnCompleted;
        loader.OnFailed += AvatarLoader_OnFailed;

        // A current avatar in neither list is loaded too and counted once more; on success the
        // completion handler appends it to its gender's list.
        if (!string.IsNullOrEmpty(currentAvatar) && !_menAvatars.Contains(currentAvatar) && !_womenAvatars.Contains(currentAvatar))
        {
            _needLoadCount++;
            loader.LoadAvatar(currentAvatar);
        }

        _mensRoot = new GameObject("RootM");
        _mensRoot.transform.position = _zeroPoint.transform.position;
        _mensRoot.transform.rotation = _zeroPoint.transform.rotation;

        for (int i = 0; i < _menAvatars.Count; i++)
        {
            string avatarUrl = _menAvatars[i];
            loader.LoadAvatar(avatarUrl);
        }

        _womensRoot = new GameObject("RootW");
        // The feminine row starts 100 units above the zero point; ActivateAvatarGroup swaps which
        // root sits there.
        _womensRoot.transform.position = _zeroPoint.transform.position + Vector3.up * 100;
        _womensRoot.transform.rotation = _zeroPoint.transform.rotation;
        for (int i = 0; i < _womenAvatars.Count; i++)
        {
            string avatarUrl = _womenAvatars[i];
            loader.LoadAvatar(avatarUrl);
        }
    }

    private void AvatarLoader_OnCompleted(object sender, CompletionEventArgs e)
    {
        // Loads may finish in any order, so the slot comes from a per-gender counter, not the list
        // position. For example, the third masculine avatar to finish gets slot 2 at local x -2
        // until SortAvatars moves it.
        int distanceBetweenModels = 0;
        GameObject parent;
        if (e.Metadata.OutfitGender == OutfitGender.Masculine)
        {
            distanceBetweenModels = _distanceMen;
            _distanceMen++;
            parent = _mensRoot;
            if (!_menAvatars.Contains(e.Url))
            {
                _menAvatars.Add(e.Url);
            }
        }
        else
        {
            distanceBetweenModels = _distanceWomen;
            _distanceWomen++;
            parent = _womensRoot;
            if (!_womenAvatars.Contains(e.Url))
            {
                _womenAvatars.Add(e.Url);
            }
        }

        // SortAvatars matches children to list entries by this name.
        e.Avatar.name = e.Url;
        e.Avatar.transform.parent = parent.transform;
        e.Avatar.transform.localRotation = Quaternion.identity;
        e.Avatar.transform.localPosition = new Vector3(-distanceBetweenModels, 0, 0);
        Animator animator = e.Avatar.GetComponent<Animator>();
        animator.applyRootMotion = false;
        RuntimeAnimatorController runtimeAnimatorController;
        if (e.Metadata.OutfitGender == OutfitGender.Masculine)
        {
            runtimeAnimatorController = Instantiate(Resources.Load<RuntimeAnimatorController>("LanrolinAnimations/AnimatorControllers/MaleFullbody"));
        }
        else
        {
            runtimeAnimatorController = Instantiate(Resources.Load<RuntimeAnimatorController>("LanrolinAnimations/AnimatorControllers/FemaleFullbody"));
        }
        animator.runtimeAnimatorController = runtimeAnimatorController;
        _startAvatarIndex = distanceBetweenModels;

        _needLoadCount--;
        if (_needLoadCount == 0)
        {
            _internalAfterLoadingAllAvatarsAction?.Invoke();
        }
    }

    private void AvatarLoader_OnFailed(object sender, FailureEventArgs e)
    {
        // A failed URL is removed from both lists so list indices keep matching the loaded
        // children.
        _menAvatars.Remove(e.Url);
        _womenAvatars.Remove(e.Url);

        _needLoadCount--;
        if (_needLoadCount == 0)
        {
            _internalAfterLoadingAllAvatarsAction?.Invoke();
        }
    }

    /// <summary>
    /// Reorders each root's children so child i is the object named after list entry i and moves it
    /// to local x -i, undoing the load-order placement. For example, if entry 0 finished second, it
    /// moves from x -1 to x 0 and becomes the first child.
    /// </summary>
    private void SortAvatars()
    {
        List<Transform> menTransforms = new List<Transform>();
        for (int i = 0; i < _mensRoot.transform.childCount; i++)
        {
            menTransforms.Add(_mensRoot.transform.GetChild(i));
        }

        for (int i = 0; i < menTransforms.Count; i++)
        {
            Transform model = menTransforms.Find(t => t.name == _menAvatars[i]);
            model.SetSiblingIndex(i);
            model.localPosition = new Vector3(-i, model.localPosition.y, model.localPosition.z);
        }

        List<Transform> womenTransforms = new List<Transform>();
        for (int i = 0; i < _womensRoot.transform.childCount; i++)
        {
            womenTransforms.Add(_womensRoot.transform.GetChild(i));
        }

        for (int i = 0; i < womenTransforms.Count; i++)
        {
            Transform model = womenTransforms.Find(t => t.name == _womenAvatars[i]);
            model.SetSiblingIndex(i);
            model.localPosition = new Vector3(-i, model.localPosition.y, model.localPosition.z);
        }
    }

    /// <summary>
    /// Moves both roots to the zero point's x minus number; child number sits at local x -number,
    /// so it lands on the zero point's x. For example, number 3 puts the roots 3 units left. The
    /// previous child tweens back to z 0 and the new one forward to z 0.75 over 0.4 seconds. The
    /// index is stored only after that wait.
    /// </summary>
    public async Task SelectAvatar(int number)
    {
        _isSelecting = true;
        Vector3 rootMenPosition = new Vector3(_zeroPoint.transform.position.x - number, _mensRoot.transform.position.y, _mensRoot.transform.position.z);
        Vector3 rootWomenPosition = new Vector3(_zeroPoint.transform.position.x - number, _womensRoot.transform.position.y, _womensRoot.transform.position.z);
        Tween.Create(_mensRoot.transform.position, rootMenPosition, (pos) =>
        {
            _mensRoot.transform.position = pos;
        }, _selectDuration, Ease.Linear, 1, LoopType.Forward).Play();

        Tween.Create(_womensRoot.transform.position, rootWomenPosition, (pos) =>
        {
            _womensRoot.transform.position = pos;
        }, _selectDuration, Ease.Linear, 1, LoopType.Forward).Play();

        // Skipped when reselecting the same index, as after a gender switch, where the index was
        // reset to 0 and ActivateAvatarGroup already cleared z.
        if (_currentAvatarIndex != number)
        {
            Transform previousTransform = (_activeGender == OutfitGender.Masculine ? _mensRoot : _womensRoot).transform.GetChild(_currentAvatarIndex);
            Vector3 previousPosition = new Vector3(previousTransform.localPosition.x, previousTransform.localPosition.y, 0);
            Tween.Create(previousTransform.localPosition, previousPosition, (pos) =>
            {
                previousTransform.localPosition = pos;
            }, _selectDuration, Ease.Linear, 1, LoopType.Forward).Play();
        }

        {
            Transform nextTransform = (_activeGender == OutfitGender.Masculine ? _mensRoot : _womensRoot).transform.GetChild(number);
            Vector3 nextPosition = new Vector3(nextTransform.localPosition.x, nextTransform.localPosition.y, 0.75f);
            Tween.Create(nextTransform.localPosition, nextPosition, (pos) =>
            {
                nextTransform.localPosition = pos;
            }, _selectDuration, Ease.Linear, 1, LoopType.Forward).Play();
        }

        await new WaitForSeconds(_selectDuration);

        _currentAvatarIndex = number;
        _isSelecting = false;
    }

    /// <summary>
    /// Puts the chosen row's root at the zero point and the other 100 units above. Resets every
    /// child of the chosen row to z 0 so no avatar stays forward. The other row's children are
    /// untouched.
    /// </summary>
    public void ActivateAvatarGroup(OutfitGender gender)
    {
        if (gender == OutfitGender.Masculine)
        {
            _mensRoot.transform.position = _zeroPoint.transform.position;
            _mensRoot.transform.rotation = _zeroPoint.transform.rotation;

            _womensRoot.transform.position = _zeroPoint.transform.position + Vector3.up * 100;
            _womensRoot.transform.rotation = _zeroPoint.transform.rotation;

            for (int i = 0; i < _mensRoot.transform.childCount; i++)
            {
                Transform modelTransform = _mensRoot.transform.GetChild(i);
                modelTransform.localPosition = new Vector3(modelTransform.localPosition.x, modelTransform.localPosition.y, 0);
            }
        }
        else
        {
            _mensRoot.transform.position = _zeroPoint.transform.position + Vector3.up * 100;
            _mensRoot.transform.rotation = _zeroPoint.transform.rotation;

            _womensRoot.transform.position = _zeroPoint.transform.position;
            _womensRoot.transform.rotation = _zeroPoint.transform.rotation;

            for (int i = 0; i < _womensRoot.transform.childCount; i++)
            {
                Transform modelTransform = _womensRoot.transform.GetChild(i);
                modelTransform.localPosition = new Vector3(modelTransform.localPosition.x, modelTransform.localPosition.y, 0);
            }
        }

        _activeGender = gender;
    }

    /// <summary>
    /// SelectAvatar runs without being awaited; _isSelecting blocks further steps until it ends.
    /// </summary>
    public void PreviousAvatar()
    {
        if (_isSelecting)
        {
            return;
        }

        if (_currentAvatarIndex > 0)
        {
            SelectAvatar(_currentAvatarIndex - 1);
        }
    }

    public void NextAvatar()
    {
        if (_isSelecting)
        {
            return;
        }

        int maxAvatarIndex = 0;
        if (_activeGender == OutfitGender.Masculine)
        {
           maxAvatarIndex = _mensRoot.transform.childCount;
        }
        else
        {
            maxAvatarIndex = _womensRoot.transform.childCount;
        }
        // The last valid index is child count minus one; with 5 children, stepping stops at index
        // 4.
        maxAvatarIndex--;
        if (_currentAvatarIndex < maxAvatarIndex)
        {
            SelectAvatar(_currentAvatarIndex + 1);
        }
    }

    /// <summary>
    /// The toggle's off event is ignored; the on event shows the masculine row from its first
    /// avatar.
    /// </summary>
    public void OnSetMaleGender(bool value)
    {
        if (!value)
        {
            return;
        }

        ActivateAvatarGroup(OutfitGender.Masculine);
        _currentAvatarIndex = 0;
        SelectAvatar(_currentAvatarIndex);
    }

    public void OnSetFemaleGender(bool value)
    {
        if (!value)
        {
            return;
        }

        ActivateAvatarGroup(OutfitGender.Feminine);
        _currentAvatarIndex = 0;
        SelectAvatar(_currentAvatarIndex);
    }

    /// <summary>
    /// After sorting, the list index equals the child index, so the URL is read from the active
    /// gender's list.
    /// </summary>
    public void OnSubmitAvatarClick()
    {
        string avatarUrl;

        if (_activeGender == OutfitGender.Masculine)
        {
            avatarUrl = _menAvatars[_currentAvatarIndex];
        }
        else
        {
            avatarUrl = _womenAvatars[_currentAvatarIndex];
        }

        OnAvatarSubmit?.Invoke(avatarUrl);
    }

    /// <summary>
    /// A concrete Serializable subclass so the string event can be shown and wired in the
    /// inspector.
    /// </summary>
    [Serializable]
    public class StringEvent : UnityEvent<string>
    {
    }
}
