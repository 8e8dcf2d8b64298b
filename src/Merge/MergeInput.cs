/*
 * Turns touchscreen touches and the first controller's buttons into two numbered inputs, 0 and 1.
 * Callers query them through static methods, and no instance state is kept. GetInput, GetInputDown
 * and GetInputUp do the work. Each scans this frame's touches for a held, began or ended phase,
 * and maps touches right of the screen's middle to 0 and touches left of it to 1. Only when no
 * touch matched does it ask Singleton<MSDK> for the matching button on controller 0. The single
 * and double helpers combine those results with OR and AND, except GetDoubleInputUp, which reads
 * ended touches directly.
 */
using UnityEngine;

namespace Merge{
	public class MergeInput : MonoBehaviour {
		/// <summary>
		/// Input numbers as callers name them: 0 is a touch on the right half or "circle", 1 the
		/// left half or "Trigger2".
		/// </summary>
		public static class InputType { public const int Right = 0; public const int Left = 1; }
		public static class Actions { public const int A_BUTTON = 0; public const int UP = 1; }

		//-----------------------------
		// Use this for initialization
		void Start () {

		}
		
		// Update is called once per frame
		void Update () {

	
		}



		// STATIC FUNCTIONS ------------------------------------------------
		// ----------------------  DOUBLE INPUT ----------------------

		public static bool GetDoubleInputUpOld(){
			bool retVal = false;
			// True only when both inputs report a release in the same frame; each GetInputUp call
			// rescans the touches and, failing a touch, checks the controller on its own.
			if(GetInputUp(0) && GetInputUp(1)) retVal = true;
			return retVal;
		}

		/// <summary>
		/// Looks only at touches, so a controller button never makes this true. Example on a
		/// 1080-wide screen: touches ending this frame at x 200 and x 900 set left and right, so it
		/// returns true.
		/// </summary>
		public static bool GetDoubleInputUp(){
			bool retVal = false;
			
			float halfScreenWidth = Screen.width*.5f;
			bool isTouchingLeft = false;
			bool isTouchingRight = false;
			// Touches
			for ( int i = 0; i < Input.touchCount; i++ ) {
				// Check if a finger is up
				if ( Input.GetTouch(i).phase == TouchPhase.Ended ) {
					Touch t = Input.GetTouch(i);
					Vector2 touchPos = t.position;		
					// A touch exactly on the midline (x 540 of 1080) satisfies neither test and
					// counts for no side; the same holds in the three single-input methods below.
					if(touchPos.x > halfScreenWidth){
						isTouchingRight = true;
					}
					if(touchPos.x < halfScreenWidth){
						isTouchingLeft = true;
					}
				}
			}
			
			if(isTouchingLeft && isTouchingRight) retVal = true;
			return retVal;
		}

		public static bool GetDoubleInputDown(){
			bool retVal = false;
			// Both presses must begin in the same frame; a second finger landing one frame later
			// gives false.
			if(GetInputDown(0) && GetInputDown(1)) retVal = true;
			return retVal;
		}

		public static bool GetDoubleInput(){
			bool retVal = false;
			// Can be true with a finger on one half and the controller button standing in for the
			// other side.
			if(GetInput(0) && GetInput(1)) retVal = true;
			return retVal;
		}

		public static bool GetSingleInput(){
			bool retVal = false;
			// Either side counts; GetInput(1) is evaluated only when input 0 is false.
			if(GetInput(0) || GetInput(1)) retVal = true;
			return retVal;
		}

		public static bool GetSingleInputDown(){
			bool retVal = false;
			if(GetInputDown(0) || GetInputDown(1)) retVal = true;
			return retVal;
		}

		public static bool GetSingleInputUp(){
			bool retVal = false;
			if(GetInputUp(0) || GetInputUp(1)) retVal = true;
			return retVal;
		}	
		
		// ----------------------  LEFT/RIGHT SINGLE INPUT ----------------------
		
