/*
 * Controls the map camera: free panning and zooming by touch, mouse and keyboard, plus scripted
 * zoom-to-target and reset animations. Update runs manual input only when no animation is running,
 * the look-at follower is off, nothing is being dragged and no blocking panel asks to block the
 * map. Touch input is used on mobile platforms other than WebGL, mouse input elsewhere, and
 * keyboard input in both cases. Panning moves this component's transform within BoundsX and
 * BoundsY, while zooming changes the main camera's field of view and copies it to the indicator
 * camera so both stay in step. The coroutines drive DOTween tweens and hold _isAnimating while
 * they run.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityStandardAssets.Cameras;
using System.Linq;
using System.Collections;
using DG.Tweening;
using System;

namespace Handelabra.SpiritIsland.View
{
    public class IslandCamera : MonoBehaviour, IMapAnimator
    {
        public Camera Camera;
        public Camera IndicatorCamera;
        public float ZoomFOV;
        public float ZoomDollyFactor;
        public LookatTarget CameraLookAtTarget;
        public float PanSpeed = 20f;
        public float PanSpeedKeys = 1f;
        public float ZoomSpeedTouch = 0.1f;
        public float ZoomSpeedMouse = 0.5f;
        public float ZoomSpeedKeys = 0.5f;
        /// <summary>
        /// Min and max pairs used to clamp panning on x and y in world units.
        /// </summary>
        public float[] BoundsX = new float[] { -10f, 5f };
        public float[] BoundsY = new float[] { -18f, -4f };
        /// <summary>
        /// Min and max field of view in degrees.
        /// </summary>
        public float[] ZoomBounds = new float[] { 10f, 85f };

        /// <summary>
        /// Captured in Start; ZoomToObject lerps from this position and ResetCamera returns to it.
        /// </summary>
        private Vector3 _initialCameraPosition;
        private Quaternion _initialCameraRotation;
        private float _initialCameraFOV;
        private Vector3 lastPanPosition;
        /// <summary>
        /// Finger that began a one-finger pan, so moves reported for another finger are ignored.
        /// </summary>
        private int panFingerId;
        private bool wasZoomingLastFrame;
        /// <summary>
        /// Previous frame's two touch positions, meaningful only while wasZoomingLastFrame is true.
        /// </summary>
        private Vector2[] lastZoomPositions;
        private bool _isAnimating;
        /// <summary>
        /// True only while a left press that began off UI is held, so drags starting on UI never
        /// pan.
        /// </summary>
        private bool _mouseDownOnMap;
        /// <summary>
        /// Empty by default so the Any check in Update passes until SetBlockingPanels is called.
        /// </summary>
        private IEnumerable<BlockingPanel> _blockingPanels = new BlockingPanel[0];

        void Start()
        {
            _initialCameraPosition = Camera.transform.position;
            _initialCameraRotation = Camera.transform.rotation;
            _initialCameraFOV = Camera.fieldOfView;

            if (Application.platform == RuntimePlatform.WindowsPlayer
                || Application.platform == RuntimePlatform.WindowsEditor)
            {
                // Doubles mouse wheel zoom speed on Windows, so the default 0.5 becomes 1.
                ZoomSpeedMouse *= 2;
            }
        }

        void Update()
        {
            if (!_isAnimating
                && !CameraLookAtTarget.enabled
                && BaseView.DraggingView == null
                && _blockingPanels.Any(b => b.ShouldBlockMapInteraction()) == false)
            {
                if (Input.touchSupported
                    && Application.platform != RuntimePlatform.WebGLPlayer
                    && Application.isMobilePlatform)
                {
                    HandleTouch();
                }
                else
                {
                    HandleMouse();
                }

                HandleKeyboard();
            }
            else
            {
                // Dropping the press flag means a drag interrupted by an animation or panel must
                // start again with a new press.
                _mouseDownOnMap = false;
            }
        }

        public void SetBlockingPanels(IEnumerable<BlockingPanel> panels)
        {
            _blockingPanels = panels;
        }

        public void SetAnimating(bool animating)
        {
            _isAnimating = animating;
        }

        public IEnumerator ZoomToLandView(LandView landView)
        {
            // Targets the middle placement: with 5 placements, Count / 2 is 2, the third entry. An
            // empty collection makes ElementAt throw.
            Placement placement = landView.PiecePlacements.ElementAt(landView.PiecePlacements.Count / 2);

            yield return StartCoroutine(ZoomToObject(placement.transform, false));
        }

        public IEnumerator ZoomToObject(Transform target, bool follow)
        {
            // Nothing happens when the follower is missing or already targets this transform, so
            // repeated calls do not restart the zoom.
            if (CameraLookAtTarget != null
                && CameraLookAtTarget.Target != target)
            {
                _isAnimating = true;

                Debug.Log("ZoomToObject start: " + target.name, target);

                CameraLookAtTarget.Reset();
                CameraLookAtTarget.SetTarget(target);
                CameraLookAtTarget.enabled = true;

                float duration = GameConstants.ZoomToLandDuration;
                float delay = GameConstants.ZoomToLandDelay;

                Camera.DOFieldOfView(ZoomFOV, duration)
                    .SetDelay(delay);

                IndicatorCamera.DOFieldOfView(ZoomFOV, duration)
                    .SetDelay(delay);

                // The camera ends a fraction of the way from its starting position to the target:
                // with factor 0.25, start (0,10,0) and target (4,0,0) it ends at (1,7.5,0).
                Vector3 cameraFinalPosition = Vector3.Lerp(_initialCameraPosition, target.transform.position, ZoomDollyFactor);

                Camera.transform.DOMove(cameraFinalPosition, duration)
                    .SetDelay(delay);

                // Waits out the delay plus the tween duration before releasing _isAnimating, so
                // manual input resumes only after the tweens end.
                yield return new WaitForSeconds(duration + delay);

                _isAnimating = false;

                // The follower stays on when follow is true, which keeps manual input disabled in
                // Update until EnableFollowing or ResetCamera turns it off.
                if (follow == false)
                {
                    CameraLookAtTarget.enabled = false;
                }

                Debug.Log("ZoomToObject end: " + target.name, target);
            }
        }

        public void EnableFollowing(bool isEnabled)
        {
            if (CameraLookAtTarget != null)
            {
                CameraLookAtTarget.enabled = isEnabled;
            }
        }

        public IEnumerator ResetCamera(bool force)
        {
            // If we've already called this, don't call it again
            if (force || CameraLookAtTarget.Target != null)
            {
                Debug.Log("ResetCamera start", CameraLookAtTarget.Target);

                _isAnimating = true;

                float duration = GameConstants.ZoomResetDuration;

                CameraLookAtTarget.enabled = false;
                // Clearing the target here is what makes a later unforced call do nothing.
                CameraLookAtTarget.SetTarget(null);

                Camera.transform.DOMove(_initialCameraPosition, duration);
                // Rotation is tweened back too, since following a target may have turned the
                // camera.
                Camera.transform.DORotate(_initialCameraRotation.eulerAngles, duration, RotateMode.Fast);

                Camera.DOFieldOfView(_initialCameraFOV, duration);

                IndicatorCamera.DOFieldOfView(_initialCameraFOV, duration);

                yield return new WaitForSeconds(duration);

                _isAnimating = false;

                Debug.Log("ResetCamera end");
            }
        }

        void HandleTouch()
        {
            int touchCount = Input.touchCount;

            switch (touchCount)
            {
                case 1:
                    {
                        // A single finger ends any pinch, so the next two-finger frame sets a
                        // fresh baseline.
                        wasZoomingLastFrame = false;

                        // If touch just began
                        Touch touch = Input.GetTouch(0);
                        if (touch.phase == TouchPhase.Began)
                        {
                            lastPanPosition = touch.position;
                            panFingerId = touch.fingerId;
                        }
                        // If touch just moved
                        else if (touch.fingerId == panFingerId && touch.phase == TouchPhase.Moved)
                        {
                            PanCamera(touch.position);
                        }
                    }
                    break;

                case 2:
                    {
                        // Store both touches.
                        Vector2[] newPositions = new Vector2[] { Input.GetTouch(0).position, Input.GetTouch(1).position };

                        // The first pinch frame only records positions, so zooming starts from the
                        // next frame without a jump.
                        if (!wasZoomingLastFrame)
                        {
                            lastZoomPositions = newPositions;
                            wasZoomingLastFrame = true;
                        }
                        else
                        {
                            // Calculate difference in the distances between each frame
                            float newDistance = Vector2.Distance(newPositions[0], newPositions[1]);
                            float oldDistance = Vector2.Distance(lastZoomPositions[0], lastZoomPositions[1]);
                            // Spreading the fingers from 200 to 260 pixels gives an offset of 60,
                            // which ZoomCamera turns into a field of view 6 degrees narrower at
                            // speed 0.1.
                            float offset = newDistance - oldDistance;

                            ZoomCamera(offset, ZoomSpeedTouch);

                            lastZoomPositions = newPositions;
                        }
                    }
                    break;

                default:
                    // Zero touches, or three or more, cancel a pinch.
                    wasZoomingLastFrame = false;
                    break;
            }
        }

        void HandleMouse()
        {
            // On mouse down, capture it's position.
            if (Input.GetMouseButtonDown(0)
                && !EventSystem.current.IsPointerOverGameObject())
            {
                lastPanPosition = Input.mousePosition;
                _mouseDownOnMap = true;
            }
            // Keep track of mouse change until the user releases the button
            else if (Input.GetMouseButton(0)
                && _mouseDownOnMap)
            {
                PanCamera(Input.mousePosition);
            }
            else
            {
                _mouseDownOnMap = false;
            }
        }

        void HandleKeyboard()
        {
            // Don't allow movement if user is dragging the mouse on the map
            if (!_mouseDownOnMap)
            {
                // Horizontal input is negated before panning, so pressing right moves the
                // transform toward negative x.
                float x = -Input.GetAxis("Horizontal");
                float y = Input.GetAxis("Vertical");

                if (Mathf.Abs(x) > 0.0f || Mathf.Abs(y) > 0.0f)
                {
                    PanCameraFromKeyboard(new Vector3(x, y));
                }

                float zoomInput = Input.GetAxis("Zoom");
                // The keyboard zoom axis takes priority; the scroll wheel is read only when that
                // axis is exactly zero.
                if (zoomInput < 0f || zoomInput > 0f)
                {
                    ZoomCamera(zoomInput, ZoomSpeedKeys);
                }
                else
                {
                    float scrollDelta = Input.GetAxis("Mouse ScrollWheel");
                    ZoomCamera(scrollDelta, ZoomSpeedMouse);
                }
            }
        }

        void PanCameraFromKeyboard(Vector3 moveDirection)
        {
            // Scaling by frame time makes PanSpeedKeys a per-second speed rather than a per-frame
            // one.
            Vector3 move = moveDirection * PanSpeedKeys * Time.deltaTime;
            transform.Translate(move, Space.World);

            Vector3 pos = transform.position;
            // Clamping after the translate keeps the transform inside the bounds however far one
            // step moves it.
            pos.x = Mathf.Clamp(transform.position.x, BoundsX[0], BoundsX[1]);
            pos.y = Mathf.Clamp(transform.position.y, BoundsY[0], BoundsY[1]);
            transform.position = pos;
        }

        void PanCamera(Vector3 newPanPosition)
        {
            // Determine how much to move the camera and move it
            Vector3 delta = Camera.ScreenToViewportPoint(lastPanPosition - newPanPosition);
            Vector3 move = new Vector3(-delta.x * PanSpeed, delta.y * PanSpeed, 0);
            transform.Translate(move, Space.World);

            Vector3 pos = transform.position;
            pos.x = Mathf.Clamp(transform.position.x, BoundsX[0], BoundsX[1]);
            pos.y = Mathf.Clamp(transform.position.y, BoundsY[0], BoundsY[1]);
            transform.position = pos;

            // Cache the position
            lastPanPosition = newPanPosition;
        }

        void ZoomCamera(float offset, float speed)
        {
            // Offsets too small to matter return early, skipping the clamp and assignment on
            // frames with no input.
            if (Math.Abs(offset) < Mathf.Epsilon)
                return;

            // A positive offset narrows the field of view, zooming in; for example 60 minus 0.5
            // times 1 gives 59.5, then the result is clamped to ZoomBounds.
            Camera.fieldOfView = Mathf.Clamp(Camera.fieldOfView - offset * speed, ZoomBounds[0], ZoomBounds[1]);
            IndicatorCamera.fieldOfView = Camera.fieldOfView;
        }
    }
}
