/*
 * A drag handle for the facade editor that turns pointer movement into discrete "HandleDragged"
 * steps. OnDrag converts the pointer's full world offset from the handle into one step per
 * TOLERANCE units on each axis. OnPress suspends global dragging and hides the facade buttons
 * while the handle is held, and restores them on release when ghosts exist. Show keeps the
 * collider alive while this handle is being touched, and release then disables it if the handle is
 * hidden.
 */
using UnityEngine;

public class FacadeHandle : MonoBehaviour {
    // Drag distance per handle step
    private const float TOLERANCE = 1.5f;

    public Transform buttons;

    private Renderer renderer;
    private BoxCollider2D collider;

    private void Awake() {
        renderer = GetComponent<Renderer>();
        collider = GetComponent<BoxCollider2D>();
    }

    public void Show(bool show) {
        renderer.enabled = show;
        // A drag in progress keeps its collider even when the handle is hidden, so the press can
        // still finish.
        collider.enabled = show || UICamera.currentTouch.current == gameObject;
    }

    void OnDrag(Vector2 delta) {
        // Steps fire only once the pointer has left the handle. For example, an offset of (3.2,
        // -0.4) gives two Right steps (3.2 to 1.7 to 0.2) and no vertical step.
        if (UICamera.hoveredObject != gameObject) {
            Vector3 point = Camera.main.ScreenToWorldPoint(UICamera.lastTouchPosition);
            Vector3 relativePoint = point - transform.position;

            while (relativePoint.y >= TOLERANCE) {
                relativePoint.y -= TOLERANCE;
                Messenger.Broadcast<HandleDirection>("HandleDragged", HandleDirection.Up);
            }
            while (relativePoint.y <= -TOLERANCE) {
                relativePoint.y += TOLERANCE;
                Messenger.Broadcast<HandleDirection>("HandleDragged", HandleDirection.Down);
            }
            while (relativePoint.x >= TOLERANCE) {
                relativePoint.x -= TOLERANCE;
                Messenger.Broadcast<HandleDirection>("HandleDragged", HandleDirection.Right);
            }
            while (relativePoint.x <= -TOLERANCE) {
                relativePoint.x += TOLERANCE;
                Messenger.Broadcast<HandleDirection>("HandleDragged", HandleDirection.Left);
            }
        }
    }

    void OnPress(bool isDown) {
        if (isDown) {
            Messenger.Broadcast("DisableDrag");
            Messenger.Broadcast("HideFacadeButtons");
        }
        else {
            Messenger.Broadcast("EnableDrag");
            // The buttons return only if the drag produced at least one ghost.
            if (Messenger.Request<int>("GetFacadeGhostCount") > 0) {
                Messenger.Broadcast<Transform>("ShowFacadeButtons", buttons);
                Messenger.Broadcast("GhostsCreated");
            }

            if (!renderer.enabled) {
                collider.enabled = false;
            }
        }
    }
}
