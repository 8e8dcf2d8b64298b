using System;
using System.Linq;
using Merge;
using UnityEngine;
using UnityEngine.Cloud.Analytics;
using Xunit;

/// <summary>
/// Around the game: the headset kit and view, input, the controller's state, music and sound, force
/// feedback, moving scenery and analytics, each through the game's own code as the start joins it.
/// </summary>
public class SystemTests : GameTest
{
    /// <summary>The stand-in tracker is static: each test starts with the head level and ahead.</summary>

    static void Frames(int n) { Example.Program.Frames(n); }
    static object Field(object target, string name) { return Example.Build.Get(target, name); }
    static GameCamera MergeRig { get { return CameraManager.Instance.GetCameraByType(CameraManager.CameraType.Merge); } }

    void BootToSplash()
    {
        Boot();
        RunUntil(() => Application.loadedLevelName == "Splash" && !GameEntry.Instance.IsLoading());
    }

    void BootToFrontEnd()
    {
        BootToSplash();
        GameSystem.Instance.SDKOverride = GameSystem.SDKType.Merge;
        GameEntry.Instance.LoadFEM();
        RunUntil(() => Application.loadedLevelName == "FEMMain" && GameEntry.Instance.FinishedLoading() && !GameEntry.Instance.IsLoading());
    }

    void BootStraightToGreenCanyon()
    {
        BootToSplash();
        GameSystem.Instance.SDKOverride = GameSystem.SDKType.Merge;
        GameEntry.Instance.SetTrackToLoad(GameSystem.Instance.GetTrackListing().GetTrackByString("Green Canyon"));
        GameEntry.Instance.LoadGame();
        RunUntil(() => Gameplay.Instance && GameEntry.Instance.FinishedLoading() && !GameEntry.Instance.IsLoading());
    }

