/*
 * A RouteLine for the map whose points follow the terrain, with width and height offset set before
 * base Awake runs.
 */
using UnityEngine;


public class MapRouteLine : RouteLine
{
    protected void Awake()
    {
        LineWidth = 0.5f;
        LineHeightOffset = 0.05f;
        base.Awake();
        GetHeight = GetMapHeight;
        raycastLayer = 1 << LayerMask.NameToLayer(UIPaths.LayerTerrain);
    }

    int raycastLayer;

    /// <summary>
    /// Casts from 50 units above down over 100 units, and returns 0 when no terrain is hit.
    /// </summary>
    public float GetMapHeight(Vector3 pos)
    {
        var ray = new Ray(pos + new Vector3(0, 50, 0), Vector3.down);
        RaycastHit hitInfo = new RaycastHit();
        if (Physics.Raycast(ray, out hitInfo, 100f, raycastLayer))
        {
            return hitInfo.point.y;
        }
        return 0f;
    }

    public void SetHeightOffset(float offset)
    {
        LineHeightOffset = offset;
    }
}
