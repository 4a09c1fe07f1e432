/*
 * Moves a target object along the map path held by MapManager, storing its place as the fractional
 * index m_lastPoint, where the integer part picks a path segment and the fractional part is the
 * distance along it. Each frame, Update turns vertical mouse drags into world distance through
 * MoveAlongCurve and keeps recent pointer samples so that a release can start a decaying fling. It
 * also eases toward any target set by ScrollToLevel, then clamps the index and writes the position
 * and facing to the target. Awake snaps to a saved level before any input arrives.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Controls the scroll of the map with the starting levels
/// </summary>
public class MapScroller : SingletonMonoBehaviour<MapScroller, SingletonPolicyBase>
{
    [SerializeField] GameObject m_target = null;
    [SerializeField] Camera     m_mapCamera = null;

    /// <summary>
    /// Scales drag distance only; the fling speed from CalculateKineticParams does not use it.
    /// </summary>
    [SerializeField] float m_targetSpeed = 1.0f;

    // Used for auto scroll
    float m_scrollTarget = 0.0f;

    // Used for drag
    Vector3 m_mousePrev;
    /// <summary>
    /// Previous pointer position minus current, so its sign sets the scroll direction.
    /// </summary>
    Vector3 m_moveDelta;
    bool m_swiping = false;

    // Used for kinetic effect
    float m_kineticSpeed = 0f;
    float m_kineticDir = 0f;
    /// <summary>
    /// Each entry holds screen x and y, with Time.time in z; Update keeps at most 20 entries.
    /// </summary>
    Queue<Vector3> m_mousePosHistory = new Queue<Vector3>();

    /// <summary>
    /// Position of the spline target
    /// </summary>
    float m_lastPoint = 35.0f;

    public Camera MapCamera { get { return m_mapCamera; } }
    public int TargetPointIndex { get { return (int)m_lastPoint; } }

    void Start()
    {
        Fabric.EventManager.Instance.PostEvent("Play/Music/Map", Fabric.EventAction.PlaySound);
    }

    public void ScrollToLevel(int levelIndex)
    {
        // Out-of-range indices are clamped, so 99 with 30 levels selects level 29.
        SelectableLevel level = MapManager.Instance.SelectableLevels[Mathf.Clamp(levelIndex, 0, MapManager.Instance.SelectableLevels.Count - 1)];

        int closestIndex = FindClosestPointOnSpline(level.transform.position);

        // Update eases toward this only while it is above 0, so 0 means no target and a closest
        // index of 0 starts no scroll.
        m_scrollTarget = closestIndex;
    }

    protected override void Awake()
    {
        base.Awake();

        int focusedLevel = 0;
        if(GameManager.Instance.IsMapFocusingAtLastLevel)
            focusedLevel = GameProgress.Instance.LastLevelIndex;
        else
            focusedLevel = GameProgress.Instance.GetLastPlayedLevel();

        // Replaces the initial 35 before the first Update.
        FocusAtLevel(focusedLevel);
    }

    /// <summary>
    /// For m_lastPoint 5.25 this returns the point 25% of the way from path[5] to path[6]; the
    /// floor plus one must stay below Path.Length.
    /// </summary>
    public Vector3 TargetPosition()
    {
        Vector3[] path = MapManager.Instance.Path;
        Vector3 prev = path[(int) m_lastPoint];
        Vector3 next = path[(int) m_lastPoint + 1];

        float fraction = m_lastPoint - (int) m_lastPoint;

        return Vector3.Lerp(prev, next, fraction);
    }

    /// <summary>
    /// Gives the direction of the whole current segment, regardless of the fractional part.
    /// </summary>
    public Vector3 TargetDirection()
    {
        Vector3[] path = MapManager.Instance.Path;
        Vector3 prev = path[(int) m_lastPoint];
        Vector3 next = path[(int) m_lastPoint + 1];

        return (next - prev).normalized;
    }

    /// <summary>
    /// Walks the path one segment at a time for a signed world-space distance, subtracting each
    /// segment it crosses; at either path end the loop stops and any leftover distance is dropped.
    /// </summary>
    void MoveAlongCurve(float dist)
    {
        Vector3[] path = MapManager.Instance.Path;

        // remember the direction of movement
        int dir = (int) Mathf.Sign(dist);
        // Mathf.Sign returns 1 for 0, so a zero distance goes forward with nothing to spend and
        // the loop does not run.
        dist *= dir;

        // cache float part of the m_lastPoint variable. We need it later
        float fraction = m_lastPoint - (int) m_lastPoint;

        // initialize target position from m_lastPoint parameter
        Vector3 targetPosition = TargetPosition();

        // initalize current index (the one of the end of the line)
        int currentIndex = ((fraction > .01f) && (dir < 0)) ? (int) m_lastPoint : (int) m_lastPoint + dir;
        // Moving back from 5.4, the first segment end is point 5, not 4; from 5.005 the fraction
        // counts as zero and the end is 4. lastIndex is the segment's start point.
        int lastIndex = currentIndex - dir;

        while(dist > 0 && currentIndex >= 0 && currentIndex < path.Length)
        {
            Vector3 candidatePos = path[currentIndex];

            float nextDist = Vector3.Distance(candidatePos, targetPosition);

            if(dist >= nextDist)
            {
                // we reach the end of the line from currentIndex. Go on until we have movement left
                dist -= nextDist;
                // Lands exactly on the point, dropping any old fraction.
                m_lastPoint = currentIndex;

                targetPosition = path[currentIndex];

                lastIndex = currentIndex;
                currentIndex += dir;
            }
            else
            {
                // we reach somewhere between end of the line and targetPosition - stop here
                float length = Vector3.Distance(candidatePos, path[lastIndex]);
                // From 5.0 forward with 2 units left on a 4-unit segment to point 6, this adds
                // 0.5, giving 5.5.
                m_lastPoint += Mathf.Sign(currentIndex - lastIndex)*dist/length;

                dist = 0.0f;
            }
        }
    }

    /// <summary>
    /// Turns the release gesture into a speed and direction, in the same screen-height units as
    /// dragging, that Update then decays.
    /// </summary>
    void CalculateKineticParams()
    {
        // Default kinetic scrolling for drag
        m_kineticSpeed = 0.0f;

        while(m_mousePosHistory.Count > 0)
        {
            Vector3 oldMousePosition = m_mousePosHistory.Dequeue();
            float timeDiff = Time.time - oldMousePosition.z;

            // Samples come out oldest first; the first one 10 to 100 ms old is used, and the loop
            // empties the queue if none qualifies, leaving speed 0.
            if(0.01f <= timeDiff && timeDiff <= 0.1f)
            {
                Vector2 diff = oldMousePosition - Input.mousePosition;
                Vector2 speed = diff / timeDiff;
                // 300 pixels in 0.05 s gives 6000, signed by the vertical component.
                m_kineticSpeed = speed.magnitude * Mathf.Sign(speed.y);
                break;
            }
        }

        // On a 1000-pixel screen this divides by 100, so 6000 becomes 60 units per second.
        m_kineticSpeed /= (Screen.height / 10.0f);
        m_kineticDir = Mathf.Sign(m_kineticSpeed);
        m_kineticSpeed = Mathf.Abs(m_kineticSpeed);
    }

    void Update()
    {
        // If the user drags over the popup buttons, ignore the events
        if(PopupManager.IsPointerOverUI())
        {
            // The early return also skips target placement, so the target holds still while the
            // pointer is over UI.
            return;
        }

        Vector3[] path = MapManager.Instance.Path;

        // Debug keys
        if(Input.GetKey(KeyCode.A)) m_lastPoint++;
        if(Input.GetKey(KeyCode.Z)) m_lastPoint--;

        if(MapManager.Instance.IsInputAllowed)
        {
            // Handle user's input
            bool isMouseDown = Input.GetMouseButtonDown(0);
            // True on every frame the button is not held; m_swiping makes only the first of these
            // frames compute a fling.
            bool isMouseUp = Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0);

            m_moveDelta = m_mousePrev - Input.mousePosition;
            m_mousePrev = Input.mousePosition;

            if(isMouseDown)
            {
                // m_mousePrev is stale from before the press, so the first delta is discarded.
                m_moveDelta = Vector3.zero;
                
                m_swiping = true;
                m_mousePosHistory.Clear();
                m_kineticSpeed = 0.0f;
                // Pressing cancels any auto-scroll and running fling.
                m_scrollTarget = 0;               
            }

            if(m_swiping)
            {
                Vector3 newPosition = Input.mousePosition;
                newPosition.z = Time.time;
                m_mousePosHistory.Enqueue(newPosition); // using Z-component to keep track of time
                if(m_mousePosHistory.Count > 20)
                {
                    m_mousePosHistory.Dequeue();
                }

                // dragging
                float displayInches = (Screen.height / 10f);
                // One unit is a tenth of the screen height.
                float moveY = m_moveDelta.y / displayInches;          // now moveY can be measured in inches
                float targetSpeed = moveY * m_targetSpeed;

                MoveAlongCurve(targetSpeed);
            }

            bool justMouseUp = false;
            if(isMouseUp)
            {
                // dragging
                if(m_swiping)
                {
                    // The fling starts on the next frame, not on the release frame itself.
                    justMouseUp = true;
                    CalculateKineticParams();
                }

                m_swiping = false;
            }

            if(m_kineticSpeed > 0.01f && !justMouseUp)
            {
                // kinetic scrolling
                MoveAlongCurve(m_kineticDir * m_kineticSpeed * Time.deltaTime);
                // At 60 fps t is about 0.16, so each frame the speed keeps about 93% of its value.
                m_kineticSpeed = Mathf.SmoothStep(m_kineticSpeed, 0.0f, Time.deltaTime * 10);
            }
        }
        

        if(m_scrollTarget > 0)
        {
           // Ends the auto-scroll once within 0.01 of the target.
           if(Mathf.Abs(m_scrollTarget - m_lastPoint) > 0.01f)
           {
                m_lastPoint = Mathf.SmoothStep(m_lastPoint, m_scrollTarget, Time.deltaTime * 10);
           }
           else
           {
                m_scrollTarget = 0;
           }
        }
        
        // limit the scrolling to some point
        int max = path.Length - 70;
        if(m_lastPoint < 1.0f)
        {
            m_lastPoint = 1.0f;
        }

        // visually soften the boundry
        if(m_lastPoint >= max)
        {
            m_kineticSpeed = Mathf.SmoothStep(m_kineticSpeed, 0f, Time.deltaTime * 15);
            // Beyond path.Length - 70 the index is pulled back toward that limit and the fling is
            // damped, instead of being stopped outright.
            m_lastPoint = Mathf.SmoothStep(m_lastPoint, max, Time.deltaTime * 15);
            if(m_lastPoint > (path.Length - 2))
            {
                // The hard limit keeps the +1 index in TargetPosition inside the array.
                m_lastPoint = path.Length - 2; 
                m_kineticSpeed = 0;
            }
        }
        
        m_target.transform.position     = TargetPosition();
        // Faces along the segment that ends at the integer index.
        m_target.transform.eulerAngles  = Quaternion.LookRotation(path[TargetPointIndex] - path[TargetPointIndex-1]).eulerAngles;
    }

    /// <summary>
    /// Places the target at once on the path point nearest the level, with no easing.
    /// </summary>
    void FocusAtLevel(int levelIndex)
    {
        SelectableLevel level = MapManager.Instance.SelectableLevels[Mathf.Clamp(levelIndex, 0, MapManager.Instance.SelectableLevels.Count - 1)];

        Vector3[] path = MapManager.Instance.Path;

        int indexClosest = FindClosestPointOnSpline(level.transform.position);

        m_lastPoint = indexClosest;

        m_target.transform.position = path[indexClosest];

        // Guards index 0, which can occur here because this path skips the clamping in Update.
        int prevIndex = Mathf.Max(0, TargetPointIndex-1);
        var lookdir = Quaternion.LookRotation(path[TargetPointIndex] - path[prevIndex], Vector3.up);
        m_target.transform.rotation   = lookdir;
        
        // Runs after the target jumps so the camera follows the new position.
        m_mapCamera.GetComponent<SmoothFollow>().UpdatePosition(true);
    }

    /// <summary>
    /// Finds closes point in 'path' to the 'position'
    /// </summary>
    /// <returns>Index of closest point on spline.</returns>
    /// <param name='position'>Position.</param>
    int FindClosestPointOnSpline(Vector3 position)
    {
        // An empty path returns 0; on ties the earlier point wins because the comparison is
        // strict.
        int index = 0;
        float minDistance = float.MaxValue;

        Vector3[] path = MapManager.Instance.Path;
        for(int i = 0; i < path.Length; ++i)
        {
            Vector3 delta = position - path[i];
            // Squared distances give the same order as real distances without a square root.
            if(delta.sqrMagnitude < minDistance)
            {
                minDistance = delta.sqrMagnitude;
                index = i;
            }
        }

        return index;
    }
}
