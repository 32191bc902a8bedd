/*
 * Shows the download progress of an exhibition as a percentage and as megabytes out of a total,
 * which must be set beforehand with SetTotalSize.
 */
using TMPro;
using UnityEngine;

public class ExhibitionLoadingWindow : UICanvasWindow {
    [SerializeField] private GameObject DownloadingProgress;
    [SerializeField] private GameObject LoadingLabel;
    [SerializeField] private TMP_Text _percentText;
    [SerializeField] private TMP_Text _sizeText;

    private float _totalSize;

    public void CloseWindow() {
        SetActiveDownloadProgress(false);
        SetActiveLoadingLabel(false);
        _totalSize = 0;
        // The window closes instantly, and the returned task is discarded.
        _ = base.CloseWindow();
    }

    public void SetActiveDownloadProgress(bool active) {
        DownloadingProgress.SetActive(active);
    }

    public void SetActiveLoadingLabel(bool active) {
        LoadingLabel.SetActive(active);
    }

    public void SetTotalSize(float sizeMB) {
        _totalSize = sizeMB;
    }

    public void UpdateDownloadingTexts(float percent) {
        _percentText.text = $"{(int)(percent * 100)}%";
        // percent is a fraction: 0.456 of 120 MB shows 45% and 54.7 / 120.0 MB. Without
        // SetTotalSize, both sizes read 0.0.
        _sizeText.text = $"{_totalSize * percent:0.0} / {_totalSize:0.0} MB";
    }
}
