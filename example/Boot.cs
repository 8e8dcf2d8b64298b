// The start's boot scene: what the engine's boot scene file would hold, built in code. GameEntry
// then loads every other scene by name.
using System;
using UnityEngine;
using static Example.Build;

namespace Example
{
    public static class Boot
    {
        /// <summary>The boot scene's objects with their serialized fields, as the scene file holds them.</summary>
        public static void Create()
        {
            Make("NetworkLogin", null, typeof(NetworkLogin), typeof(NetworkServer), typeof(NetworkClient));
            Make("UnityAnalytics", null, typeof(UnityAnalyticsIntegration));
            Make("EnableControllers", null, typeof(TestAEnableControllers));
            DebugOverlay();
            ProfileAndInput();
            Cameras();

            GameObject fade = Make("FadeManager", null, typeof(FadeManager));
            GameObject quad = Make("FadeQuad", fade.transform, typeof(MeshRenderer));
            Set(fade.GetComponent<FadeManager>(), "m_fadeSpeed", 2.0f);
            Set(fade.GetComponent<FadeManager>(), "quad", quad.GetComponent<MeshRenderer>());

            GameObject shell = Make("GameSystemShell", null, typeof(GameSystemShell));
            Set(shell.GetComponent<GameSystemShell>(), "SystemPrefab", Engine.Asset(SystemPrefab));

            Make("KartManager", null, typeof(KartManager));
            GameObject quit = Make("QuitMenu", null, typeof(QuitMenu), typeof(FollowPlayerMenu));
            GameObject dialog = Make("QuitDialog", quit.transform);
            Set(quit.GetComponent<QuitMenu>(), "MenuObject", dialog);
            Set(quit.GetComponent<QuitMenu>(), "QuitText", Make("QuitText", dialog.transform, typeof(TextMesh)).GetComponent<TextMesh>());
            Set(quit.GetComponent<QuitMenu>(), "OpenDialogClip", Clip("OpenDialogClip"));
            Set(quit.GetComponent<QuitMenu>(), "CloseDialogClip", Clip("CloseDialogClip"));
            Set(quit.GetComponent<QuitMenu>(), "SelectOptionClip", Clip("SelectOptionClip"));

            GameObject entry = Make("GameEntry", null, typeof(GameEntry));
            GameObject room = Make("LoadingRoom", entry.transform, typeof(LoadingRoom));
            GameObject[] tips = { Make("Tip_Drive", room.transform), Make("Tip_Weapons", room.transform), Make("Tip_Boost", room.transform) };
            foreach (GameObject tip in tips) tip.AddComponent<TextMesh>().text = tip.name;
            Set(room.GetComponent<LoadingRoom>(), "LoadingTips", tips);
            room.SetActive(false);
            Set(entry.GetComponent<GameEntry>(), "LoadingRoom", room);
        }

        static void ProfileAndInput()
        {
            // The remapper wakes first: ProfileManager's Awake hands it the profile's remapped inputs.
            GameObject remapper = Make("InputRemapper", null, typeof(InputRemapper));
            Set(remapper.GetComponent<InputRemapper>(), "InputDataEntry", DefaultPad());
            Make("ProfileManager", null, typeof(ProfileManager));
            Make("GameTime", null, typeof(GameTime));
            Make("ForceFeedback", null, typeof(ForceFeedback));
        }

        /// <summary>The debug overlay: FPS and debug text, hidden until asked for.</summary>
        static void DebugOverlay()
        {
            GameObject debug = Make("GameDebug", null, typeof(GameDebug));
            GameObject plane = Make("DebugPlane", debug.transform);
            Set(debug.GetComponent<GameDebug>(), "m_debugPlane", plane);
            Set(debug.GetComponent<GameDebug>(), "m_fpsText", Make("FPS", plane.transform, typeof(TextMesh)).GetComponent<TextMesh>());
            Set(debug.GetComponent<GameDebug>(), "DebugText", new[] { Make("DebugText0", plane.transform, typeof(TextMesh)).GetComponent<TextMesh>(),
                Make("DebugText1", plane.transform, typeof(TextMesh)).GetComponent<TextMesh>() });
            Set(debug.GetComponent<GameDebug>(), "DetailedDebugText", Make("DetailedDebugText", plane.transform));
            Set(debug.GetComponent<GameDebug>(), "FrameDot", Make("FrameDot", plane.transform));
        }

