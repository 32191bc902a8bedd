using UnityEngine;
using static LanrolinPlayer.SceneKit;

namespace LanrolinPlayer
{
    /// <summary>
    /// The catalog app's only scene: ApplicationBehaviour with its UI (the catalog page with its rows page and the
    /// armament card, the language dropdown, the progress view), the stage the armament's model stands on, the camera.
    /// </summary>
    public static class CatalogScene
    {
        public const string Name = "Catalog";

        public static void Build()
        {
            var application = Add<ApplicationBehaviour>("ApplicationBehaviour");
            var ui = Add<ApplicationUI>("UI", application.transform);
            var catalogView = Add<CatalogView>("CatalogView", ui.transform).Realize();
            var rowsPage = catalogView.Get<UIPageCanvas>("_rowsPage");
            rowsPage.Set("_canvasGroup", rowsPage.gameObject.AddComponent<CanvasGroup>());
            var armamentPage = catalogView.Get<ArmamentPage>("_armamentPage");
            armamentPage.Get<RectTransform>("_twixTthRowsContainer").gameObject.AddComponent<CanvasGroup>();
            armamentPage.Get<Galery>("_galery").Get<GaleryResource>("_recourceViewPrefab").gameObject.AddComponent<RectTransform>();
            ui.Set("_catalogView", catalogView).Set("_progressHolder", Add<ProgressView>("ProgressView", ui.transform).Realize());

            var stage = Object("Model3DScene");
            stage.SetActive(false);
            application.Set("_ui", ui).Set("_model3DScene", stage);

            var camera = Object("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
        }
    }
}
