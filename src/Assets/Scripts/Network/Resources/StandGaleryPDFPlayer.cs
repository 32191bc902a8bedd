/*
 * Shows a PDF from a resource URI in a viewer and keeps a page position that can be shared as four
 * bytes. The page buttons don't turn the page themselves: they compute a wrapped target index and
 * hand it to the parent gallery, and ScrollTo is what actually moves the viewer. The
 * document-loaded handler is attached only while the component is enabled, and it jumps to the
 * stored index once the page count is known.
 */
using System;
using System.Threading.Tasks;
using Paroxe.PdfRenderer;
using Paroxe.PdfRenderer.Internal.Viewer;
using UnityEngine;

public class StandGaleryPDFPlayer : SimpleWindow, IPointerHoverUiHandler
{
    [SerializeField] private StandScreenGalery _parentGalery;
    [SerializeField]
    private PDFViewerInternal PDfInternal;
    [SerializeField]
    private PDFViewer Viewer;
    [SerializeField]
    private GameObject _downMenu;
    /// <summary>
    /// _pageIndex is the page applied through ScrollTo, while _pageIndexPotencial is the requested
    /// target that Serialize sends.
    /// </summary>
    private int _pageIndex;
    private int _pageCount;
    private int _pageIndexPotencial;

    public bool IsDocumentLoaded { get; private set; }
    public int PageCount { get => _pageCount;}
    public int PageIndex { get => _pageIndex; }

    public async Task LoadDocument(PDFResource resource)
    {
        this.IsDocumentLoaded = false;
        Viewer.LoadDocumentFromWeb(resource.URI, 0);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        this.Viewer.OnDocumentLoaded += Viewer_OnDocumentLoaded;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        this.Viewer.OnDocumentLoaded -= Viewer_OnDocumentLoaded;
    }

    private void Viewer_OnDocumentLoaded(PDFViewer sender, PDFDocument document)
    {
        this._pageCount = this.Viewer.Document.GetPageCount();
        this.Viewer.GoToPage(_pageIndex);
        IsDocumentLoaded = true;
    }

    #region UI
    public void OnNextPage()
    {
        // The index wraps around: with 5 pages, next from index 4 gives 0, and previous from 0
        // gives 4.
        this._pageIndexPotencial = this._pageIndex + 1 < this._pageCount ? this._pageIndex + 1 : 0;
        this.OnChangePage();
    }

    public void OnPreviousPage()
    {
        this._pageIndexPotencial = this._pageIndex - 1 >= 0 ? this._pageIndex - 1 : this._pageCount-1; 
        this.OnChangePage();
    }

    public void OnZoomOut()
    {
        this.PDfInternal.OnZoomOutButtonClicked();
    }

    public void OnZoomIn()
    {
        this.PDfInternal.OnZoomInButtonClicked();
    }
    #endregion

    private void OnChangePage()
    {
        _parentGalery.HandlePDFPlayerEvent_ScrollToPage(_pageIndexPotencial);
    }

    public void ScrollTo(int index)
    {
        if (index == _pageIndex)
            return;

        // Setting both fields keeps a later Serialize in step with the applied page. If the viewer
        // isn't loaded yet, the document-loaded handler goes to this index later.
        this._pageIndex = this._pageIndexPotencial = index;

        if(Viewer.IsLoaded)
            this.Viewer.GoToPage(index);
    }

    public byte[] Serialize()
    {
        return BitConverter.GetBytes(this._pageIndexPotencial);
    }

    public async Task<int> Deserialize(byte[] buffer, int offset)
    {
        // Reads four bytes in the platform's byte order, matching Serialize, and returns the
        // offset just past them.
        int pageNumber = BitConverter.ToInt32(buffer, offset);
        offset += sizeof(int);

        this.ScrollTo(pageNumber);

        return offset;
    }

    public void Unload()
    {
        this.Viewer.UnloadDocument();
    }

    public void SetPointerOnUIStatus(bool isPointerOnUI)
    {
        _downMenu.SetActive(isPointerOnUI);
    }
}
