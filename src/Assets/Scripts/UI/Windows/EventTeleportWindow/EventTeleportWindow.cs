/*
 * Lists the available exhibitions as rows once the window opens; a row click either creates a
 * teleport or calls a callback supplied by the caller. Both open methods fade the window in with
 * the loading panel shown, wait for the cloud provider to fetch exhibitions, and then build the
 * rows. The _openings counter lets any later open or close cancel an earlier open that is still
 * waiting. Closing fades the window out and then removes all rows.
 */
using System.Threading.Tasks;
using UnityEngine;

public class EventTeleportWindow : UICanvasResizableWindow {
    [SerializeField] private EventTeleportRow _eventRowPrefab;
    [SerializeField] private RectTransform _eventRowsContainer;
    [SerializeField] private GameObject _loadingPanel;

    private ExhibitionUI _parentUI;
    private int _openings;

    public void Initialize(ExhibitionUI parent) {
        _parentUI = parent;
    }

    public override async Task OpenWindow(float duration = 0) {
        int opening = ++_openings;
        _loadingPanel.SetActive(true);
        await base.OpenWindow(duration);
        await Singleton<LanrolinApplication>.Instance.CloudProvider.TryGetExhibitions();
        // If another open or a close ran during the fetch, the counter has moved on. For example,
        // opening 1 followed by a close, which makes it 2, returns here without adding rows and
        // leaves the loading panel as it is.
        if (opening != _openings)
            return;
        foreach (ExhibitionData eventData in Singleton<LanrolinApplication>.Instance.CloudProvider.AvaliableExhibitions) {
            EventTeleportRow row = Instantiate(_eventRowPrefab, _eventRowsContainer);
            row.Initialize(eventData, OnCreateTeleportClick);
        }
        _loadingPanel.SetActive(false);
    }

    public async Task OpenWindowWithCustomCallback(System.Action<ExhibitionData> onClick, float duration = 0) {
        int opening = ++_openings;
        _loadingPanel.SetActive(true);
        await base.OpenWindow(duration);
        await Singleton<LanrolinApplication>.Instance.CloudProvider.TryGetExhibitions();
        if (opening != _openings)
            return;
        foreach (ExhibitionData eventData in Singleton<LanrolinApplication>.Instance.CloudProvider.AvaliableExhibitions) {
            EventTeleportRow row = Instantiate(_eventRowPrefab, _eventRowsContainer);
            row.Initialize(eventData, onClick);
        }
        _loadingPanel.SetActive(false);
    }

    public override async Task CloseWindow(float duration = 0) {
        // Bumping the counter before the fade makes any in-flight open stop before it adds rows.
        _openings++;
        await base.CloseWindow(duration);

        for (int i = 0; i < _eventRowsContainer.childCount; i++) {
            Destroy(_eventRowsContainer.GetChild(i).gameObject);
        }
        _eventRowsContainer.DetachChildren();
    }

    private void OnCreateTeleportClick(ExhibitionData eventData) {
        Singleton<ExhibitionBehaviour>.Instance.CreateTeleport(eventData);
    }

    public void OnDeleteSelfTeleportClick() {
        Singleton<ExhibitionBehaviour>.Instance.DeleteSelfTeleport();
    }

    public void OnCloseCLick() {
        _parentUI.SetTeleportEventWindowOpened(false);
    }
}
