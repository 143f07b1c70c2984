/*
 * Pans the camera with a mouse or single-touch drag and keeps a flick's momentum as a velocity
 * that shrinks every frame. During mouse drags it also moves three named parallax layers in
 * proportion. It clamps the camera to optional bounds. Messenger handlers switch dragging off and
 * on and set a follow target that LateUpdate eases toward. All input handling and clamping in
 * Update happens only while dragEnabled is true.
 */
using System.Collections;
using UnityEngine;

public class HotelCamera : MonoBehaviour
{   
    private GameObject background;
    private GameObject midground;
    private GameObject foreground;

    /// <summary>
    /// Scales the last frame's drag delta into the release velocity.
    /// </summary>
    public float inertiaFactor = 1.2f;
    /// <summary>
    /// Size of the opposing drag as a fraction of the release velocity; a third of it is applied
    /// each frame.
    /// </summary>
    public float dragFactor    = .15f;
    /// <summary>
    /// Lerp rate per second toward followTarget.
    /// </summary>
    public float damping       = 5f;
    public bool dragEnabled    = true;
    public bool parallaxEnabled = true;

    public Transform followTarget;
    /// <summary>
    /// Each bound is a (min, max) pair in world units; a zero vector turns clamping off on that
    /// axis.
    /// </summary>
    public Vector2 horizontalBounds;
    public Vector2 verticalBounds;

    private tk2dCamera tk2dCam;

    /// <summary>
    /// Screen position of the pointer on the previous frame; each move is measured from here.
    /// </summary>
    private Vector3 lastPostion = Vector3.zero;
    private Vector3 lastDiff    = Vector3.zero;
    private Vector3 velocity    = Vector3.zero;
    private Vector3 drag        = Vector3.zero;
    
    void Awake()
    {
        background  = GameObject.Find("Background");
        midground   = GameObject.Find("Midground");
        foreground  = GameObject.Find("Foreground");

        Messenger.AddListener("DisableDrag", OnDisableDrag);
        Messenger.AddListener("EnableDrag", OnEnableDrag);
        Messenger.AddListener<Transform>("SetFollowTarget", FollowTarget);
        tk2dCam = GetComponent<tk2dCamera>();
    }

    void OnDisableDrag()
    {
        dragEnabled = false;
    }

    void OnEnableDrag()
    {
        StartCoroutine(EnableDrag());
    }

    /// <summary>
    /// After 0.1 s, resets the last position to the current mouse, so the first drag frame does not
    /// jump by the distance moved while dragging was off.
    /// </summary>
    IEnumerator EnableDrag()
    {
        yield return new WaitForSeconds(0.1f);
        lastDiff    = Vector3.zero;
        lastPostion = Input.mousePosition;

        dragEnabled = true;
    }

    /// <summary>
    /// Clearing the target also clears lastDiff, so a later mouse release gains no momentum from an
    /// old delta.
    /// </summary>
    void FollowTarget(Transform target)
    {
        followTarget    = target;

        if(target == null)
        {
            lastDiff        = Vector3.zero;
        }
    }

    void OnPress(bool isDown)
    {
        if (isDown)
        {
            print("camera press");
        }
       
    }
    
    Vector3 ScreenToWorldPoint(Vector3 pos)
    {
        return Camera.main.ScreenToWorldPoint(pos);
    }