		public static bool GetInput(int button){
			bool retVal = false;		

			// Began, Moved and Stationary all count as held, while Ended and Canceled do not. Any
			// button value other than 0 or 1 matches nothing and returns false.
			float halfScreenWidth = Screen.width*.5f;
			// Touches
			for ( int i = 0; i < Input.touchCount; i++ ) {
				// Check if a finger is down
				if ( Input.GetTouch(i).phase == TouchPhase.Began || Input.GetTouch(i).phase == TouchPhase.Moved || Input.GetTouch(i).phase == TouchPhase.Stationary ) {

					Touch t = Input.GetTouch(i);
					Vector2 touchPos = t.position;
					
					// The break ends the scan at the first held touch on the requested half;
					// touches on the other half are passed over.
					if(touchPos.x > halfScreenWidth && button == 0){
						retVal = true;
						break;
					}
					
					if(touchPos.x < halfScreenWidth && button == 1){
						retVal = true;
						break;
					}
				}
			}
			
			// controller
			if ( retVal == false ) {
				// The controller is only a fallback, read when no touch matched and a controller
				// is reported connected.
				if ( Singleton<MSDK>.Instance.IsControllerConnected() ) {
					if ( button == 0 && Singleton<MSDK>.Instance.GetController(0).GetButton("circle") ) {
						retVal = true;
					}
					else if ( button == 1 && Singleton<MSDK>.Instance.GetController(0).GetButton("Trigger2") ) {
						retVal = true;
					}
				}
			}
			
			return retVal;
		}

		public static bool GetInputDown(int button){
			bool retVal = false;
			
			// Same scan as GetInput but only TouchPhase.Began, so it is true just in the frame a
			// finger lands; the controller side uses GetButtonDown for the same edge.
			float halfScreenWidth = Screen.width*.5f;
			// Touches
			for ( int i = 0; i < Input.touchCount; i++ ) {
				// Check if a finger is down
				if ( Input.GetTouch(i).phase == TouchPhase.Began ) {
					Touch t = Input.GetTouch(i);
					Vector2 touchPos = t.position;
					
					if(touchPos.x > halfScreenWidth && button == 0){
						retVal = true;					
						break;
					}
					
					if(touchPos.x < halfScreenWidth && button == 1){
						retVal = true;
						break;
					}
				}
			}
			
			// controller
			if ( retVal == false ) {
				if ( Singleton<MSDK>.Instance.IsControllerConnected() ) {
					if ( button == 0 && Singleton<MSDK>.Instance.GetController(0).GetButtonDown("circle") ) {
						retVal = true;
					}
					else if ( button == 1 && Singleton<MSDK>.Instance.GetController(0).GetButtonDown("Trigger2") ) {
						retVal = true;
					}
				}
			}
			
			return retVal;
		}

		public static bool GetInputUp(int button){
			bool retVal = false;
			
			// Mirrors GetInputDown with TouchPhase.Ended and GetButtonUp, so a release is reported
			// only in the frame it happens.
			float halfScreenWidth = Screen.width*.5f;
			// Touches
			for ( int i = 0; i < Input.touchCount; i++ ) {
				// Check if a finger is up
				if ( Input.GetTouch(i).phase == TouchPhase.Ended ) {
					Touch t = Input.GetTouch(i);
					Vector2 touchPos = t.position;
					if(touchPos.x > halfScreenWidth && button == 0){
						retVal = true;
						break;
					}
					
					if(touchPos.x < halfScreenWidth && button == 1){
						retVal = true;
						break;
					}
				}
			}
			
			// controller
			if ( retVal == false ) {
				if ( Singleton<MSDK>.Instance.IsControllerConnected() ) {
					if ( button == 0 && Singleton<MSDK>.Instance.GetController(0).GetButtonUp("Circle") ) {
						retVal = true;
					}
					else if ( button == 1 && Singleton<MSDK>.Instance.GetController(0).GetButtonUp("Trigger2") ) {
						retVal = true;
					}
				}
			}
			
			return retVal;
		}	
	}
}