        /// <summary>
        /// The default pad: buttons 0-3 are A, B, X, Y; the X axis steers (pushed right is negative steering); the 6th and 7th axes are
        /// the d-pad; button 6 is Select and 7 is Start.
        /// </summary>
        static Array DefaultPad()
        {
            Type dataType = typeof(InputRemapper).GetNestedType("InputData", System.Reflection.BindingFlags.NonPublic);
            Type padType = typeof(InputRemapper).GetNestedType("PadInput", System.Reflection.BindingFlags.NonPublic);
            Func<InputRemapper.JoypadInput, bool, Array> bindInverted = (input, inverted) =>
            {
                Array a = Array.CreateInstance(padType, 1);
                a.SetValue(Set(Set(Activator.CreateInstance(padType), "Input", input), "Inverted", inverted), 0);
                return a;
            };
            Func<InputRemapper.JoypadInput, Array> bind = input => bindInverted(input, false);
            object pad = Activator.CreateInstance(dataType);
            pad = Set(pad, "JoypadID", "Default");
            pad = Set(pad, "Acceleration", bind(InputRemapper.JoypadInput.joystick_button_0));
            pad = Set(pad, "Brake", bind(InputRemapper.JoypadInput.joystick_button_1));
            pad = Set(pad, "Weapon", bind(InputRemapper.JoypadInput.joystick_button_2));
            pad = Set(pad, "SpeedBoost", bind(InputRemapper.JoypadInput.joystick_button_3));
            pad = Set(pad, "Horn", bind(InputRemapper.JoypadInput.joystick_button_4));
            pad = Set(pad, "Steering", bindInverted(InputRemapper.JoypadInput.X_Axis, true));
            pad = Set(pad, "Button_A", bind(InputRemapper.JoypadInput.joystick_button_0));
            pad = Set(pad, "Button_B", bind(InputRemapper.JoypadInput.joystick_button_1));
            pad = Set(pad, "Button_X", bind(InputRemapper.JoypadInput.joystick_button_2));
            pad = Set(pad, "Button_Y", bind(InputRemapper.JoypadInput.joystick_button_3));
            pad = Set(pad, "DPad_Vertical", bind(InputRemapper.JoypadInput.Seventh_Axis));
            pad = Set(pad, "DPad_Horizontal", bind(InputRemapper.JoypadInput.Sixth_Axis));
            pad = Set(pad, "Select", bind(InputRemapper.JoypadInput.joystick_button_6));
            pad = Set(pad, "Start", bind(InputRemapper.JoypadInput.joystick_button_7));
            Array entries = Array.CreateInstance(dataType, 1);
            entries.SetValue(pad, 0);
            return entries;
        }

        /// <summary>The camera rigs: Merge (the headset's two eyes), Cardboard, and the render-target rigs.</summary>
        static void Cameras()
        {
            GameObject manager = Make("CameraManager", null, typeof(CameraManager));
            GameCamera merge = Rig(manager.transform, "MergeRig", CameraManager.CameraType.Merge, "MergeCameraLeft", "MergeCameraRight");
            merge.gameObject.AddComponent<Merge.MergeCameraController>();
            SystemParts.Eyes(merge);
            Pointer(merge);
            GameCamera cardboard = Rig(manager.transform, "CardboardRig", CameraManager.CameraType.Cardboard, "CardboardLeft", "CardboardRight");
            cardboard.gameObject.AddComponent<Cardboard>();
            Pointer(cardboard);
            GameCamera credits = Rig(manager.transform, "CreditsCamera", CameraManager.CameraType.Credits);
            GameCamera replay = Rig(manager.transform, "SwitchAbleCameras", CameraManager.CameraType.SwitchAbleCameras);
            credits.gameObject.SetActive(false);
            replay.gameObject.SetActive(false);
            Set(manager.GetComponent<CameraManager>(), "Cameras", new[] { merge, cardboard, credits, replay });
        }

        /// <summary>
        /// Each headset rig holds the pointer UI's parts, so the UI finds them by name whichever rig
        /// is on: the cursor sits in front of the raycast camera; with a controller the raycast
        /// camera moves under ControllerNull, which follows the controller.
        /// </summary>
        static void Pointer(GameCamera rig)
        {
            GameObject raycast = Make("CameraRaycast", rig.transform, typeof(Camera));
            raycast.tag = "MainCamera";
            Make("MergeCursor", raycast.transform, typeof(Animator));
            Make("ControllerNull", rig.transform, typeof(MatchControllerOrientation)).GetComponent<MatchControllerOrientation>().targetTransform = rig.transform;
        }

        /// <summary>A rig with its eye cameras (or one camera on the rig itself), listener and fade point.</summary>
        static GameCamera Rig(Transform parent, string name, CameraManager.CameraType type, params string[] eyes)
        {
            GameObject rig = Make(name, parent, typeof(GameCamera), typeof(AudioListener), typeof(AudioLowPassFilter));
            rig.GetComponent<AudioLowPassFilter>().enabled = false;
            GameCamera camera = rig.GetComponent<GameCamera>();
            camera.Type = type;
            camera.FadeAttachObject = Make("FadeAttach", rig.transform);
            if (eyes.Length == 0)
            {
                Camera own = rig.AddComponent<Camera>();
                own.targetTexture = new RenderTexture(512, 512, 16);
                camera.m_cameraArray = new[] { own };
            }
            else
            {
                camera.m_cameraArray = Array.ConvertAll(eyes, eye => Make(eye, rig.transform, typeof(Camera)).GetComponent<Camera>());
            }
            return camera;
        }

