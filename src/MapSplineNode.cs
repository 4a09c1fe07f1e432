/*
 * Edit-mode component that tracks an owning spline and a last recorded position.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MapSplineNode : MonoBehaviour
{
    #region Members

    private MapSpline   m_mapSpline     = null;
    private Vector3     m_lastPosition  = Vector3.zero;

    #endregion
}
