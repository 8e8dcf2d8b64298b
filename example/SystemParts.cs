// The start's pieces around the game: the eye effects on the headset rig, the controller's state
// icons in the front end, the moving scenery and ambient sound of the track scene, as their scene
// files would hold them. The "system" input line prints what they show.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// Builds the rig, front-end and track pieces that Print later reads back as "[system]" lines.
    /// Many private fields are set or read by string name, so those names must match their
    /// components.
    /// </summary>
    public static class SystemParts
    {
        /// <summary>The eye post effect on each of the Merge rig's eye cameras, with its default coefficients and its shader.</summary>
        public static void Eyes(GameCamera merge)
        {
            // The eye effect type is looked up by its full name in the assembly that holds
            // GameSystem, not referenced directly.
            Type eye = typeof(GameSystem).Assembly.GetType("UnityStandardAssets.ImageEffects.MergeVREye");
            // Each eye camera gets its own effect component, with the shader found by name.
            // Coefficients later reads that component's mergeVREyeMaterial.
            foreach (Camera camera in merge.m_cameraArray) Set(camera.gameObject.AddComponent(eye), "mergeVREyeShader", Shader.Find("MergeVR/MergeVREye"));
        }

        /// <summary>
        /// Beside the tablet: the controller's state icons (connection by animation, calibration by the
        /// indicator's colour, rolled by the yaw of the boot scene's MatchControllerOrientation).
        /// </summary>
        public static void FrontEnd(Transform scenery)
        {
            // The Animator sits beside ControllerStateIcons because Print reads its "state"
            // parameter.
            GameObject icons = Make("ControllerStateIcons", scenery, new Vector3(-0.3f, -0.4f, 0.8f), typeof(ControllerStateIcons), typeof(Animator));
            GameObject container = Make("Calibration-container", icons.transform);
            // This is the SpriteRenderer that Print's GetComponentInChildren reports as the
            // calibration colour.
            Make("Calibration-indicator", container.transform, typeof(SpriteRenderer));
        }

        /// <summary>
        /// The track's moving scenery and ambient sound: a windmill (Rotator), a bobbing buoy (Bob)
        /// and a floating ball, a tilt toy (AccelRotator), flags, a blimp on a spline loop, the
        /// track's render settings, the reflection probe camera, a spectator facing where the player
        /// looks, and birdsong at random times.
        /// </summary>
        public static void Track(Transform root)
        {
            // Print looks up "MovingScenery" by name and lists only its direct children.
            // RenderSettings is placed under root, so it is not in that list.
            Transform scenery = Make("MovingScenery", root).transform;
            Set(Make("Windmill", scenery, new Vector3(-60f, 10f, 160f), typeof(Rotator), typeof(MeshRenderer)).GetComponent<Rotator>(), "RotateSpeed", 30f);
            Make("Buoy", scenery, new Vector3(0f, 1f, 0f), typeof(Bob), typeof(MeshRenderer)).GetComponent<Bob>().axisSpeed = new Vector3(0f, 20f, 0f);
            Make("FloatingBall", scenery, new Vector3(60f, 3f, 0f), typeof(FloatingBall), typeof(MeshRenderer));
            Make("TiltToy", scenery, new Vector3(-100f, 1f, 0f), typeof(AccelRotator), typeof(MeshRenderer));
            // Two flags: i = 0 at z = -115 and i = 1 at z = -85. Each sets _WaveSpeed 20 on its
            // material, which Print reads back.
            for (int i = 0; i < 2; ++i)
            {
                GameObject flag = Make("Flag_" + i, scenery, new Vector3(-125f, 8f, -115f + 30f * i), typeof(FlagWave), typeof(MeshRenderer));
                flag.GetComponent<MeshRenderer>().material.SetFloat("_WaveSpeed", 20f);
            }

            ScenerySpline spline = Make("BlimpRoute", scenery, typeof(ScenerySpline)).GetComponent<ScenerySpline>();
            Vector3[] corners = { new Vector3(-150f, 40f, -50f), new Vector3(150f, 40f, -50f), new Vector3(150f, 40f, 50f), new Vector3(-150f, 40f, 50f) };
            // The points are named BlimpPoint_0 to BlimpPoint_3 by index. They are the corners of
            // a 300 by 100 rectangle at height 40.
            spline.waypointList.items = corners.Select((c, i) => Make("BlimpPoint_" + i, spline.transform, c).transform).ToArray();
            // The blimp starts on the first corner, where the route begins.
            Set(spline, "SceneryObject", Make("Blimp", scenery, corners[0], typeof(MeshRenderer)));
            Set(spline, "ObjectSpeed", 3f);
            Set(spline, "RotateWithDirection", true);

            GameRenderSettings render = Make("RenderSettings", root, typeof(GameRenderSettings)).GetComponent<GameRenderSettings>();
            Set(render, "Fog", true);
            // The fog is linear from 150 to 600. Print reads Unity's global RenderSettings, not
            // these fields.
            Set(render, "FogModeType", FogMode.Linear);
            Set(render, "LinearFogStart", 150f);
            Set(render, "LinearFogEnd", 600f);
            // Skybox must already exist under root. Track.Race calls Scenery before
            // SystemParts.Track, and that order is what lets Find succeed.
            Set(render, "SkyboxMaterial", root.Find("Skybox").GetComponent<MeshRenderer>().material);

            GameObject probe = Make("ReflectionProbeCamera", scenery, new Vector3(0f, 5f, 0f), typeof(Camera), typeof(CubeMapCamera));
            // The probe's Camera is left disabled, and CubeMapCamera gets an empty Cubemap.
            probe.GetComponent<Camera>().enabled = false;
            probe.GetComponent<CubeMapCamera>().cubemap = new Cubemap();

            // The spectator stands beside the start line and faces along the Merge rig's
            // transform. CameraManager.Instance must exist when the track is built.
            Make("Spectator", scenery, new Vector3(StartLineX, 0f, -130f), typeof(RotatePlayerTowardsForwardDirection), typeof(MeshRenderer))
                .GetComponent<RotatePlayerTowardsForwardDirection>().cameraController = CameraManager.Instance.GetCameraByType(CameraManager.CameraType.Merge).transform;

            GameObject birds = Make("Birdsong", scenery, new Vector3(0f, 10f, 150f), typeof(AudioSource), typeof(RandomAudioPlayer));
            birds.GetComponent<AudioSource>().clip = Clip("Birdsong", 2f);
            // Birdsong does not start on load; RandomAudioPlayer plays it. Gaps run 1 to 3 s and
            // pitch 0.8 to 1.2. Its RandomAudioPlayer also puts it in Print's audio list.
            birds.GetComponent<AudioSource>().playOnAwake = false;
            Set(birds.GetComponent<RandomAudioPlayer>(), "MinRandomTime", 1f);
            Set(birds.GetComponent<RandomAudioPlayer>(), "MaxRandomTime", 3f);
            Set(birds.GetComponent<RandomAudioPlayer>(), "MinRandomPitch", 0.8f);
            Set(birds.GetComponent<RandomAudioPlayer>(), "MaxRandomPitch", 1.2f);
        }

        /// <summary>
        /// Holds the same -125 as Track's StartLineX. The spectator lines up with the start line
        /// only while the two values agree.
        /// </summary>
        const float StartLineX = -125.0f;

        // ----- the "system" input line -----

        static string F(float v) { return v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture); }
        /// <summary>
        /// Each part goes through F(float), which keeps at most two decimals and drops trailing
        /// zeros: 1.5 prints "1.5", 2 prints "2" and 0.456 prints "0.46".
        /// </summary>
        static string F(Rect r) { return "x " + F(r.x) + " y " + F(r.y) + " w " + F(r.width) + " h " + F(r.height); }
        static string F(Vector3 v) { return "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")"; }

        /// <summary>What the headset, input, controller, sound, feedback and scenery pieces show now.</summary>
        public static void Print()
        {
            GameSystem system = GameSystem.Instance;
            CameraManager cameras = CameraManager.Instance;
            // Without GameSystem or CameraManager nothing prints at all.
            if (!system || !cameras) return;
            // defaultYaw is a non-public static field, so it is read by reflection with
            // GetValue(null).
            object heading = typeof(Merge.MergeCameraController).GetField("defaultYaw", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The compass heading and offset are added only where SystemInfo says a location
            // service is supported.
            Line("headset: kit " + system.SDKOverride + ", rig " + cameras.GetCurrentType()
                + ", head " + F(cameras.GetCurrentCamera().transform.localEulerAngles)
                + (SystemInfo.supportsLocationService ? ", compass heading taken " + heading + ", offset from initial " + F(Merge.MergeCameraController.offsetFromInitial) : ""));
            Camera[] eyes = cameras.GetCameraByType(CameraManager.CameraType.Merge).m_cameraArray;
            // Each eye prints its name, its pixel rect and, through Coefficients, its effect
            // material values, separated by "; ".
            Line("eyes: " + string.Join("; ", eyes.Select(e => e.name + " " + F(e.pixelRect) + Coefficients(e))));
            // Only controller 0 is read for calibration and battery.
            Merge.MergeController pad = Merge.MSDK.Instance.GetController(0);
            Line("input: pad found " + InputRemapper.Instance.ControllerFound() + ", headset controller " + system.MergeControllerConnected
                + " (connected " + Merge.MSDK.Instance.IsControllerConnected() + ", calibrated " + pad.calibrated + ", battery " + pad.cData.BatteryLevel + ")"
                + ", dual inputs " + system.UsingDibberDabbers + ", Acceleration " + InputRemapper.Instance.GetButton("Acceleration")
                + ", Steering " + F(InputRemapper.Instance.GetAxis("Steering")));
            Tablet tablet = UnityEngine.Object.FindObjectOfType<Tablet>();
            if (tablet)
                Line("tablet: " + (((GameObject)Get(tablet, "TabletMerge")).activeSelf ? "Merge screen" : "pad screen")
                    + ", clock " + ((UnityEngine.UI.Text)Get(tablet, "ClockText")).text + ", battery '" + ((UnityEngine.UI.Text)Get(tablet, "BatteryText")).text + "'");
            ControllerStateIcons icons = UnityEngine.Object.FindObjectOfType<ControllerStateIcons>();
            if (icons)
            {
                // The Animator's m_parameters field is cast to IDictionary and indexed by "state".
                object state = ((IDictionary)Get(icons.GetComponent<Animator>(), "m_parameters"))["state"];
                Line("controller icons: " + state + ", calibration " + icons.GetComponentInChildren<SpriteRenderer>().color);
            }
            if (GameDebug.Instance)
                Line("debug overlay: " + ((GameObject)Get(GameDebug.Instance, "m_debugPlane")).activeSelf + ", " + ((TextMesh)Get(GameDebug.Instance, "m_fpsText")).text);
            Line("listener volume " + F(AudioListener.volume) + ", profile music " + F(ProfileManager.Instance.MusicVolume) + ", effects " + F(ProfileManager.Instance.SFXVolume));
            // Only sources that carry GameMusic2D, GameMusic3D or RandomAudioPlayer are listed,
            // such as the track's Music source and Birdsong.
            foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>()
                .Where(s => s.GetComponent<GameMusic2D>() || s.GetComponent<GameMusic3D>() || s.GetComponent<RandomAudioPlayer>()))
            {
                Audio(source.name, source);
            }
            // Takes the first kart audio whose Player is human. With no human kart, the kart
            // sounds are skipped.
            VRKartaudio kart = UnityEngine.Object.FindObjectsOfType<VRKartaudio>().FirstOrDefault(k => k.GetComponent<Player>().GetPlayerType() == Player.PlayerType.Human);
            if (kart)
            {
                // Each named AudioSource field is read from the kart audio and printed by Audio.
                foreach (string field in new[] { "IdleAudio", "EngineAudio", "SkidAudio", "EngineOffroadAudio", "BoostAudioSource" })
                    Audio("player kart " + field, (AudioSource)Get(kart, field));
            }
            if (ForceFeedback.Instance) Line("force feedback: " + ForceFeedback.Instance.GetFeedbackType());
            GameObject scenery = GameObject.Find("MovingScenery");
            if (scenery)
            {
                // Iterating a Transform visits only its direct children, so nested parts such as
                // BlimpPoint_0 are not listed.
                foreach (Transform piece in scenery.transform)
                    Line("scenery " + piece.name + " at " + F(piece.position) + " turned " + F(piece.eulerAngles)
                        + (piece.GetComponent<FlagWave>() ? ", wave speed " + F(piece.GetComponent<Renderer>().material.GetFloat("_WaveSpeed")) : ""));
                // The fog line prints only when MovingScenery exists, that is, in a track scene.
                Line("render settings: fog " + RenderSettings.fog + " " + RenderSettings.fogMode + " " + F(RenderSettings.fogStartDistance) + "-" + F(RenderSettings.fogEndDistance));
            }
            Line("analytics: " + UnityEngine.Cloud.Analytics.UnityAnalytics.Events.Count + " event(s)");
        }

        static string Coefficients(Camera eye)
        {
            // The effect is matched by type name, in step with Eyes, which adds it without naming
            // the type.
            Component effect = eye.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == "MergeVREye");
            Material material = effect ? (Material)Get(effect, "mergeVREyeMaterial") : null;
            // With no effect or no material the result is empty, so that eye prints only its name
            // and rect.
            return material ? ", material distortion " + material.GetFloat("distortionCoefficient") + " cubic " + material.GetFloat("cubicDistortionValue") : "";
        }

        static void Audio(string name, AudioSource source)
        {
            // A source without a clip shows "none". Both playing state and volume are printed.
            Line("audio " + name + ": " + (source.clip ? source.clip.name : "none") + (source.isPlaying ? " playing" : " stopped")
                + " at volume " + F(source.volume) + ", pitch " + F(source.pitch));
        }

        /// <summary>
        /// Every system line goes to the console with the "[system] " prefix.
        /// </summary>
        static void Line(string text) { Console.WriteLine("[system] " + text); }
    }
}
