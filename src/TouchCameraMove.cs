/*
 * Turns touch input into camera control. One finger that starts off the UI drags the camera while
 * the joystick is idle. A touch that ends without being the drag finger counts as a tap: it
 * raycasts for an object and stamps the click. Joystick axes are read each frame, and IsStickMoves
 * blocks dragging while the stick is held. Win moves the main camera toward a point. The
 * joystick's stop event and SkipOneClick both make the next tap be ignored.
 */
using System.Collections.Generic;
using CnControls;
using UnityEngine;

public class TouchCameraMove : MonoBehaviour
{
    public SimpleJoystick JoystickScript;
    public bool SkipMove;

    public float CameraSpeed;
    public float Speed;
    public ulong ClickedStamp;
    public bool IsStickMoves;

    public bool IsGuiClicked;
    public Vector3 StickMovement;

    public Vector3 LastTouchPosition;
    public GameObject ClickedPlayer;
    public LayerMask HitMask;

    private Vector3 _lastDragPosition;
    /// <summary>
    /// -1 means no finger is dragging; any other value is the dragging finger's id.
    /// </summary>
    private float _draggingTouchId = -1;
    private Vector2 _worldStartPoint;
    private RaycastHit _touchHit;
    private Ray _touchRay;

    private void Start()
    {
        JoystickScript.StoppedJoystickEvent += () => { _isSkipOneClick = true; };
    }

    public static bool IsPointerOverUIObject(Vector2 mousePosition)
    {
        var eventDataCurrentPosition =
            new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        eventDataCurrentPosition.position = mousePosition;
        var results = new List<UnityEngine.EventSystems.RaycastResult>();
        UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        // Any raycast hit from the current EventSystem counts as being over UI.
        return results.Count > 0;
    }

    private bool isWin;
    private Vector3 _lastCameraPosition;
    private Vector3 _winPosition;
    private Vector3 camSmoothDampV;
    /// <summary>
    /// Shared by all fingers: it is set when any touch begins over UI and cleared when any touch
    /// ends.
    /// </summary>
    private bool _isStartedTouchOverUI;

    private bool _isSkipOneClick;

    private void Update()
    {
        if (isWin)
        {
            Win(_winPosition);
        }
        else
        {
            foreach (var touch in Input.touches)
            {
                #region Touch on screen

                if (touch.phase == TouchPhase.Began)
                {
                    if (TouchCameraMove.IsPointerOverUIObject(touch.position))
                    {
                        _isStartedTouchOverUI = true;
                    }

                    // A new touch that reuses the drag finger's id drops the old drag.
                    if (_draggingTouchId == touch.fingerId)
                        _draggingTouchId = -1;
                }

                if (touch.phase == TouchPhase.Moved)
                    if (!IsStickMoves)
                    {
                        // The first moving finger that did not start over UI takes over dragging;
                        // other fingers are ignored until it ends.
                        if (_draggingTouchId == -1 && !_isStartedTouchOverUI)
                        {
                            _lastDragPosition = touch.position;
                            _draggingTouchId = touch.fingerId;
                        }

                        if (_draggingTouchId == touch.fingerId)
                        {
                            Move(0, touch);
                            Move(1, touch);
                            _lastDragPosition = touch.position;
                        }
                    }

                if (touch.phase == TouchPhase.Ended)
                {
                    // A touch that was not the drag finger is a tap; when the drag finger ends, it
                    // only frees dragging.
                    if (_draggingTouchId != touch.fingerId)
                        if (!_isSkipOneClick)
                        {
                            if (!TouchCameraMove.IsPointerOverUIObject(touch.position))
                            {
                                ClickToPlace(touch.position);
                            }
                        }
                        else
                        {
                            // The skip flag is used up by one tap, even if that tap lands on UI.
                            _isSkipOneClick = false;
                        }
                    else
                        _draggingTouchId = -1;
                    _isStartedTouchOverUI = false;
                }

                #endregion
            }

            #region Joystick

            // Vertical is negated into x, and Horizontal goes into y of StickMovement.
            var moveX = -CnInputManager.GetAxis("Vertical");
            var moveZ = CnInputManager.GetAxis("Horizontal");
            StickMovement = new Vector3(moveX, moveZ, 0f);

            if (!StickMovement.Equals(Vector3.zero))
                IsStickMoves = true;
            else
                IsStickMoves = false;

            #endregion
        }
    }