        /// <summary>The GameSystem prefab that GameSystemShell instantiates, with the parts its fields name.</summary>
        static GameSystem SystemPrefab()
        {
            GameObject root = Make("GameSystem", null, typeof(GameSystem));
            GameSystem system = root.GetComponent<GameSystem>();
            GameObject sdk = Make("MergeSDK", root.transform, typeof(Merge.MSDK));
            Set(system, "MergeSDKRoot", sdk);
            Set(system, "TrackListingObj", Make("TrackList", root.transform, typeof(TrackList)).GetComponent<TrackList>());
            Set(system, "StringTableObject", Make("StringTable", root.transform, typeof(StringTable)).GetComponent<StringTable>());
            Set(system, "ChampionshipObj", Make("ChampionshipMode", root.transform, typeof(ChampionshipMode)).GetComponent<ChampionshipMode>());
            Set(system, "PosChooser", Make("PositionChooser", root.transform, typeof(PositionChooser)).GetComponent<PositionChooser>());

            HornCustomisation horns = Make("HornCustomisation", root.transform, typeof(HornCustomisation)).GetComponent<HornCustomisation>();
            string[] hornNames = { "Parp", "Beep", "Toot", "Honk", "Klaxon", "Trumpet" };
            horns.HornDataDescription = new HornCustomisation.HornData[hornNames.Length];
            for (int i = 0; i < hornNames.Length; ++i)
            {
                horns.HornDataDescription[i].HornSFX = Clip("Horn_" + hornNames[i]);
                horns.HornDataDescription[i].HornName = hornNames[i];
                horns.HornDataDescription[i].AvailableToPlayer = true;
            }
            Set(system, "HornCustomData", horns);

            GameObject puff = Make("PuffParticles", root.transform, typeof(PuffParticles));
            Set(puff.GetComponent<PuffParticles>(), "AppearParticles", Make("AppearParticles", puff.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>());
            Set(system, "PuffParticleSystem", puff.GetComponent<PuffParticles>());

            system.FTUERoot = Tutorial(root.transform);
            Set(system, "LevelMusic", new[] { Clip("LevelMusic_0", 120f), Clip("LevelMusic_1", 120f), Clip("LevelMusic_2", 120f) });
            system.RaceFanfareClip = Clip("RaceFanfare", 3f);
            system.ChampionshipFanfareClip = Clip("ChampionshipFanfare", 3f);
            return system;
        }

        /// <summary>The tutorial, off until the front end turns it on, with its voice clips named for the subtitles.</summary>
        static FTUE Tutorial(Transform parent)
        {
            FTUE ftue = Make("FTUE", parent, typeof(FTUE)).GetComponent<FTUE>();
            ftue.enabled = false;
            Set(ftue, "PromptAudio", new[] { Clip("PromptAudio_0", 3f), Clip("PromptAudio_1", 3f) });
            foreach (string clip in new[] { "WelcomeFullGameAudio", "EndPractice1Audio", "EndPractice2Audio_1", "EndPractice2Audio_2",
                "Practice1_Audio", "Practice2_Audio", "Practice3_Audio", "Practice4_Audio" })
                Set(ftue, clip, Clip(clip, 3f));
            ftue.StartYourEngines = Clip("StartYourEngines", 2f);
            ftue.Weapons_Audio = new[] { Clip("Weapons_Audio_0", 3f), Clip("Weapons_Audio_1", 3f), Clip("Weapons_Audio_2", 3f) };
            ftue.Practice_Success = Clip("Practice_Success");
            ftue.Practice_Fail = Clip("Practice_Fail");
            Set(ftue, "FTUETargets", Engine.Asset(Balloons.Targets));
            return ftue;
        }

        // ----- what the player's host hands the game -----

        /// <summary>The launcher hands the game its launch link through SendMessage to MSDK.</summary>
        public static void OpenLink(string url)
        {
            Merge.MSDK.Instance.gameObject.SendMessage("OpenedWithURL", url);
        }

        /// <summary>
        /// A phone with a compass that reads the heading (degrees), as the device has it before the
        /// game starts; such a phone has a gyroscope too.
        /// </summary>
        public static void Compass(float heading)
        {
            SystemInfo.supportsLocationService = SystemInfo.supportsGyroscope = true;
            Input.compass.magneticHeading = heading;
        }

        /// <summary>
        /// Turns the head: the headset's orientation tracker reads the turn, and the game's camera
        /// controller turns the view from it (the tracker's axes run the other way round); the
        /// phone's motion sensors read it too, for Cardboard.
        /// </summary>
        public static void Look(float yaw, float pitch)
        {
            Merge.MergeCom.HeadOrientation = Quaternion.Euler(-pitch, -yaw, 0);
            Input.gyro.attitude = Quaternion.Euler(pitch, yaw, 0);
        }

        /// <summary>"merge connect", "merge button NAME [hold|release]", "merge stick X Y".</summary>
        public static void Controller(string[] w)
        {
            switch (w[1])
            {
                case "connect":
                    Merge.MergeCom.Connect(0);
                    break;
                case "button":
                    Program.Hold(w.Length > 3 ? w[3] : "press", held => Merge.MergeCom.SetButton(0, w[2], held));
                    break;
                case "stick":
                    Merge.MergeCom.SetJoystick(0, Program.Number(w[2]), Program.Number(w[3]));
                    break;
            }
        }
    }
}
