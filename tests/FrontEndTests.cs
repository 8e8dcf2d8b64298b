using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Example.Build;

/// <summary>
/// The front end (FEMManager) driven as a person drives it: gaze at an option, then the pad as
/// InputRemapper maps it (7th axis up/down, 6th left/right, button 0 A, button 1 B, button 2 X).
/// The profile starts with the tutorial done, so every option is open.
/// </summary>
public class FrontEndTests : GameTest
{
    static FEMManager Fem { get { return FEMManager.Instance; } }
    static ProfileManager Profile { get { return ProfileManager.Instance; } }

    /// <summary>Boots on a saved profile with the tutorial done and loads the front end.</summary>
    void BootToFrontEnd()
    {
        if (!PlayerPrefs.HasKey("Name"))
        {
            PlayerPrefs.SetString("Name", "Player");
            PlayerPrefs.SetInt("FTUE", 0);
            PlayerPrefs.SetFloat("Version", 0.1f);
            PlayerPrefs.SetFloat("MusicVolume", 0.5f);
            PlayerPrefs.SetFloat("SFXVolume", 1.0f);
            PlayerPrefs.SetInt("Speed", (int)ProfileManager.PlayerSpeed.Fast);
            PlayerPrefs.SetInt("NumLaps", 3);
        }
        Line("look", "0", "0");
        Boot();
        RunUntil(() => Application.loadedLevelName == "Splash" && !GameEntry.Instance.IsLoading());
        GameEntry.Instance.LoadFEM();
        RunUntil(() => GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Frontend && Fem && !(bool)Get(Fem, "m_waitForStart"));
    }

    static void Pad(string axis, int value) { Line("axis", axis, value.ToString()); Line("wait", "2"); Line("axis", axis, "0"); Line("wait", "2"); }
    static void Down() { Pad("7th Axis", -1); }
    static void Up() { Pad("7th Axis", 1); }
    static void Right() { Pad("6th Axis", 1); }
    static void Left() { Pad("6th Axis", -1); }
    static void Press(int button) { Line("button", "joystick button " + button); Line("wait", "3"); }

    /// <summary>Gazes at a point (yaw, pitch), holds the right touch, turns the gaze to another and lets go.</summary>
    static void Drag(string yaw, string pitch, string toYaw, string toPitch)
    {
        Line("look", yaw, pitch);
        Line("wait", "3");
        Line("touch", "right", "hold");
        Line("wait", "2");
        Line("look", toYaw, toPitch);
        Line("wait", "3");
        Line("touch", "right", "release");
    }

    static List<TextMesh> Rows { get { return (List<TextMesh>)Get(Fem, "m_menuTextOptions"); } }
    static string[] Menu { get { return Rows.Select(r => r.text).ToArray(); } }
    static int Cursor { get { return (int)Get(Fem, "m_flashOptionIndex"); } }

    /// <summary>Looks at an option (by yaw, as the start lays them out) until its menu has opened.</summary>
    void Open(FEMManager.FEMOption option, float yaw)
    {
        Line("look", yaw.ToString(System.Globalization.CultureInfo.InvariantCulture), "0");
        RunUntil(() => Fem.CurrentOption == option, 120);
        Line("wait", "40");
    }