    private void ClickToPlace(Vector3 position)
    {
        ClickedPlayer = null;

        LastTouchPosition = position;

        var target = GetRayToTarget(position);
        if (target)
        {
            ClickedPlayer = target;
        }

        // Each tap gets a new stamp, so readers can tell a new click from an old one by comparing
        // ClickedStamp.
        ClickedStamp = Core.CreateUniqueHash();
    }

    public GameObject GetRayToTarget(Vector3 position)
    {
        // Casts an unbounded ray from the main camera through LastTouchPosition, which
        // ClickToPlace sets first, against HitMask layers only; it returns null on a miss.
        _touchRay = Picker.MainCamera.ScreenPointToRay(LastTouchPosition);
        return Physics.Raycast(_touchRay, out _touchHit, Mathf.Infinity, HitMask.value) ? _touchHit.collider.gameObject : null;
    }


    private void Move(int mode, Touch touch)
    {
        var touchDeltaPosition = 0f;
        if (mode == 0)
        {
            // Both branches give last minus current, so mode 0 uses the change in y and mode 1 the
            // change in x.
            if (_lastDragPosition.y > touch.position.y)
                touchDeltaPosition = _lastDragPosition.y - touch.position.y;
            else
                touchDeltaPosition = -(touch.position.y - _lastDragPosition.y);
        }
        else if (mode == 1)
        {
            if (_lastDragPosition.x > touch.position.x)
                touchDeltaPosition = _lastDragPosition.x - touch.position.x;
            else
                touchDeltaPosition = -(touch.position.x - _lastDragPosition.x);
        }

        // Example: last y 300 and current y 280 give a delta of 20. With Speed 5 the x target is
        // 25 units lower. With deltaTime 0.02 and CameraSpeed 10 the Lerp factor is 0.2, so the
        // camera moves 5 units this frame.
        var targetX = transform.position.x + -(mode == 0 ? (Speed + touchDeltaPosition) : 0);
        var targetZ = transform.position.z + (mode == 1 ? (Speed + touchDeltaPosition) : 0);
        var destinationPosition = Vector3.Lerp(transform.position,
            new Vector3(
                targetX,
                transform.position.y,
                targetZ),
            Time.deltaTime * CameraSpeed);

        transform.position = destinationPosition;
    }

    public void Win(Vector3 position)
    {
        _winPosition = position;
        // Takes half the world width of the viewport's top edge and aims that distance divided by
        // 2.5 past the point on x, so 10 units gives an offset of 4.
        var top = AvatarClick.GetWorldPosAtViewportPoint(0f, 1f);
        var mid = AvatarClick.GetWorldPosAtViewportPoint(0.5f, 1f);
        // GetDistance returns the real distance, not the squared one.
        var dist = Calc.GetDistance(top, mid);

        var targetX = position.x + dist / 2.5f;
        var targetZ = position.z;

        // Height is kept. SmoothDamp carries its velocity in camSmoothDampV between frames and
        // takes about 0.5 s to settle.
        Picker.MainCamera.transform.position = Vector3.SmoothDamp(Picker.MainCamera.transform.position,
            new Vector3(targetX,
                Picker.MainCamera.transform.position.y,
                targetZ), ref camSmoothDampV, 0.5f);

        // Once set, Update calls Win every frame with the saved point and stops all touch and
        // joystick handling.
        isWin = true;
    }

    public void SkipOneClick()
    {
        _isSkipOneClick = true;
    }
}