    void Update()
    {
        if (dragEnabled)
        {
            if (Input.GetMouseButtonDown(0))
            {
                lastPostion = Input.mousePosition;

                velocity = Vector3.zero;
                drag = Vector3.zero;
                lastDiff = Vector3.zero;
            }
            else if (Input.GetMouseButton(0) && Input.mousePosition != lastPostion)
            {
                Vector3 diff = Input.mousePosition;
                // Takes the old world point minus the new one, so dragging right moves the camera
                // left and the scene appears to follow the pointer.
                lastDiff = ScreenToWorldPoint(lastPostion) - ScreenToWorldPoint(diff);
                transform.Translate(lastDiff, Space.World);
                lastPostion = diff;

                if (parallaxEnabled)
                {
                    // Layers move by a fraction of the camera's move, half as much vertically as
                    // horizontally: background 0.5/0.25, midground 0.45/0.225, foreground 0.4/0.2.
                    Vector3 parallaxDiff = Vector3.zero;
                    if (background)
                    {
                        parallaxDiff.x = lastDiff.x * 0.5f;
                        parallaxDiff.y = lastDiff.y * 0.25f;
                        background.transform.Translate(parallaxDiff, Space.World);
                    }
                    if (midground)
                    {
                        parallaxDiff.x = lastDiff.x * 0.45f;
                        parallaxDiff.y = lastDiff.y * 0.225f;
                        midground.transform.Translate(parallaxDiff, Space.World);
                    }
                    if (foreground)
                    {
                        parallaxDiff.x = lastDiff.x * 0.4f;
                        parallaxDiff.y = lastDiff.y * 0.2f;
                        foreground.transform.Translate(parallaxDiff, Space.World);
                    }
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                // Release velocity is the last delta times inertiaFactor, and drag points the
                // opposite way with dragFactor of that size.
                velocity = lastDiff;
                velocity *= inertiaFactor;
                if (velocity != Vector3.zero)
                {

                    drag = velocity * dragFactor * -1;

                }
            }
            else if (Input.touchCount == 1)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    lastPostion = (Vector3)Input.GetTouch(0).position;

                    velocity = Vector3.zero;
                    drag = Vector3.zero;
                }
                else if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    Vector3 diff = (Vector3)Input.GetTouch(0).position;
                    lastDiff = ScreenToWorldPoint(lastPostion) - ScreenToWorldPoint(diff);
                    transform.Translate(lastDiff, Space.World);
                    lastPostion = diff;
                }
                else if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
                {
                    velocity = lastDiff;
                    velocity *= inertiaFactor;
                    if (velocity != Vector3.zero)
                    {

                        drag = velocity * dragFactor * -1;

                    }
                }
            }


            // For example, lastDiff.x of 1 gives a velocity of 1.2 and a drag of -0.18. Each frame
            // removes 0.0594, so x reaches 0 after about 21 frames.
            if (velocity != Vector3.zero)
            {
                transform.Translate(velocity, Space.World);
                // Each axis is set to zero once drag would flip its sign, so momentum stops
                // instead of reversing.
                if (velocity.x > 0)
                {
                    velocity.x += drag.x * 0.33f;
                    if (velocity.x < 0)
                    {
                        velocity.x = 0;
                    }
                }
                else if (velocity.x < 0)
                {
                    velocity.x += drag.x * 0.33f;
                    if (velocity.x > 0)
                    {
                        velocity.x = 0;
                    }
                }
                if (velocity.y > 0)
                {
                    velocity.y += drag.y * 0.33f;
                    if (velocity.y < 0)
                    {
                        velocity.y = 0;
                    }
                }
                else if (velocity.y < 0)
                {
                    velocity.y += drag.y * 0.33f;
                    if (velocity.y > 0)
                    {
                        velocity.y = 0;
                    }
                }
            }

            Vector3 pos = transform.position;
            // Bounds are offset by the camera's screen extents so the view's edges, not its
            // centre, stay inside them.
            Rect extents = tk2dCam.ScreenExtents;
            if (horizontalBounds != Vector2.zero)
            {
                pos.x = Mathf.Clamp(pos.x, horizontalBounds.x - extents.xMin, horizontalBounds.y - extents.xMax);
            }
            if(verticalBounds != Vector2.zero)
            {
                pos.y = Mathf.Clamp(pos.y, verticalBounds.x - extents.yMin, verticalBounds.y - extents.yMax);
            }
            transform.position = pos;
        }
    }

    /// <summary>
    /// Runs after Update's drag and clamp. It moves damping × deltaTime of the gap toward
    /// followTarget, about 8% per frame at 60 fps with damping 5, and keeps the camera's z. This
    /// easing is not clamped to the bounds.
    /// </summary>
    void LateUpdate()
    {
        if (followTarget)
        {
            Vector3 pos = Vector3.Lerp(transform.position, followTarget.position, damping * Time.deltaTime);
            pos.z = transform.position.z;
            transform.position = pos;
        }

    }

}
