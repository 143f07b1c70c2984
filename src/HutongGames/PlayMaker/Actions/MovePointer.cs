/*
 * Animates a tutorial pointer in one of two modes: a drag pass that carries the pointer from one
 * object to another, optionally with a translucent copy (the ghost) of an object, or a tap loop
 * that bobs an arrow beside a single object. OnEnter sets the pointer's rotation, builds the ghost
 * and measures the tap target. It then starts the first tween at once, or leaves that to OnUpdate
 * once initalDelay has passed. Each tween restarts itself from its completion callback, and
 * OnLateUpdate rewrites the running tween's endpoints every frame so the pointer follows objects
 * that move. GetUIPos turns every object position into the TopUI camera's world space, and OnExit
 * kills the tween, hides the pointer, destroys the ghost and removes the message listeners.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	using DG.Tweening;
	
	[ActionCategory("Tutorial")]
	[Tooltip("Show the tutorial finger dragging from one place to another")]
	public class MovePointer : FsmStateAction
	{
		// The pointer GameObject
		public FsmGameObject pointer;
		
		// Drag or tap
		public enum ActionType
		{
			Drag,
			Tap
		}
		public ActionType type;

		// Pointer can face four directions
		public enum Direction
		{
			Up,
			Down,
			Left,
			Right
		}
		public Direction direction;
		
		// GameObjects to tween between
		public FsmGameObject start;
		public FsmVector3 startOffset;
		public FsmGameObject end;
		public FsmVector3 endOffset;
		public FsmFloat initalDelay;
		/// <summary>
		/// Pause at the start of each drag pass before the pointer moves; the pressed sprite
		/// appears only when this delay ends.
		/// </summary>
		public FsmFloat pressDelay = 0.5f;
		public Ease ease = DG.Tweening.Ease.InOutQuad;
		public FsmEvent finishEvent;
		
		// The duration of the move
		public FsmFloat duration;
		
		// Loop pointer movement
		public FsmBool loop;
		
		// Go backwards/forwards on tween end.
		public FsmBool pingpong;
		
		/// <summary>
		/// Object copied as the ghost when ghostType is not None; the copy is parented under the
		/// pointer, so it moves with it.
		/// </summary>
		public FsmGameObject ghostTarget;
		public enum GhostType
		{
			None,
			SpineAnim,
			UISprite,
			HotelRoom,
			tk2dSprite
		}
		public GhostType ghostType;
		public FsmVector3 ghostOffset;
		public FsmVector3 ghostScale;
		/// <summary>
		/// Component type names looked up with GetComponent and destroyed on the ghost after the
		/// type-specific setup.
		/// </summary>
		public FsmString[] removeComponents;
		public FsmBool destroyGhostChildren;
		/// <summary>
		/// Messenger message names; when non-empty, receiving them sets the ghost's alpha to 0 or
		/// back to ghostAlpha.
		/// </summary>
		public FsmString ghostHideMessage;
		public FsmString ghostShowMessage;
		[RangeAttribute(0f, 1f)]
		public FsmFloat ghostAlpha;

		/// <summary>
		/// Endpoints in TopUI-camera world space; OnLateUpdate recomputes them from the source
		/// objects every frame.
		/// </summary>
		private Vector3 startPos;
		private Vector3 endPos;
		private Camera topUICam;
		private Camera uiCam;
		private GameObject[] mainCameras;
		private UISprite uiSprite;
		/// <summary>
		/// timer and started implement initalDelay: OnUpdate counts seconds into timer, and started
		/// keeps the first tween from being launched twice.
		/// </summary>
		private float timer;
		private GameObject ghost;
		private bool started;

		private Tweener tweener;
		/// <summary>
		/// tweening is true only while a tween is actually moving; drag passes set it in OnStart,
		/// after pressDelay, and OnLateUpdate uses it to choose between re-targeting the tween and
		/// pinning the pointer at startPos. tweeningAway marks the outward leg of the tap bob.
		/// </summary>
		private bool tweening;
		private bool tweeningAway;

		private const float ARROW_TWEEN_DURATION = 0.5f;
		private const float ARROW_TWEEN_DISTANCE = 0.05f;
		/// <summary>
		/// Half-size of the tap target, used by GetUIPos to place the arrow at the target's edge
		/// instead of its centre; it stays zero for drag.
		/// </summary>
		private Vector3 targetExtents;

		public override void OnEnter()
		{
			tweener = null;
			topUICam = UICamera.FindCameraForLayer(LayerMask.NameToLayer("TopUI")).cachedCamera;
			uiCam = UICamera.FindCameraForLayer(LayerMask.NameToLayer("UI")).cachedCamera;
			mainCameras = GameObject.FindGameObjectsWithTag("MainCamera");

			pointer.Value.SetActive(true);
			uiSprite = pointer.Value.GetComponent<UISprite>();

			// Z rotation per direction: Up 0, Left 90, Down 180, Right 270 degrees.
			switch (direction)
			{
				case Direction.Up:
					pointer.Value.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
					break;
					
				case Direction.Down:
					pointer.Value.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
					break;
					
				case Direction.Left:
					pointer.Value.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
					break;

				case Direction.Right:
					pointer.Value.transform.localRotation = Quaternion.Euler(0f, 0f, 270f);
					break;
			}

			

			if (ghostType != GhostType.None)
			{
				// The ghost starts inactive; DragTween shows it only once a pass actually begins
				// moving.
				ghost = (GameObject)GameObject.Instantiate(ghostTarget.Value);
				ghost.name = "Ghost";
				ghost.transform.parent = pointer.Value.transform;
				ghost.transform.localPosition = ghostOffset.Value;
				ghost.SetActive(false);
				// An unset ghostScale copies the original object's local scale.
				if (ghostScale.IsNone)
				{
					ghost.transform.localScale = ghostTarget.Value.transform.localScale;
				}
				else
				{
					ghost.transform.localScale = ghostScale.Value;
				}

				if (ghostType == GhostType.SpineAnim)
				{
					Utils.SetLayer("TopUI", ghost.transform);
					// Flip and animation name are copied from the original's SkeletonAnimation so
					// that the ghost shows the same pose.
					SkeletonAnimation origSkel = ghostTarget.Value.GetComponentInChildren<SkeletonAnimation>();

					if (ghost.GetComponent<Collider>())
					{
						ghost.GetComponent<Collider>().enabled = false;
					}

					SkeletonAnimation skeletonAnimation = ghost.GetComponent<SkeletonAnimation>();
					skeletonAnimation.GetComponent<Renderer>().sortingOrder = 1;
					skeletonAnimation.skeleton.A = ghostAlpha.Value;
					skeletonAnimation.skeleton.FlipX = origSkel.skeleton.FlipX;
					skeletonAnimation.AnimationName = origSkel.AnimationName;

					// The copy loses its input-handling component: DragAndDropCheckInObject if
					// present, otherwise MIA.
					DragAndDropCheckInObject dad = ghost.GetComponent<DragAndDropCheckInObject>();
					if (dad)
					{
						dad.RemoveListeners();
						GameObject.Destroy(dad);
					}
					else
					{
						MIA mia = ghost.GetComponent<MIA>();
						if (mia)
						{
							mia.RemoveListeners();
							GameObject.Destroy(mia);
						}
					}
				}
				else if (ghostType == GhostType.UISprite)
				{
					UISprite uiSprite = ghost.GetComponent<UISprite>();
					uiSprite.alpha = ghostAlpha.Value;
					// Every MonoBehaviour in the ghost's hierarchy that is not a UISprite is
					// destroyed, so only the sprites remain.
					var behaviours = ghost.GetComponentsInChildren<MonoBehaviour>();
					foreach (var behaviour in behaviours)
					{
						var sprite = behaviour as UISprite;
						if (sprite == null)
						{
							GameObject.Destroy(behaviour);
						}
					}
				}
				else if (ghostType == GhostType.HotelRoom)
				{
					// Hack: if we don't use it first it will look strange!
					ghost.SetActive(true);
					SetTk2dSpriteAlpha();
					// On the copy, the Overlay child and any HotelMonster are hidden and the grid
					// position is set to -1, -1 before the object is deactivated again.
					var overlay = ghost.transform.FindChild("Overlay");
					if (overlay)
					{
						overlay.gameObject.SetActive(false);
					}
					var room = ghost.GetComponent<BuildableRoom>();
					room.gridX = -1;
					room.gridY = -1;
					var hotelMonster = ghost.GetComponentInChildren<HotelMonster>();
					if (hotelMonster)
					{
						hotelMonster.gameObject.SetActive(false);
					}
					ghost.SetActive(false);
				}
				else if (ghostType == GhostType.tk2dSprite)
				{
					// Hack: if we don't use it first it will look strange!
					ghost.SetActive(true);
					// A ghost already on the OverUI layer keeps it; any other ghost moves to
					// TopUI.
					if (ghost.layer != LayerMask.NameToLayer("OverUI"))
					{
						Utils.SetLayer("TopUI", ghost.transform);
					}
					SetTk2dSpriteAlpha();
					ghost.SetActive(false);
				}

				// Object.Destroy takes effect at the end of the frame, so the child loop below
				// does not change the hierarchy it is iterating.
				foreach (var component in removeComponents)
				{
					var c = ghost.GetComponent(component.Value);
					GameObject.Destroy(c);
				}

				if (destroyGhostChildren.Value)
				{
					foreach (Transform child in ghost.transform)
					{
						GameObject.Destroy(child.gameObject);
					}
				}

				if (!string.IsNullOrEmpty(ghostHideMessage.Value))
				{
					Messenger.AddListener(ghostHideMessage.Value, HideGhost);
				}
				if (!string.IsNullOrEmpty(ghostShowMessage.Value))
				{
					Messenger.AddListener(ghostShowMessage.Value, ShowGhost);
				}
			}
			
			if (type == ActionType.Tap)
			{
				// A tap uses one object: end becomes the same FsmGameObject as start, so
				// OnLateUpdate's end-based maths works on the tap target.
				end = start;
                endOffset = startOffset;

				// The renderer with the longest extents vector wins; for example, extents (0.2,
				// 0.1) and (0.3, 0.4) give (0.3, 0.4).
				Renderer[] renderers = start.Value.GetComponentsInChildren<Renderer>();
				if (renderers.Length > 0)
				{
					targetExtents = renderers[0].bounds.extents;
					
					for (int i = 0; i < renderers.Length; i++)
					{
						if (renderers[i].bounds.extents.magnitude > targetExtents.magnitude)
						{
							targetExtents = renderers[i].bounds.extents;
						}
					}
				}
				else
				{
					UIWidget widget = start.Value.GetComponentInChildren<UIWidget>();
					if (widget != null)
					{
						// With no renderers, the widget's pixel size is divided by 600 and
						// multiplied by its scale; a 300×120 widget at scale 1 gives (0.5, 0.2,
						// 0).
						targetExtents = new Vector3(
							widget.width / 600f * widget.transform.localScale.x,
							widget.height / 600f * widget.transform.localScale.y,
							0f);
					}
				}
			}
			
			// With a delay, the pointer stays hidden and OnUpdate starts the tween later;
			// OnLateUpdate still keeps it at startPos meanwhile.
			if (initalDelay.Value > 0f)
			{
				pointer.Value.SetActive(false);
				started = false;
				timer = 0f;
			}
			else
			{
				started = true;
				pointer.Value.SetActive(true);
				pointer.Value.transform.position = GetUIPos(start.Value, startOffset.Value);
                
				if (type == ActionType.Drag)
				{
                    DragTween();
				}
				else
				{
					TapTween();
				}
			}
		}

		private void HideGhost()
		{
			SetGhostAlpha(0f);
		}

		private void ShowGhost()
		{
			SetGhostAlpha(ghostAlpha.Value);
		}

		/// <summary>
		/// Sets alpha on the ghost's SkeletonAnimation if it has one, and on every tk2dBaseSprite
		/// beneath it, which also moves to sorting layer UI. The ghost must exist.
		/// </summary>
		private void SetGhostAlpha(float alpha)
		{
			var skeletonAnimation = ghost.GetComponent<SkeletonAnimation>();
			if (skeletonAnimation)
			{
				skeletonAnimation.GetComponent<Renderer>().sortingOrder = 1;
				skeletonAnimation.skeleton.A = alpha;
			}
			var sprites = ghost.GetComponentsInChildren<tk2dBaseSprite>();
			foreach (var sprite in sprites)
			{
				var col = sprite.color;
				col.a = alpha;
				sprite.color = col;
				sprite.GetComponent<Renderer>().sortingLayerName = "UI";
			}
		}

		private void SetTk2dSpriteAlpha()
		{
			SetGhostAlpha(ghostAlpha.Value);
		}

		/// <summary>
		/// One bob: an OutQuad move of ARROW_TWEEN_DISTANCE away from the rest point, an InQuad
		/// move back, then a recursive call, so the bob repeats until OnExit kills the tween.
		/// </summary>
		private void TapTween()
		{
			uiSprite.spriteName = "tutorial_arrow";
			uiSprite.MakePixelPerfect();
			startPos = GetUIPos(start.Value, startOffset.Value);
			pointer.Value.transform.position = startPos;

			// The outward step moves away from the target; facing Up, the arrow sits below the
			// target and rest (1, 1.7) moves to (1, 1.65).
			switch (direction)
			{
				case Direction.Up:
					endPos = startPos - new Vector3(0f, ARROW_TWEEN_DISTANCE, 0f);
					break;
				case Direction.Down:
					endPos = startPos + new Vector3(0f, ARROW_TWEEN_DISTANCE, 0f);
					break;
				case Direction.Left:
					endPos = startPos + new Vector3(ARROW_TWEEN_DISTANCE, 0f, 0f);
					break;
				case Direction.Right:
					endPos = startPos - new Vector3(ARROW_TWEEN_DISTANCE, 0f, 0f);
					break;
			}

			tweening = true;
			tweeningAway = true;

			tweener = DOTween.To(
				() => pointer.Value.transform.position,
				(Vector3 p) => pointer.Value.transform.position = p,
				endPos, ARROW_TWEEN_DURATION)
				.SetEase(Ease.OutQuad).OnComplete(() =>
				{
					tweeningAway = false;
					// The return target is recomputed from the target's current position; with
					// tweeningAway now false, OnLateUpdate swaps the endpoints for this leg.
					Vector3 p = GetUIPos(start.Value, startOffset.Value);
					tweener.Kill(false);
					tweener = DOTween.To(
						() => pointer.Value.transform.position,
						(Vector3 _p) => pointer.Value.transform.position = _p,
						p, ARROW_TWEEN_DURATION)
						.SetEase(Ease.InQuad).OnComplete(() =>
						{
							TapTween();
						});
				});
		}

		/// <summary>
		/// One drag pass. tweening stays false during pressDelay, so OnLateUpdate holds the pointer
		/// at the start; OnStart then shows the pressed sprite and the ghost and lets re-targeting
		/// begin.
		/// </summary>
		private void DragTween()
		{
			tweening = false;
			// Pingpong swaps the start and end fields themselves, so consecutive passes alternate
			// direction; without pingpong, each pass resets the sprite to the released Cursor.
			if (pingpong.Value)
			{
				FsmGameObject tempObj = start;
				start = end;
				end = tempObj;
				FsmVector3 tempVec = startOffset;
				startOffset = endOffset;
				endOffset = tempVec;
			}
			else
			{
				uiSprite.spriteName = "Cursor";
				uiSprite.MakePixelPerfect();
			}
			
			if (ghostType != GhostType.None)
			{
				ghost.SetActive(false);
			}

			if (ghostType == GhostType.HotelRoom)
			{
				Utils.SetLayer("TopUI", ghost.transform);
			}

			startPos = GetUIPos(start.Value, startOffset.Value);
			endPos = GetUIPos(end.Value, endOffset.Value);
			pointer.Value.transform.position = startPos;

			tweener = DOTween.To(
				() => pointer.Value.transform.position,
				(Vector3 p) => pointer.Value.transform.position = p,
				endPos, duration.Value)
				.SetEase(ease).SetDelay(pressDelay.Value)
				.OnStart(() =>
				{
					tweening = true;
					uiSprite.spriteName = "Cursor_down";
					uiSprite.MakePixelPerfect();
					if (ghostType != GhostType.None)
					{
						ghost.SetActive(true);
						ghost.transform.localPosition = ghostOffset.Value;
					}
				})
				.OnComplete(() =>
				{
					// Later pingpong passes start without a pause; this writes the pressDelay
					// variable itself.
					if (pingpong.Value)
					{
						pressDelay.Value = 0f;
					}

					// With loop set, this starts a new pass and finishEvent is not sent.
					if (loop.Value)
					{
						DragTween();
					}
					else if (finishEvent != null)
					{
						Fsm.Event(finishEvent);
					}
					else
					{
						// With neither loop nor finishEvent, the pass also repeats.
						DragTween();
					}
				});
		}
		
		/// <summary>
		/// Returns obj's position plus offset, pulled back by targetExtents for taps, in the TopUI
		/// camera's world space with z fixed at -5.
		/// </summary>
		private Vector3 GetUIPos(GameObject obj, Vector3 offset)
		{
            Vector3 pos = obj.transform.position + offset;

			// For a tap, the arrow is placed at the target's edge on the side it points from; for
			// Up, position (1, 2, 0) with extent y 0.3 gives (1, 1.7, 0).
			if (type == ActionType.Tap)
			{
				switch (direction)
				{
					case Direction.Up:
						pos -= new Vector3(0f, targetExtents.y, 0f);
						break;
						
					case Direction.Down:
						pos += new Vector3(0f, targetExtents.y, 0f);
						break;
						
					case Direction.Left:
						pos += new Vector3(targetExtents.x, 0f, 0f);
						break;

					case Direction.Right:
						pos -= new Vector3(targetExtents.x, 0f, 0f);
						break;
				}
			}

			// Camera choice: the UI layer uses uiCam, TopUI uses topUICam, and any other layer
			// uses the first MainCamera that sees the object, falling back to Camera.main.
			Camera cam;
			if (obj.layer == LayerMask.NameToLayer("UI"))
			{
				cam = uiCam;
			}
			else if (obj.layer != LayerMask.NameToLayer("TopUI"))
			{
				cam = GetObjectCamera(obj);
				if (!cam)
				{
					cam = Camera.main;
				}
			}
			else
			{
				cam = topUICam;
			}

			// For other cameras, the point is projected through screen space into TopUI world, so
			// the pointer sits over the object as that object's camera shows it.
			if (cam != topUICam)
			{
				pos = cam.WorldToScreenPoint(pos);
				pos = topUICam.ScreenToWorldPoint(pos);
			}

			pos.z = -5f;
			
			return pos;
		}

		/// <summary>
		/// With a zero delay, OnEnter has already started the tween and started blocks a second
		/// launch.
		/// </summary>
		public override void OnUpdate()
		{
			if (timer < initalDelay.Value)
			{
				timer += Time.deltaTime;
			}
			else if (!started)
			{
				pointer.Value.SetActive(true);
				started = true;
				if (type == ActionType.Drag)
				{
					DragTween();
				}
				else
				{
					TapTween();
				}
			}
		}

		/// <summary>
		/// Runs after the frame's updates so that startPos reflects the objects' final positions
		/// for this frame.
		/// </summary>
		public override void OnLateUpdate()
		{
			startPos = GetUIPos(start.Value, startOffset.Value);
			
			if (tweener != null && tweening)
			{
				// ChangeValues resets the tween's values, so the elapsed time is saved first and
				// restored with Goto; the pointer keeps its progress while the endpoints follow
				// the objects.
				float progress = tweener.Elapsed(true);
				endPos = GetUIPos(end.Value, endOffset.Value);
                
				// For a tap, the far point is the target point shifted 0.05 outward; on the return
				// leg the endpoints are swapped, so the tween runs from the far point back to
				// rest.
				if (type == ActionType.Tap)
				{
					switch (direction)
					{
						case Direction.Up:
							endPos -= new Vector3(0f, ARROW_TWEEN_DISTANCE, 0f);
							break;
							
						case Direction.Down:
							endPos += new Vector3(0f, ARROW_TWEEN_DISTANCE, 0f);
							break;
							
						case Direction.Left:
							endPos += new Vector3(ARROW_TWEEN_DISTANCE, 0f, 0f);
							break;

						case Direction.Right:
							endPos -= new Vector3(ARROW_TWEEN_DISTANCE, 0f, 0f);
							break;
					}

					if (!tweeningAway)
					{
						Vector3 temp = startPos;
						startPos = endPos;
						endPos = temp;
					}
				}
				
				tweener.ChangeValues(startPos, endPos);
				tweener.Goto(progress, true);
			}
			else
			{
				pointer.Value.transform.position = startPos;
			}
		}

		/// <summary>
		/// The listener names must still equal the values used in OnEnter for the removals to
		/// match.
		/// </summary>
		public override void OnExit()
		{
			if (pointer.Value)
			{
				tweener.Kill(false);
				pointer.Value.SetActive(false);
			}

			// Remove ghost
			if (ghost)
			{
				GameObject.Destroy(ghost);
			}
			
			if (!string.IsNullOrEmpty(ghostHideMessage.Value))
			{
				Messenger.RemoveListener(ghostHideMessage.Value, HideGhost);
			}

			if (!string.IsNullOrEmpty(ghostShowMessage.Value))
			{
				Messenger.RemoveListener(ghostShowMessage.Value, ShowGhost);
			}
			
			base.OnExit();
		}
		
		/// <summary>
		/// Checks the cameras in the order FindGameObjectsWithTag returned them and returns the
		/// first match, or null; a viewport point of (0.5, 1.2) fails the y test.
		/// </summary>
		private Camera GetObjectCamera(GameObject go)
		{
			foreach (GameObject camera in mainCameras)
			{
				// A camera counts as seeing the object when its viewport x and y lie within 0 to 1.
				Vector3 pos = camera.GetComponent<Camera>().WorldToViewportPoint(go.transform.position);
		
				if (pos.x >= 0f && pos.y >= 0f && pos.x <= 1f && pos.y <= 1f)
				{
					return camera.GetComponent<Camera>();
				}
			}
			return null;
		}
	}
}
