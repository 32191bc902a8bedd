/*
 * Copies the mesh and material from one skinned renderer onto another; it can be run from the
 * Inspector context menu.
 */
using UnityEngine;

public class MaterialChanger : MonoBehaviour
{
    public SkinnedMeshRenderer From;
    public SkinnedMeshRenderer To;

    [ContextMenu("Change")]
    public void Change()
    {
        // The target is disabled during the swap and then enabled again.
        To.enabled = false;
        To.sharedMesh = From.sharedMesh;
        To.sharedMaterial = From.sharedMaterial;
        To.enabled = true;
    }
}