    /// <summary>
    /// The gaze picks the Merge kit in the splash; the tracker's turn turns the rig, and key R
    /// recentres it (or asks Cardboard to recentre when that kit is in use).
    /// </summary>
    [Fact]
    public void GazingAtAKitPicksItAndTheHeadTurnsTheView()
    {
        BootToSplash();
        Line("look", "25", "0");
        RunUntil(() => GameSystem.Instance.SDKOverride != GameSystem.SDKType.None, 400);
        Assert.Equal(GameSystem.SDKType.Merge, GameSystem.Instance.SDKOverride);
        Frames(1);
        Assert.Equal(CameraManager.CameraType.Merge, CameraManager.Instance.GetCurrentType());

        Line("look", "30", "10");
        Frames(1);
        Assert.Equal(30f, MergeRig.transform.localEulerAngles.y, 2);
        Assert.Equal(10f, MergeRig.transform.localEulerAngles.x, 2);

        Line("key", "R");
        Frames(1);
        Assert.Equal(0f, Math.Abs(Math.IEEERemainder(MergeRig.transform.localEulerAngles.y, 360.0)), 2);
        Line("look", "40", "10");
        Frames(1);
        Assert.Equal(10f, MergeRig.transform.localEulerAngles.y, 2);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The gaze picks Cardboard: the front end's pointer UI finds its parts on that rig, the phone's
    /// sensors turn it and key R recentres it; a sign and a track chosen by gaze start a race
    /// that the race-start event reports without Merge.
    /// </summary>
    [Fact]
    public void GazingAtCardboardPicksItAndItsViewReachesARace()
    {
        UnityAnalytics.Events.Clear();
        TutorialDone();
        Boot();
        Run("wait 60", "look -25 0", "wait 1100");
        Transform rig = CameraManager.Instance.GetCurrentCamera().transform;
        Assert.Equal(CameraManager.CameraType.Cardboard, CameraManager.Instance.GetCurrentType());

        Run("look 30 10", "wait 1");
        Assert.Equal(30f, rig.localEulerAngles.y, 2);
        Assert.Equal(10f, rig.localEulerAngles.x, 2);
        Run("key R", "look 80 0", "wait 40");
        Assert.Equal(50f, rig.localEulerAngles.y, 2);
        Run("look 0 0", "key R", "look 80 0", "wait 40");
        PressAUntilTheRaceStarts();
        Assert.Equal(0, Assert.Single(UnityAnalytics.Events).Value["usingMerge"]);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The eyes stand side by side about the screen's middle, 52.75 mm wide at the display's
    /// density; each frame the eye effect hands its material its coefficients (the distortion
    /// doubled), the tuning oscillator's from the next frame.
    /// </summary>
    [Fact]
    public void TheEyesSitSideBySideAndKeepTheirCoefficients()
    {
        Boot();
        Camera left = MergeRig.m_cameraArray[0], right = MergeRig.m_cameraArray[1];
        float width = 52.75f * 0.03937f * 227f, divider = 2.25f * 0.03937f * 227f;
        Assert.Equal(width, left.pixelRect.width, 2);
        Assert.Equal(Screen.width / 2f - divider - width, left.pixelRect.x, 2);
        Assert.Equal(Screen.width / 2f + divider, right.pixelRect.x, 2);
        Assert.Equal(left.pixelRect.y, right.pixelRect.y);

        Component[] eyes = { left.GetComponents<Component>().First(c => c.GetType().Name == "MergeVREye"), right.GetComponents<Component>().First(c => c.GetType().Name == "MergeVREye") };
        Func<Component, string, float> handed = (eye, name) => ((Material)Field(eye, "mergeVREyeMaterial")).GetFloat(name);
        Frames(1);
        Assert.All(eyes, eye => Assert.Equal(0.15565f, handed(eye, "distortionCoefficient"), 5));
        Assert.All(eyes, eye => Assert.Equal(0.13f, handed(eye, "cubicDistortionValue")));

        AmountOscillator oscillator = new GameObject("Oscillator").AddComponent<AmountOscillator>();
        oscillator.eye1 = left.gameObject;
        oscillator.eye2 = right.gameObject;
        oscillator.theSign = new GameObject("Sign").AddComponent<UnityEngine.UI.Text>();
        oscillator.pushUp();
        oscillator.pushUp();
        oscillator.pullDown();
        Frames(1);
        Assert.All(eyes, eye => Assert.Equal(0.02f, handed(eye, "distortionCoefficient"), 4));
        Assert.Equal(0.13f, handed(eyes[0], "cubicDistortionValue"));
    }

    /// <summary>
    /// A profile's remap replaces the defaults for its actions; an action it does not remap and
    /// the actions outside the nine keep the pad's defaults, the steering axis inverted.
    /// </summary>
    [Fact]
    public void PadActionsComeFromTheDefaultsOrTheProfile()
    {
        PlayerPrefs.SetString("Name", "Remapped");
        PlayerPrefs.SetString("InputName3", "joystick button 5");
        Boot();
        InputRemapper input = InputRemapper.Instance;

        Line("button", "joystick button 5", "hold");
        Line("button", "joystick button 0", "hold");
        Line("axis", "X Axis", "-0.5");
        Frames(1);
        Assert.True(input.GetButton("Acceleration"));
        Assert.False(input.GetButton("Brake"));
        Line("button", "joystick button 1", "hold");
        Frames(1);
        Assert.True(input.GetButton("Brake"));
        Assert.True(input.GetButton("Button A"));
        Assert.Equal(0.5f, input.GetAxis("Steering"));

        Line("button", "joystick button 5", "release");
        Frames(1);
        Assert.False(input.GetButton("Acceleration"));
        Assert.True(input.GetButton("Button A"));
    }

    /// <summary>
    /// With the Merge kit, the headset controller is read through the game's actions once MSDK
    /// reports it connected (a button before that presses nothing); its stick steers the kart one
    /// way and the other; a pad plugged in takes over from it.
    /// </summary>
    [Fact]
    public void TheHeadsetControllerIsReadOnceItIsConnected()
    {
        BootStraightToGreenCanyon();
        RunUntil(() => Gameplay.Instance.RaceStarted());
        Line("merge", "button", "square", "hold");
        Frames(1);
        Assert.False(GameSystem.Instance.MergeControllerConnected);
        Assert.False(InputRemapper.Instance.GetButton("Acceleration"));

        Line("merge", "connect");
        Line("merge", "button", "square", "hold");
        Frames(120);
        Assert.True(GameSystem.Instance.MergeControllerConnected);
        Assert.True(InputRemapper.Instance.GetButton("Acceleration"));
        Assert.True(InputRemapper.Instance.GetButton("Button A"));
        Assert.False(InputRemapper.Instance.GetButton("Weapon"));
        Transform kart = Human().transform;
        float yaw = kart.eulerAngles.y;
        Line("merge", "stick", "0", "0.5");
        Frames(30);
        Assert.Equal(0.5f, InputRemapper.Instance.GetAxis("Steering"));
        Assert.True(Math.IEEERemainder(kart.eulerAngles.y - yaw, 360.0) < -5f);
        yaw = kart.eulerAngles.y;
        Line("merge", "stick", "0", "-0.5");
        Frames(30);
        Assert.True(Math.IEEERemainder(kart.eulerAngles.y - yaw, 360.0) > 5f);

        Line("joystick", "Pad");
        Frames(1);
        Assert.False(GameSystem.Instance.MergeControllerConnected);
        Assert.True(InputRemapper.Instance.ControllerFound());
        Assert.False(InputRemapper.Instance.GetButton("Acceleration"));
    }

    /// <summary>
    /// A touch on each half of the screen (or the controller's circle and Trigger2) is one input;
    /// both together are the dual input that counts as Button A. Letting go of one moves the menu.
    /// </summary>
    [Fact]
    public void TapsOnEitherHalfOrBothTogether()
    {
        Boot();
        Input.SetTouches(new Touch { position = new Vector2(1500f, 500f), phase = TouchPhase.Began });
        Assert.True(MergeInput.GetInput(MergeInput.InputType.Right));
        Assert.False(MergeInput.GetInput(MergeInput.InputType.Left));
        Assert.True(MergeInput.GetSingleInput());
        Assert.False(InputRemapper.Instance.GetButtonDown("Button A"));

        Input.SetTouches(new Touch { position = new Vector2(1500f, 500f), phase = TouchPhase.Stationary }, new Touch { position = new Vector2(300f, 500f), phase = TouchPhase.Began });
        Assert.True(MergeInput.GetDoubleInput());
        Assert.True(InputRemapper.Instance.GetButtonDown("Button A"));
        Input.SetTouches();

        Line("merge", "connect");
        Line("merge", "button", "Trigger2", "hold");
        Frames(1);
        Assert.True(MergeInput.GetInputDown(MergeInput.InputType.Left));
        Line("merge", "button", "circle", "hold");
        Frames(1);
        Assert.True(MergeInput.GetDoubleInput());
        Line("merge", "button", "Trigger2", "release");
        Frames(1);
        Assert.Equal(1f, InputRemapper.Instance.GetAxis("DPad Vertical"));
        Line("merge", "button", "circle", "release");
        Frames(1);
        Assert.Equal(-1f, InputRemapper.Instance.GetAxis("DPad Vertical"));
    }

    /// <summary>
    /// The walking player moves where the head faces at its speed (1.5 a second): the arrows, or
    /// the controller's stick once connected.
    /// </summary>
    [Fact]
    public void MergePlayerControllerWalksWhereTheHeadFaces()
    {
        BootToSplash();
        GameObject rig = MergeRig.gameObject;
        rig.AddComponent<CharacterController>();
        rig.AddComponent<MergePlayerController>();
        Line("look", "90", "0");
        Frames(1);
        Vector3 start = rig.transform.position;
        Line("key", "UpArrow", "hold");
        Frames(60);
        Line("key", "UpArrow", "release");
        Assert.Equal(1.5f, rig.transform.position.x - start.x, 1);
        Assert.Equal(0f, rig.transform.position.z - start.z, 1);

        Line("merge", "connect");
        Line("merge", "stick", "0", "-1");
        start = rig.transform.position;
        Frames(60);
        Assert.Equal(-1.5f, rig.transform.position.x - start.x, 1);
    }

    /// <summary>
    /// In the front end: the icons show connecting, then connected and calibrated once the
    /// controller is on; the tablet shows the clock and the controller's battery; the debug
    /// overlay stays hidden, counting the frame rate.
    /// </summary>
    [Fact]
    public void ControllerStateTabletAndDebugOverlayShowWhatTheyRead()
    {
        BootToFrontEnd();
        ControllerStateIcons icons = UnityEngine.Object.FindObjectOfType<ControllerStateIcons>();
        Tablet tablet = UnityEngine.Object.FindObjectOfType<Tablet>();
        Func<object> state = () => ((System.Collections.IDictionary)Field(icons.GetComponent<Animator>(), "m_parameters"))["state"];
        Frames(61);
        Assert.Equal("Controller-Connecting", state());
        Assert.Equal(Color.red, icons.GetComponentInChildren<SpriteRenderer>().color);
        Assert.Equal("", ((UnityEngine.UI.Text)Field(tablet, "BatteryText")).text);
        Assert.Equal(DateTime.Now.ToString("HH:mm"), ((UnityEngine.UI.Text)Field(tablet, "ClockText")).text);
        Assert.True(((GameObject)Field(tablet, "TabletMerge")).activeSelf);

        Line("merge", "connect");
        Frames(120);
        Assert.Equal("Controller-Connected", state());
        Assert.Equal(Color.green, icons.GetComponentInChildren<SpriteRenderer>().color);
        Assert.Equal("100%", ((UnityEngine.UI.Text)Field(tablet, "BatteryText")).text);
        Assert.Equal(1f, ((UnityEngine.UI.Image)Field(tablet, "BatteryLevel")).transform.localScale.x);

        Assert.False(((GameObject)Field(GameDebug.Instance, "m_debugPlane")).activeSelf);
        Assert.Equal("FPS: 60.00", ((TextMesh)Field(GameDebug.Instance, "m_fpsText")).text);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Level music: the first clip is random, then they follow in order and wrap. Music plays at
    /// 0.8 of the profile's volume, lower as the screen fades; the radio is turned down during the
    /// tutorial; random ambience is silent outside a race.
    /// </summary>
    [Fact]
    public void MusicFollowsItsOrderTheProfileAndTheFade()
    {
        BootToSplash();
        AudioSource source = new GameObject("LevelMusic").AddComponent<AudioSource>();
        GameSystem.Instance.SetupLevelMusic(source);
        AudioClip[] clips = (AudioClip[])Field(GameSystem.Instance, "LevelMusic");
        int first = Array.IndexOf(clips, source.clip);
        for (int i = 1; i <= 3; ++i)
        {
            GameSystem.Instance.SetupLevelMusic(source);
            Assert.Same(clips[(first + i) % clips.Length], source.clip);
        }

        GameMusic2D music = source.gameObject.AddComponent<GameMusic2D>();
        GameObject radio = new GameObject("Radio");
        AudioSource speaker = radio.AddComponent<AudioSource>();
        speaker.clip = source.clip;
        speaker.minDistance = 10f;
        radio.AddComponent<GameMusic3D>();
        radio.AddComponent<Radio>();
        AudioSource birds = new GameObject("Birds").AddComponent<AudioSource>();
        birds.clip = source.clip;
        birds.gameObject.AddComponent<RandomAudioPlayer>();
        ProfileManager.Instance.MusicVolume = 0.5f;
        ProfileManager.Instance.FTUE = 1;
        RunUntil(() => FadeManager.Instance.FinishedFading() && FadeManager.Instance.GetFadeAlpha() == 0f);
        Frames(1);
        Assert.Equal(0.4f, source.volume, 3);
        Assert.True(source.isPlaying);
        Assert.Equal(0.2f, speaker.volume, 3);
        Assert.Equal(5f, speaker.minDistance, 3);
        Assert.Equal(0f, birds.volume);

        FadeManager.Instance.FadeOut();
        RunUntil(() => FadeManager.Instance.FinishedFading());
        Frames(1);
        Assert.Equal(0f, source.volume);
        Assert.InRange(AudioListener.volume, 0f, 0.1f);
    }

    /// <summary>A preset drives the feedback for its time, then it stops; flipping TestNow fires the test pulse.</summary>
    [Fact]
    public void FeedbackPresetsLastTheirTime()
    {
        Boot();
        ForceFeedback.Instance.SetFeedback(ForceFeedback.FeedbackType.Offroad);
        Frames(10);
        Assert.Equal(ForceFeedback.FeedbackType.Offroad, ForceFeedback.Instance.GetFeedbackType());
        Frames(5);
        Assert.Equal(ForceFeedback.FeedbackType.None, ForceFeedback.Instance.GetFeedbackType());

        Example.Build.Set(ForceFeedback.Instance, "TestNow", true);
        Frames(30);
        Assert.Equal(ForceFeedback.FeedbackType.Test, ForceFeedback.Instance.GetFeedbackType());
        Frames(10);
        Assert.Equal(ForceFeedback.FeedbackType.None, ForceFeedback.Instance.GetFeedbackType());
    }

    /// <summary>
    /// In the track scene: the windmill turns, the buoy and ball bob, the blimp follows its loop
    /// facing its way, flags wave at their own speeds, the spectator faces where the player looks,
    /// the tilt toy turns with the device's tilt, the track's fog is set, and birdsong plays in the
    /// race at a random pitch.
    /// </summary>
    [Fact]
    public void TrackSceneryMovesOverFrames()
    {
        BootStraightToGreenCanyon();
        Transform scenery = GameObject.Find("MovingScenery").transform;
        Func<string, Transform> piece = name => scenery.Find(name);
        Quaternion windmill = piece("Windmill").rotation;
        float buoy = piece("Buoy").position.y, ball = piece("FloatingBall").position.y;
        Vector3 blimp = piece("Blimp").position;
        Line("tilt", "0", "0.1", "0");
        Line("look", "45", "0");
        Frames(20);
        Line("tilt", "0", "0", "0");

        Assert.NotEqual(windmill, piece("Windmill").rotation);
        Assert.NotEqual(buoy, piece("Buoy").position.y);
        Assert.NotEqual(ball, piece("FloatingBall").position.y);
        Assert.True((piece("Blimp").position - blimp).magnitude > 1f);
        Assert.Equal(20f, piece("TiltToy").localEulerAngles.y, 2);
        Assert.Equal(MergeRig.transform.eulerAngles.y, piece("Spectator").eulerAngles.y, 1);
        float[] waves = { piece("Flag_0").GetComponent<Renderer>().material.GetFloat("_WaveSpeed"), piece("Flag_1").GetComponent<Renderer>().material.GetFloat("_WaveSpeed") };
        Assert.All(waves, w => Assert.InRange(w, 10f, 30f));
        Assert.NotEqual(waves[0], waves[1]);
        Assert.True(RenderSettings.fog);
        Assert.Equal(FogMode.Linear, RenderSettings.fogMode);
        Assert.Equal(600f, RenderSettings.fogEndDistance);

        AudioSource birds = piece("Birdsong").GetComponent<AudioSource>();
        RunUntil(() => birds.isPlaying && birds.pitch != 1f, 400);
        Assert.InRange(birds.pitch, 0.8f, 1.2f);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>Analytics start with the boot scene; choosing a track sends the race's details.</summary>
    [Fact]
    public void ChoosingATrackSendsTheRaceStartEvent()
    {
        UnityAnalytics.Events.Clear();
        TutorialDone();
        BootToFrontEnd();
        Assert.Equal("YOUR_PROJECT_ID", UnityAnalytics.ProjectId);
        Line("look", "80", "0");
        Frames(40);
        for (int i = 0; i < 3 && UnityAnalytics.Events.Count == 0; ++i)
        {
            Line("button", "joystick button 0");
            Frames(10);
        }

        var sent = Assert.Single(UnityAnalytics.Events);
        Assert.Equal("extraData", sent.Key);
        Assert.Equal(1, sent.Value["usingMerge"]);
        Assert.Equal(0, sent.Value["trackIndex"]);
        Assert.Equal(0, sent.Value["inChampionship"]);
    }

}
