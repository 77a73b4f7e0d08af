/*
 * Moves the main camera over the terrain in response to presses on this object. A hold of more
 * than 0.8 s toggles continuous following of the player. A shorter tap snaps the camera onto the
 * player on the next physics step. The pointer handlers only set flags: FixedUpdate turns those
 * flags into toggles and snaps and raises the camera above the terrain when it has moved, while
 * Update does the smooth follow. The static fields are shared by the static camera helpers, so
 * Start must have copied the terrain mask before SetCameraUpToLandscape finds anything.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AvatarClick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Set by other code to follow the player even when the hold toggle is off.
    /// </summary>
    public static bool IsFollowPlayerWithCamera;

    /// <summary>
    /// Static copy of the inspector mask so the static SetCameraUpToLandscape can use it; it is
    /// filled in Start.
    /// </summary>
    private static LayerMask _terrainMask;
    public LayerMask TerrainMask;

    /// <summary>
    /// Time.time when the pointer went down; together with _isHolded it measures how long the press
    /// lasts.
    /// </summary>
    private float _timeToHold;
    private bool _isHolded;

    private bool _isJumpFast;

    private bool _isFollowPlayer;

    /// <summary>
    /// Last camera position this script set or saw. FixedUpdate compares against it so the
    /// terrain-height step runs only after some other movement, and Vector3.zero counts as not yet
    /// recorded.
    /// </summary>
    private static Vector3 _lastCameraPosition;
    /// <summary>
    /// SmoothDamp velocity carried between CameraMoveSlow calls; being static, every caller shares
    /// it.
    /// </summary>
    private static Vector3 _camSmoothDampV;

    private Winning _winningClass;

    private void Start()
    {
        Picker.PickerScript.gameObject.SetActive(false);
        _terrainMask = TerrainMask;
        // Needs a GameObject named "GUI" with a Winning component; Find returns null otherwise and
        // the GetComponent call then throws.
        _winningClass = GameObject.Find("GUI").GetComponent<Winning>();
    }

    private void FixedUpdate()
    {
        if (Picker.MainCamera.transform.position != _lastCameraPosition || _lastCameraPosition == Vector3.zero)
        {
            SetCameraUpToLandscape();
        }

        // The hold toggles follow mode while the pointer is still down; clearing _isHolded stops
        // OnPointerUp from also treating it as a tap. Example: down at 10.0 s, the toggle fires on
        // the first step after 10.8 s, and a later release does nothing.
        if (_isHolded && Time.time > _timeToHold + 0.8)
        {
            _isFollowPlayer = !_isFollowPlayer;
            _isHolded = false;
        }
        // The snap flag is cleared even when the player is missing, dead or the game is won, so
        // the tap is dropped rather than kept for later.
        if (_isJumpFast)
        {
            if (Picker.MainPlayer && !Picker.MainController.IsDie && !_winningClass.IsWin)
            {
                CameraJumpFast(Picker.MainPlayer.transform.position);
            }
            _isJumpFast = false;
        }
    }

    private void Update()
    {
        // While following, the position is recorded every frame, so FixedUpdate sees no change
        // from the follow movement and skips the terrain-height step.
        if (_isFollowPlayer)
        {
            if (Picker.MainPlayer && !Picker.MainController.IsDie && !_winningClass.IsWin)
            {
                CameraMoveSlow();
            }
            _lastCameraPosition = Picker.MainCamera.transform.position;
        }

        // Unlike the toggle path, this path does not check for death or a win; CameraMoveSlow only
        // returns early when there is no player.
        if (!_isFollowPlayer && IsFollowPlayerWithCamera)
        {
            CameraMoveSlow();
        }
    }

    /// <summary>
    /// Casts up to 100 units forward against the terrain mask and only reacts to a collider named
    /// "Terrain". The target height is hit y + 26, and the camera moves only when it is at most 3
    /// below that. Example: hit y 10 gives target 36; at 34 the camera slerps toward 36, at 30 it
    /// stays, and at 50 it moves down.
    /// </summary>
    public static void SetCameraUpToLandscape()
    {
        RaycastHit hit;
        if (Physics.Raycast(Picker.MainCamera.transform.position, Picker.MainCamera.transform.forward, out hit, 100, _terrainMask))
        {
            if (hit.collider.name == "Terrain")
            {
                if (hit.point.y + 26f - Picker.MainCamera.transform.position.y <= 3.0f)
                {
                    Picker.MainCamera.transform.position = Vector3.Slerp(Picker.MainCamera.transform.position,
                        new Vector3(Picker.MainCamera.transform.position.x,
                            hit.point.y + 26f,
                            Picker.MainCamera.transform.position.z),
                        5 * Time.deltaTime);
                    // Recording the position here means the next FixedUpdate repeats the step only
                    // if something else moves the camera.
                    _lastCameraPosition = Picker.MainCamera.transform.position;
                }
            }
        }
    }

    /// <summary>
    /// Half the ground width at the top edge is the distance from viewport (0,1) to (0.5,1). The
    /// target x is player x + that / 2.5, z is player z, and y is kept. Example: a width of 25
    /// gives an offset of 10. SmoothDamp uses a 0.5 s smooth time.
    /// </summary>
    public static void CameraMoveSlow()
    {
        Vector3 lastWorldVirtualRightPoint = GetWorldPosAtViewportPoint(0, 1);
        Vector3 worldVirtualCenterPoint = GetWorldPosAtViewportPoint(0.5f, 1);

        var cameraLengthX = Calc.GetDistance(lastWorldVirtualRightPoint, worldVirtualCenterPoint);

        // The check comes after the viewport math, so that math runs even when the method then
        // leaves without moving the camera.
        if (Picker.MainPlayer == null)
            return;

        var camX = Picker.MainPlayer.transform.position.x + cameraLengthX/2.5f;
        var camZ = Picker.MainPlayer.transform.position.z;

        Picker.MainCamera.transform.position = Vector3.SmoothDamp(
            Picker.MainCamera.transform.position,
            new Vector3(camX, Picker.MainCamera.transform.position.y, camZ),
            ref _camSmoothDampV, 0.5f);
    }

    /// <summary>
    /// Same target as CameraMoveSlow but set at once; recording it keeps FixedUpdate from running
    /// the terrain-height step for this jump.
    /// </summary>
    public static void CameraJumpFast(Vector3 mainPlayerPosition)
    {
        Vector3 lastWorldVirtualRightPoint = GetWorldPosAtViewportPoint(0, 1);
        Vector3 worldVirtualCenterPoint = GetWorldPosAtViewportPoint(0.5f, 1);

        var cameraLengthX = Calc.GetDistance(lastWorldVirtualRightPoint, worldVirtualCenterPoint);

        var camX = mainPlayerPosition.x + cameraLengthX / 2.5f;
        var camZ = mainPlayerPosition.z;

        Picker.MainCamera.transform.position = new Vector3(camX, Picker.MainCamera.transform.position.y, camZ);

        _lastCameraPosition = Picker.MainCamera.transform.position;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        _timeToHold = Time.time;
        _isHolded = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // _isHolded is still true only when released before FixedUpdate saw the 0.8 s threshold,
        // so this counts as a tap.
        if (_isHolded)
        {
            _isJumpFast = true;
            _isHolded = false;
        }
    }

    /// <summary>
    /// Intersects the viewport ray with the horizontal plane y = 0. The bool result of
    /// Plane.Raycast is not used; the point is taken at whatever distance it reports.
    /// </summary>
    public static Vector3 GetWorldPosAtViewportPoint(float vx, float vy)
    {
        var ray = Picker.MainCamera.ViewportPointToRay(new Vector3(vx, vy, 0));
        var ground = new Plane(Vector3.up, Vector3.zero);

        float distance;
        ground.Raycast(ray, out distance);

        return ray.GetPoint(distance);
    }
}
