/*
 * The catalog build registers only its own scene and returns. The other build registers Loading,
 * Exhibition and ExpoHall in that order, then the prefabs.
 */
using UnityStandIn;

namespace LanrolinPlayer
{
    /// <summary>The scenes of a build, in build order.</summary>
    public static class Scenes
    {
        public static void Register(bool catalog)
        {
            if (catalog)
            {
                Host.RegisterScene(CatalogScene.Name, CatalogScene.Build);
                return;
            }
            Host.RegisterScene(LoadingScene.Name, LoadingScene.Build);
            Host.RegisterScene(ExhibitionScene.Name, ExhibitionScene.Build);
            Host.RegisterScene(LocationScene.Name, LocationScene.Build);
            Prefabs.Register();
        }
    }
}
