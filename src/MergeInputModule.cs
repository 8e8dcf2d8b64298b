/*
 * Drives a Unity EventSystem from a single pointer fixed at the centre of the CameraRaycast
 * camera's viewport. Each Process call raycasts from that point and tracks the hit as the focused
 * object. It turns MergeInput input 0 into select, submit, press, drag and click events and input
 * 1 into cancel. The focused, selected, pressed and dragged objects are kept across frames and
 * cleared together when the ray hits nothing. A cursor object is placed on the hit canvas's plane
 * and animated through its Animator's focus and select bools. When Singleton<MSDK> reports a
 * controller connecting, the raycast camera is reparented under ControllerNull so the controller
 * does the aiming.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Merge;

public class MergeInputModule : BaseInputModule
{

	private enum CursorMode { Look, Hand }
	[SerializeField] CursorMode cursorMode;
	
	public GameObject cursorObject;
	private Camera camRaycast;
	private Transform controllerNull;
	[SerializeField] bool showCursor = true;	// if you want to use a different cursor object, uncheck this and set variable cursorObject to your custom object
	[SerializeField] bool hideCursorOnUnFocus = false;
	private float nextAction = 0.0f;
	private Vector3 initialCursorScale;
	/// <summary>
	/// Canvas-local pointer position saved on the last submit press. GetPointerEventData measures
	/// delta from it, so delta is the movement since that press, not since the previous frame.
	/// </summary>
	private Vector2 lastCursorScreenPosition = Vector2.zero;
	private Plane cameraPlane;
	private PointerEventData cursorEventData;
	private GameObject currentFocusedObject;
	private GameObject currentSelectedObject;
	private GameObject currentDraggedObject;
	private GameObject currentPressedObject;
	private Canvas currentCanvas;
	
	//--------------------

	protected override void OnEnable(){			
		base.OnEnable();		
		// Subscribed here and removed in OnDisable so enable cycles do not stack handlers;
		// SetCursorModeHand does not read the controller number the event passes.
		Merge.Singleton<MSDK>.Instance.OnControllerConnected += SetCursorModeHand;		
	}

	protected override void OnDisable(){
		
		// Found, not taken from Instance, which would make a new MSDK if it is already gone.
		MSDK msdk = FindObjectOfType<MSDK>();
		if ( msdk != null ) msdk.OnControllerConnected -= SetCursorModeHand;
		base.OnDisable();
	}

	public override bool ShouldActivateModule(){
		if (!base.ShouldActivateModule())
			return false;
		
		// Any submit or cancel press, any Horizontal or Vertical axis not approximately zero, or
		// any nonzero joystick axis on a connected controller activates the module.
		var shouldActivate = false;
		shouldActivate |= GetSubmitDown();
		shouldActivate |= GetCancelDown();
		shouldActivate |= !Mathf.Approximately(Input.GetAxis("Horizontal"), 0.0f);
		shouldActivate |= !Mathf.Approximately(Input.GetAxis("Vertical"), 0.0f);
		
		if(Merge.Singleton<MSDK>.Instance.IsControllerConnected()){
			shouldActivate |= !Mathf.Approximately(Merge.Singleton<MSDK>.Instance.GetController(0).controllerJoystickX, 0.0f);
			shouldActivate |= !Mathf.Approximately(Merge.Singleton<MSDK>.Instance.GetController(0).controllerJoystickY, 0.0f);
		}
		return shouldActivate;
	}

	public override void ActivateModule(){
		base.ActivateModule();
	}

	public override void DeactivateModule(){
		base.DeactivateModule();
	}
	
	
	protected override void Start(){
		base.Start();
		// Precondition: the scene holds a GameObject named CameraRaycast with a Camera, otherwise
		// this line throws, and Process and SetCursorModeHand also depend on this camera.
		camRaycast = GameObject.Find("CameraRaycast").GetComponent<Camera>();
		
		
		if ( cursorObject == null ) {
			cursorObject = GameObject.Find("MergeCursor");
		}
		
		// With no cursor object, showCursor is forced off, so the showCursor branches later never
		// touch a missing object.
		if ( cursorObject == null ) {
			Debug.LogWarning("The Cursor object was not found. Enable the cursor or uncheck \"Show Cursor\" from the MergeEventSystem.");
			showCursor = false;	
		} else {
			if ( !showCursor && cursorObject != null ) {
				cursorObject.SetActive(false);
			}
			
			if ( showCursor ) {
				// Kept because SetCursorPositionScale rescales from it every frame; with
				// showCursor off it stays at Vector3.zero.
				initialCursorScale = cursorObject.transform.localScale;
			}
		}		
		
		Screen.showCursor = false;
		
		// has controller been set at launch time?
		if ( Merge.Singleton<MSDK>.Instance.IsControllerConnected() ) {
			Debug.Log("controller found set event system to hand");
			SetCursorModeHand(0);
		}
	}


	
	public override void Process(){
		// HandlePointerExitAndEnter runs while currentFocusedObject still holds last frame's hit,
		// so it can send exit to the old object and enter to the new one before the field is
		// overwritten.
		cursorEventData = GetPointerEventData();
		HandlePointerExitAndEnter(cursorEventData, currentFocusedObject);
		currentFocusedObject = cursorEventData.pointerCurrentRaycast.gameObject;
		
		if ( currentFocusedObject != null ) {
			// GetPointerEventData ran above with the previous frame's canvas, so a canvas found
			// here first affects cursor placement and delta on the next frame.
			currentCanvas = FindInHierarchy<Canvas>(currentFocusedObject);
			if ( showCursor ) {
				cursorObject.SetActive(true);
				cursorObject.GetComponent<Animator>().SetBool("focus", true);
			}
		}
		else {
			// Losing focus drops selection, press and drag tracking, and the method returns before
			// any input is handled this frame.
			ClearAll();
			if ( hideCursorOnUnFocus && cursorObject != null ) {
				cursorObject.SetActive(false);
			}
			else if ( showCursor && !hideCursorOnUnFocus ) {
				cursorObject.GetComponent<Animator>().SetBool("focus", false);
			}
			
			return;
		}

		// Saves the press point for later deltas; GetSubmitDown is queried again below for the
		// event dispatch.
		if(GetSubmitDown()){
			if(currentFocusedObject != null){
				if ( cursorObject != null ) cursorObject.GetComponent<Animator>().SetBool("select", true);
				lastCursorScreenPosition = GetCursorScreenPosition();
			}
		}
		
		if (GetSubmitDown() && currentFocusedObject != null )
		{
			
			// select
			if(ExecuteEvents.ExecuteHierarchy(currentFocusedObject, cursorEventData, ExecuteEvents.selectHandler)){
				currentSelectedObject = currentFocusedObject;
				cursorEventData.pointerPress = currentSelectedObject;
				eventSystem.SetSelectedGameObject(currentSelectedObject);
			}
			else{
				// submit
				ExecuteEvents.ExecuteHierarchy(currentFocusedObject, cursorEventData, ExecuteEvents.submitHandler);
			}
			
			// press down
			if(ExecuteEvents.ExecuteHierarchy(currentFocusedObject, cursorEventData, ExecuteEvents.pointerDownHandler)){
				currentPressedObject = currentFocusedObject;
				cursorEventData.pointerPress = currentPressedObject;
			}
			
			// drag
			if (currentDraggedObject == null && ExecuteEvents.ExecuteHierarchy(currentPressedObject, cursorEventData, ExecuteEvents.beginDragHandler)){
				currentDraggedObject = currentPressedObject;
				cursorEventData.pointerDrag = currentPressedObject;
				cursorEventData.dragging = true;
			}
		}
		
		// drag move
		if(currentDraggedObject != null){
			// Drag events go out every frame while a drag is active, whether or not the pointer
			// moved.
			ExecuteEvents.ExecuteHierarchy(currentDraggedObject, cursorEventData, ExecuteEvents.dragHandler);
		}
		
		// scroll
		if(currentPressedObject != null){
			ExecuteEvents.ExecuteHierarchy (currentSelectedObject, cursorEventData, ExecuteEvents.scrollHandler);
		}
		
		// update
		if(currentSelectedObject){
			ExecuteEvents.ExecuteHierarchy(eventSystem.currentSelectedGameObject, cursorEventData, ExecuteEvents.updateSelectedHandler);
		}
		
		// cancel
		if(GetCancelDown()){
			ExecuteEvents.ExecuteHierarchy(currentSelectedObject, cursorEventData, ExecuteEvents.cancelHandler);
		}

		// Release order: end drag, drop on whatever is focused now, pointer up, then a click only
		// if the object under the pointer is still the one that was pressed.
		if(GetSubmitUp()){
			if ( cursorObject != null ) cursorObject.GetComponent<Animator>().SetBool("select", false);
			
			if(currentDraggedObject != null){
				
				// end drag
				ExecuteEvents.ExecuteHierarchy(currentDraggedObject, cursorEventData, ExecuteEvents.endDragHandler);
				
				// drop
				if(currentFocusedObject != null) ExecuteEvents.ExecuteHierarchy(currentFocusedObject, cursorEventData, ExecuteEvents.dropHandler);
				
				// clear draggin bool
				cursorEventData.pointerDrag = null;
				currentDraggedObject = null;
				cursorEventData.dragging = false;
			}
			
			if(currentPressedObject != null){
				
				// press up
				ExecuteEvents.ExecuteHierarchy(currentPressedObject, cursorEventData, ExecuteEvents.pointerUpHandler);
				
				// click
				if(currentPressedObject == currentFocusedObject) ExecuteEvents.ExecuteHierarchy(currentPressedObject, cursorEventData, ExecuteEvents.pointerClickHandler);
				
				// clear pressed
				cursorEventData.rawPointerPress = null;
				cursorEventData.pointerPress = null;
				currentPressedObject = null;
			}		
		}

		
	}

	private bool SendMoveEventToSelectedObject(){
		bool used = false;
		
		if (eventSystem.currentSelectedGameObject == null)
			return false;
		
		Vector2 movement = GetRawMoveVector();
		// 0.6 is the dead zone GetAxisEventData uses for the move direction; the move event is
		// sent whenever either axis of moveVector is not approximately zero.
		var axisEventData = GetAxisEventData(movement.x, movement.y, 0.6f);
		
		if (!Mathf.Approximately(axisEventData.moveVector.x, 0f) || !Mathf.Approximately(axisEventData.moveVector.y, 0f))
		{
			ExecuteEvents.ExecuteHierarchy(eventSystem.currentSelectedGameObject, axisEventData, ExecuteEvents.moveHandler);
			used = true;
		}
		
		return used;
	}
	
	
	private PointerEventData GetPointerEventData(){
		if(cursorEventData == null){
			// One PointerEventData is created once and reused. Reset clears only its used flag, so
			// the press and drag fields set in Process carry over between frames.
			cursorEventData = new PointerEventData(eventSystem);
		}
		cursorEventData.Reset();
		// The pointer never leaves the viewport centre, for example (960, 540) on a camera filling
		// 1920x1080, so only moving the camera moves what is hit.
		cursorEventData.position = camRaycast.ViewportToScreenPoint(new Vector3(0.5f, 0.5f, 0f));
		eventSystem.RaycastAll(cursorEventData, m_RaycastResultCache);
		cursorEventData.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
		// Both delta and scrollDelta are in currentCanvas local units, measured from the last
		// press point.
		cursorEventData.delta = GetCursorScreenPosition() - lastCursorScreenPosition;
		cursorEventData.scrollDelta = cursorEventData.delta;
		
		if ( showCursor ) {
			SetCursorPositionScale();
		}
		
		// Cleared after use so this frame's hits are not carried into the next RaycastAll.
		m_RaycastResultCache.Clear();
		return cursorEventData;
	}	
	
	
	private void SetCursorPositionScale () {

		if ( currentCanvas == null ) {
			return;
		}
		
		// Intersects the camera's forward ray with the plane of the focused canvas. The cursor
		// goes dist units along its parent's local z, which lands on the hit point only if the
		// cursor is a child of the raycast camera.
		Plane canvasPlane = new Plane(currentCanvas.transform.forward, currentCanvas.transform.position);
		float dist = 0f;
		Ray ray = new Ray(camRaycast.transform.position, camRaycast.transform.forward);
		if ( canvasPlane.Raycast(ray, out dist) ) {
			cursorObject.transform.localPosition = new Vector3(0f, 0f, dist);
			// Scale grows with distance: at dist 2 the cursor keeps its initial scale, and at dist
			// 4 it is twice as large.
			cursorObject.transform.localScale = initialCursorScale * dist * .5f;
			
			var intersectionPosition = ray.GetPoint(dist);
			// RaycastResult is a struct, so it is copied, given the hit point and assigned back.
			var raycastresult = cursorEventData.pointerCurrentRaycast;
			raycastresult.worldPosition = intersectionPosition;
			cursorEventData.pointerCurrentRaycast = raycastresult;
		}
	}
	
	public Vector2 GetCursorScreenPosition () {
		Vector2 cursor = Vector2.zero;
		
		// Returns the pointer in the canvas RectTransform's local space, or (0, 0) when no canvas
		// is focused, rather than screen pixels.
		if ( currentCanvas != null ) {
			RectTransformUtility.ScreenPointToLocalPointInRectangle(currentCanvas.GetComponent<RectTransform>(), cursorEventData.position, camRaycast, out cursor);
		}
		
		return cursor;
	}
	
	private bool GetSubmitDown(){
		// Submit is MergeInput input 0 and cancel below is input 1, so each follows the touch and
		// controller rules there.
		if(MergeInput.GetInputDown(0)){
			return true;
		}
		return false;
	}
	
	
	private bool GetSubmitUp(){
		if(MergeInput.GetInputUp(0)){
			return true;
		}
		return false;
	}


	private bool GetCancelDown(){
		if(MergeInput.GetInputDown(1)){
			return true;
		}
		return false;
	}
	
	
	private bool GetCancelUp(){
		if(MergeInput.GetInputUp(1)){
			return true;
		}
		return false;
	}
		

	
	private Vector2 GetRawMoveVector(){
		Vector2 move = Vector2.zero;
		move.x = Input.GetAxisRaw("Horizontal");
		move.y = Input.GetAxisRaw("Vertical");
		
		// A joystick value fills only an axis the Horizontal or Vertical input left at exactly
		// zero, so those axes take priority.
		if(Merge.Singleton<MSDK>.Instance.IsControllerConnected()){
			if(move.x == 0.0f) move.x = Merge.Singleton<MSDK>.Instance.GetController(0).controllerJoystickX;
			if(move.y == 0.0f) move.y = Merge.Singleton<MSDK>.Instance.GetController(0).controllerJoystickY;
		}
		
		return move;
	}
	
	// controller set event callback -----------------------------
	void SetCursorModeHand (int controllerNum) {
		cursorMode = CursorMode.Hand;
		
		// Looked up once and cached; a scene without a GameObject named ControllerNull throws
		// here.
		if ( !controllerNull ) {
			controllerNull = GameObject.Find("ControllerNull").transform;
		}
		// Reparenting lets the controller's transform aim the pointer, and zeroing the world
		// rotation lines the camera up at that moment, after which it turns with its parent.
		camRaycast.transform.parent = controllerNull;
		camRaycast.transform.eulerAngles = new Vector3(0f, 0f, 0f);
	}
	
	void ClearAll () {
		currentFocusedObject = null;
		currentSelectedObject = null;
		currentDraggedObject = null;
		currentPressedObject = null;
		
		// Clears the shared event data as well as the module's own fields. Clearing currentCanvas
		// also stops SetCursorPositionScale until something is focused again.
		eventSystem.SetSelectedGameObject(null);
		cursorEventData.pointerDrag = null;
		cursorEventData.dragging = false;
		cursorEventData.pointerPress = null;
		currentCanvas = null;
		
	}
	
	
    /// <summary>
    /// Finds the first instance of T component in the specified GameObject's
    /// hierarchy (i.e. try the GO first, then search its parents, etc.).
    /// </summary>
    public static T FindInHierarchy<T>(GameObject go) where T : Component
    {
        if (go == null) return null;

        var comp = go.GetComponent<T>();
        if (comp != null)
            return comp;

        var t = go.transform.parent;
        // comp is null on entry, so the loop walks up the parents until one has T or the root is
        // passed, returning null if none does.
        while (t != null && comp == null)
        {
            comp = t.gameObject.GetComponent<T>();
            t = t.parent;
        }
        return comp;
    }
	
}
