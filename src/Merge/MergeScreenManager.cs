using UnityEngine;

namespace Merge
{
    public static class MergeScreenManager
    {
        static Camera camLeft;
        static Camera camRight;
        static Camera camRaycast;

        static float viewportWidth;
        static float viewportHeight;
        static float viewportBottom;
        static float viewportDivider;
        static float viewportLeftXpos;
        static float viewportRightXpos;
        static float viewportYpos;

        static readonly float viewboxWidth = 52.75f;
        static readonly float viewboxHeight = 52.75f;
        static readonly float viewboxBottom = 4.68f;
        static readonly float viewboxDivider = 2.25f;
        static readonly float stylusToLensDistance = 19F;
        static readonly float screenBorder = 4f;

        static float lensPosition = 30f;
        static float displayPPI = 227f;

        static float displayPPIX = 227f;
        static float displayPPIY = 227f;

        public static TextMesh Debugger; //DEBUGER!

        public static void Initialize()
        {
            DisplayMetricsAndroid.DisplayMetricsAndroidSet();
            displayPPIX = GetDevicePixelDensityX();
            displayPPIY = GetDevicePixelDensityY();
            displayPPI = GetDevicePixelDensity();

            getCameras();
            SetViewPortResolutionAndPostion();
        }

        static void getCameras()
        {
            Camera[] allCameras = new Camera[0];
            allCameras = GameObject.FindObjectsOfType<Camera>();

            foreach (var camera in allCameras)
            {
                if (camera.name.Contains("MergeCameraLeft"))
                {
                    camLeft = camera;
                }

                if (camera.name.Contains("MergeCameraRight"))
                {
                    camRight = camera;
                }
            }
            camRaycast = GameObject.Find("CameraRaycast").GetComponent<Camera>();
        }

        static void SetViewPortResolutionAndPostion()
        {
            viewportWidth = ConvertToPixelsX(viewboxWidth);
            viewportHeight = ConvertToPixelsY(viewboxHeight);
            viewportBottom = ConvertToPixelsY(viewboxBottom) - ConvertToPixelsY(screenBorder);
            viewportDivider = ConvertToPixelsX(viewboxDivider);
            viewportYpos = viewportBottom;

            viewportLeftXpos = GetScreenWidth() / 2 - viewportDivider - viewportWidth;
            camLeft.pixelRect = new Rect(viewportLeftXpos, viewportYpos, viewportWidth, viewportHeight);

            viewportRightXpos = GetScreenWidth() / 2 + viewportDivider;
            camRight.pixelRect = new Rect(viewportRightXpos, viewportYpos, viewportWidth, viewportHeight);
            
            if(Debugger != null)
                Debugger.text += "\nvr res " + viewportWidth + " x " + viewportHeight; //Debugger
        }

        static void SetViewPortResolutionAndPostionDesktop()
        {
            viewportHeight = GetScreenHeight();
            viewportWidth = GetScreenWidth() / 2;

            camLeft.pixelRect = new Rect(0, 0, viewportWidth, viewportHeight);
            camRight.pixelRect = new Rect(GetScreenWidth() / 2, 0, viewportWidth, viewportHeight);
            camRaycast.pixelRect = new Rect(0, 0, viewportWidth * 2, viewportHeight);
        }

        public static void CheckLensPositions()
        {
            #if !UNITY_EDITOR && UNITY_ANDROID
                GetTouchesForLensPosition();
            #endif
        }

        static void GetTouchesForLensPosition()
        {
            // Track all touches. Iterate over each of them.
            for (int i = 0; i < Input.touchCount; i++)
            {
                CalculateLensPosition(Input.GetTouch(i).position);
            }
        }

        static void CalculateLensPosition(Vector2 touchPoint)
        {
            //Find abs difference between center and touch
            float absOffset = Mathf.Abs(touchPoint.x - GetScreenWidth() / 2);
            float direction = 1.0f;

            if (touchPoint.x < GetScreenWidth() / 2)
            {
                direction = -1.0f;
            }
            if (touchPoint.x > GetScreenWidth() / 2)
            {
                direction = 1.0f;
            }

            //Convert that to mm from pixels
            lensPosition = (ConvertToMilimeters(absOffset) + stylusToLensDistance) * direction;

            //Reposition Cameras
            ModifyCameraPosition(lensPosition);

            if(Debugger != null) Debugger.text += "\n" + lensPosition; //Debugger
        }

        static void ModifyCameraPosition(float offset)
        {
            if (offset < 0)
            {
                camLeft.transform.localPosition = new Vector3(offset / 100f, Camera.main.transform.position.y, Camera.main.transform.position.z);
            }
            if (offset > 0)
            {
                camRight.transform.localPosition = new Vector3(offset / 100f, Camera.main.transform.position.y, Camera.main.transform.position.z);
            }
        }

        static float ConvertToPixelsX(float mm)
        {
            //https://pixelcalculator.com/
            //https://sciencing.com/convert-millimeters-pixels-8657272.html

            float pixelsperinch = mm * 0.03937f; //mm to inches

            float pixels = pixelsperinch * displayPPIX; //inches to pixels
            return pixels;
        }

        static float ConvertToPixelsY(float mm)
        {
            //https://pixelcalculator.com/
            //https://sciencing.com/convert-millimeters-pixels-8657272.html

            float pixelsperinch = mm * 0.03937f; //mm to inches

            float pixels = pixelsperinch * displayPPIY; //inches to pixels
            return pixels;
        }

        static float ConvertToMilimeters(float pixels)
        {
            float inchesOfDevice = pixels / displayPPI;

            float milimetersperinch = inchesOfDevice * 25.4f;
            //https://pixelcalculator.com/
            //https://sciencing.com/convert-millimeters-pixels-8657272.html
            return milimetersperinch;
        }

        static float GetDevicePixelDensity()
        {
            return DisplayMetricsAndroid.DensityDPI;
        }

        static float GetDevicePixelDensityX()
        {
            return DisplayMetricsAndroid.XDPI;
        }

        static float GetDevicePixelDensityY()
        {
            return DisplayMetricsAndroid.YDPI;
        }

        static float GetScreenWidth()
        {
            return DisplayMetricsAndroid.WidthPixels;
        }

        static float GetScreenHeight()
        {
            return DisplayMetricsAndroid.HeightPixels;
        }
    }
}