    /// <summary>
    /// Race opens the environment page (from Environments.xml), the chosen environment lists its
    /// tracks (from Tracks.xml), B goes back; the championship prompt leads to the trophy list,
    /// whose rows stay whole.
    /// </summary>
    [Fact]
    public void MenusLeadToTracksByEnvironmentAndToTheTrophies()
    {
        BootToFrontEnd();

        Open(FEMManager.FEMOption.Race, 80f);
        Assert.Equal("Quick Race", Menu[1]);
        Press(0);
        Assert.Equal(FEMManager.FEMOption.EnvSelect, Fem.CurrentOption);
        Assert.Equal(new[] { "Choose environment", "> Canyon <", "Coast", "City" }, Menu);

        Down();
        Down();
        Press(0);
        Assert.Equal(FEMManager.FEMOption.TrackSelect, Fem.CurrentOption);
        Assert.Equal(new[] { "Choose track", "> Night City <", "City Loop", "City Sprint" }, Menu);

        Press(1);
        Assert.Equal(FEMManager.FEMOption.Race, Fem.CurrentOption);

        Open(FEMManager.FEMOption.Championship, -40f);
        Assert.Equal("Championship Mode", Menu[1]);
        Press(0);
        Line("wait", "2");
        Assert.Equal(FEMManager.FEMOption.TrophySelect, Fem.CurrentOption);
        Assert.Equal(new[] { "> Rookie Cup <", "Amateur Cup", "Pro Cup", "Random Cup" }, Menu);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The radio's rows set the music and effects volume, which the radio's music and the listener
    /// follow; the customise rows set speed and laps, wrapping at their ends.
    /// </summary>
    [Fact]
    public void OptionsSetVolumesSpeedAndLaps()
    {
        BootToFrontEnd();
        Open(FEMManager.FEMOption.Radio, 120f);
        Right();
        Down();
        Left();
        Left();
        Line("wait", "30");
        // The music and the listener follow the front end's fade-in, so they are read once it is done.
        RunUntil(() => FadeManager.Instance.FinishedFading(), 120);
        Assert.Equal(0.6f, Profile.MusicVolume, 3);
        Assert.Equal(0.8f, Profile.SFXVolume, 3);
        Assert.Equal(0.6f * 0.8f, Object.FindObjectOfType<Radio>().GetComponent<AudioSource>().volume, 2);
        Assert.Equal(0.8f, AudioListener.volume, 2);

        Open(FEMManager.FEMOption.Customise, -80f);
        Down();
        Right();
        Assert.Equal(ProfileManager.PlayerSpeed.Slow, Profile.Speed);
        Assert.Equal("SLOW", Menu[1]);
        Down();
        Right();
        Right();
        Right();
        Assert.Equal(1, Profile.NumLaps);
        Left();
        Assert.Equal(5, Profile.NumLaps);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The name is typed on the on-screen keyboard by gazing at keys: the first backspace clears
    /// the default name, a backspace on the empty name does nothing, and B keeps the typed name.
    /// </summary>
    [Fact]
    public void TheKeyboardTypesTheRacerName()
    {
        BootToFrontEnd();
        Open(FEMManager.FEMOption.Customise, -80f);
        Press(0);
        Line("look", "-78.09", "-1.91");         // the "k" key
        Line("wait", "10");

        Press(2);
        Assert.Equal("", Menu[0]);
        Press(2);
        Assert.Equal("", Menu[0]);
        Press(0);
        Press(0);
        Assert.Equal("kk", Menu[0]);
        Press(2);
        Assert.Equal("k", Menu[0]);

        Press(1);
        Assert.Equal("k", Profile.GetPlayerData(0).m_profileName);
        Assert.True(Rows[1].gameObject.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Every colour row down to Kart 2 is reached; right steps its palette colour, the swatch and
    /// the preview kart take it. The horn row steps the horn and plays it.
    /// </summary>
    [Fact]
    public void ColoursReachThePreviewKartAndTheHornIsHeard()
    {
        BootToFrontEnd();
        Open(FEMManager.FEMOption.Customise, -80f);
        Down();
        Down();
        Down();
        Right();
        Assert.Equal("Beep", Menu[3]);
        Assert.Equal("Horn_Beep", Fem.GetComponent<AudioSource>().clip.name);
        Assert.Equal(1, Profile.GetPlayerData(0).m_hornIndex);

        for (int i = 0; i < 8; ++i) Down();
        Assert.Equal(8, Cursor);
        int before = Profile.GetPlayerData(0).m_colourIndex[5];
        Right();
        Line("wait", "2");
        ProfileManager.PlayerData data = Profile.GetPlayerData(0);
        Assert.Equal(before + 1, data.m_colourIndex[5]);
        Assert.Equal(data.m_playerColours.KartSecondary, ((GameObject[])Get(Fem, "CustomiseMenuQuads"))[3].renderer.material.color);
        ToyKartColours toy = Object.FindObjectOfType<ToyKartColours>();
        Assert.Equal(data.m_playerColours.KartSecondary, ((MeshRenderer)Get(toy, "Kart")).material.GetColor("_Color2"));

        Up();
        Up();
        Up();
        Right();
        Line("wait", "2");
        Assert.Equal(Profile.GetPlayerData(0).m_playerColours.RacerPrimary, ((MeshRenderer)Get(toy, "Driver")).material.GetColor("_Color2"));
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// What is chosen is saved when the gaze leaves the menu, the saving sign showing for a second,
    /// and read back on the next start; the front end clears the other racers' slots and keeps the
    /// player's.
    /// </summary>
    [Fact]
    public void TheProfileSurvivesARestartAndTheOtherSlotsAreCleared()
    {
        BootToFrontEnd();
        Open(FEMManager.FEMOption.Customise, -80f);
        Down();
        Right();
        Down();
        Down();
        Right();
        Line("look", "0", "0");
        Line("wait", "5");
        GameObject saving = ((MeshRenderer)Get(Get(Fem, "MenuHintObj"), "SaveSpinner")).gameObject;
        Assert.True(saving.activeSelf);
        Line("wait", "60");
        Assert.False(saving.activeSelf);

        string prefs = PlayerPrefs.FilePath;
        Engine.Reset();
        PlayerPrefs.FilePath = prefs;
        ProfileManager.PlayerData other = new ProfileManager.PlayerData { m_profileName = "Rival", m_championPoints = 7 };
        BootToFrontEnd();
        Assert.Equal(ProfileManager.PlayerSpeed.Slow, Profile.Speed);
        Assert.Equal(1, Profile.GetPlayerData(0).m_hornIndex);
        Assert.Equal("Player", Profile.GetPlayerData(0).m_profileName);

        Profile.SetPlayerData(3, ref other);
        Fem.EnableFEM(false);
        Assert.Equal(string.Empty, Profile.GetPlayerData(3).m_profileName);
        Assert.Equal(0, Profile.GetPlayerData(3).m_championPoints);
        Assert.Equal("Player", Profile.GetPlayerData(0).m_profileName);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The gaze pointer (the centre of the view) with a tap as submit: a click reaches the pointer
    /// keyboard's keys (a delete on the empty field leaves it empty), a held tap drags the tab
    /// and resizes the panel from its corner within its limits, and the close box closes it.
    /// </summary>
    [Fact]
    public void ThePointerClicksDragsResizesAndCloses()
    {
        BootToFrontEnd();
        Transform panel = Fem.transform.Find("DebugPanel");
        UnityEngine.UI.InputField field = Fem.GetComponentInChildren<UnityEngine.UI.InputField>();
        Line("look", "7.59", "7.59");            // Delete
        Line("wait", "3");
        Line("touch", "right");
        Assert.Equal("", field.text);
        Line("look", "-7.59", "7.59");           // A
        Line("wait", "3");
        Line("touch", "right");
        Assert.Equal("A", field.text);

        Drag("-5.71", "-5.71", "0", "-3");       // the drag tab
        Assert.Equal(-0.143f, panel.Find("DragTab").position.y - 1.5f, 2);

        Drag("10.39", "0.95", "0", "-8");        // the resize corner
        Vector2 size = ((RectTransform)panel).sizeDelta;
        Assert.Equal(130f, size.x, 0);            // 110 units narrower
        Assert.Equal(100f, size.y);               // 160 less 120, held at the least height

        Line("look", "10.39", "-12.22");         // the close box
        Line("wait", "3");
        Line("touch", "right");
        Assert.False(panel.gameObject.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The debug panel's highlight pulses the slot its material is in, not the renderer's first;
    /// leaving the front end for a race takes the pointer module off the controller's connect event.
    /// </summary>
    [Fact]
    public void ThePanelHighlightsItsOwnSlotAndThePointerLetsGoOnLeaving()
    {
        BootToFrontEnd();
        Transform panel = Fem.transform.Find("DebugPanel");
        Renderer frame = panel.Find("Frame").GetComponent<Renderer>();
        frame.materials = new[] { new Material((Shader)null) { name = "Other" }, (Material)Get(panel.GetComponent<Highlight>(), "HighlightMaterial") };
        Line("wait", "30");
        Assert.Equal(Color.white, frame.materials[0].color);
        Assert.NotEqual(Color.white, frame.materials[1].color);

        Line("look", "80", "0");
        Line("wait", "40");
        PressAUntilTheRaceStarts();
        System.Delegate connected = (System.Delegate)Get(Merge.MSDK.Instance, "OnControllerConnected");
        Assert.DoesNotContain(connected == null ? new System.Delegate[0] : connected.GetInvocationList(), d => d.Target is MergeInputModule);
    }

    /// <summary>
    /// The game takes the device's language as it starts: the signs and the welcome's subtitle are
    /// in it, and a language the table lacks reads UK.
    /// </summary>
    [Fact]
    public void TheSignsAndSubtitlesFollowTheDeviceLanguage()
    {
        Application.systemLanguage = SystemLanguage.German;
        GameSystem.WaitForWelcome = true;        // as on a fresh start: the welcome speaks once
        BootToFrontEnd();
        UnityEngine.UI.Text subtitle = (UnityEngine.UI.Text)Get(Fem.SubtitleUI, "Textfield");
        RunUntil(() => subtitle.text != "", 600);
        Assert.Equal("Willkommen zurück. Wähle eine Option, um zu beginnen.", subtitle.text);
        Assert.Contains("Rennen", Signs());

        Engine.Reset();
        Application.systemLanguage = SystemLanguage.Dutch;
        BootToFrontEnd();
        Assert.Contains("Race", Signs());
    }

    static IEnumerable<string> Signs() { return Object.FindObjectsOfType<StringTranslation>().Select(t => t.GetComponent<TextMesh>().text); }
}
