using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The first-run tutorial on a fresh profile, the quit dialog in a race, and the occlusion zones
/// following the camera, through the start as a person would use it.
/// </summary>
public class TutorialTests : GameTest
{
    const string A = "joystick button 0";
    const string Start = "joystick button 7";
    const string X = "joystick button 2";

    void BootToFrontEnd()
    {
        Boot();
        Run("wait 60", "look 25 0");
        RunUntil(() => GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Frontend && !GameEntry.Instance.IsLoading(), 600);
    }

    /// <summary>A profile with the tutorial done, then a quick race from the front end until it starts.</summary>
    void QuickRace()
    {
        TutorialDone();
        PlayerPrefs.SetInt("NumLaps", 1);
        BootToFrontEnd();
        Run("wait 800", "look 80 0", "wait 40", "button \"" + A + "\"");
        RunUntil(() => FEMManager.Instance.CurrentOption == FEMManager.FEMOption.EnvSelect, 200);
        Run("wait 30", "button \"" + A + "\"");
        RunUntil(() => FEMManager.Instance.CurrentOption == FEMManager.FEMOption.TrackSelect, 200);
        Run("wait 30", "button \"" + A + "\"");
        RunUntil(() => GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Game && Gameplay.Instance && Gameplay.Instance.RaceStarted(), 1500);
    }

    static GameObject Dialog() { return (GameObject)Example.Build.Get(QuitMenu.Instance, "MenuObject"); }

    /// <summary>Opens the retire dialog once it is away, and confirms with A.</summary>
    void Retire()
    {
        RunUntil(() => !Dialog().activeSelf, 300);
        Run("button \"" + Start + "\"", "wait 30");
        Assert.True(QuitMenu.Instance.InProgress() && Dialog().activeSelf);
        Run("button \"" + A + "\"");
        Assert.True(QuitMenu.Instance.QuitInProgress());
    }

    /// <summary>
    /// A fresh profile: the prompt to look at the TV, the welcome, the test drive's practices in
    /// order (a lap ends each of the first two, each missile fired pops one balloon of the third),
    /// then retiring ends the tutorial, which marks the profile; the next start has no tutorial.
    /// </summary>
    [Fact]
    public void AFreshProfileGoesThroughTheTutorialInOrderAndNotOnTheNextStart()
    {
        BootToFrontEnd();
        Assert.Equal(1, ProfileManager.Instance.FTUE);
        RunUntil(() => FTUE.Instance.State == FTUE.FTUEState.InitialPrompt, 1500);
        // The radio plays at a quarter (times the 0.8 cap) while the tutorial runs.
        Assert.Equal(0.2f, Object.FindObjectOfType<Radio>().GetComponent<AudioSource>().volume, 3);
        Run("look 40 0", "wait 30");
        Assert.Equal(FTUE.FTUEState.ReadyForPractice, FTUE.Instance.State);
        Run("wait 400", "look 80 0", "wait 40", "button \"" + A + "\"");
        RunUntil(() => FTUE.Instance.State == FTUE.FTUEState.Practice1, 1500);

        // The lights wait for the throttle; the lap that ends each of the first two practices
        // calls the tutorial on.
        Run("button \"" + A + "\" hold");
        RunUntil(() => Gameplay.Instance.RaceStarted(), 900);
        Run("button \"" + A + "\" release");
        FTUE.Instance.ReadyToStart();
        RunUntil(() => FTUE.Instance.State == FTUE.FTUEState.Practice2, 300);
        FTUE.Instance.ReadyToStart();
        RunUntil(() => FTUE.Instance.State == FTUE.FTUEState.Practice3, 300);

        Player human = Human();
        FTUETargets targets = Object.FindObjectOfType<FTUETargets>();
        GameObject[] balloons = (GameObject[])Example.Build.Get(targets, "Targets");
        Assert.Equal(WeaponManager.WeaponType.Missile, human.WeaponType);
        // Looking a little down locks on the own kart; each missile fired (X held, then let go)
        // pops one balloon, and the next one is shown after it.
        Line("look", "0", "11");
        // Fired while the lights count down, before the first balloon is up, it pops nothing.
        Assert.False(Gameplay.Instance.RaceStarted());
        Run("button \"" + X + "\" hold", "wait 10", "button \"" + X + "\" release", "wait 120");
        Assert.Empty(Engine.Errors);
        human.GivePlayerWeapon(WeaponManager.WeaponType.Missile);
        for (int i = 0; i < balloons.Length; ++i)
        {
            RunUntil(() => balloons[i].activeSelf, 1500);
            Run("button \"" + X + "\" hold", "wait 10", "button \"" + X + "\" release");
            RunUntil(() => !balloons[i].activeSelf, 600);
        }
        // A missile more (a weapon box gives one) fired as the practice ends pops nothing.
        human.GivePlayerWeapon(WeaponManager.WeaponType.Missile);
        Run("button \"" + X + "\" hold", "wait 10", "button \"" + X + "\" release");
        RunUntil(() => FTUE.Instance.State == FTUE.FTUEState.Practice4, 300);
        Assert.False(targets.enabled);

        Retire();
        RunUntil(() => FTUE.Instance.State == FTUE.FTUEState.FinishFTUE, 900);
        RunUntil(() => FTUE.Instance.State == FTUE.FTUEState.None, 900);
        Assert.Equal(0, ProfileManager.Instance.FTUE);
        Assert.True(((BoxCollider)Example.Build.Get(FEMManager.Instance, "ChampionshipObject")).enabled);
        Assert.Empty(Engine.Errors);

        string prefs = PlayerPrefs.FilePath;
        Engine.Reset();
        Merge.MergeCom.Reset();
        PlayerPrefs.FilePath = prefs;
        BootToFrontEnd();
        RunUntil(() => FTUE.Instance.enabled, 600);
        Run("wait 30");
        Assert.Equal(0, ProfileManager.Instance.FTUE);
        Assert.Equal(FTUE.FTUEState.None, FTUE.Instance.State);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// In a race the quit input opens the retire dialog, which pauses the game once it is in view
    /// (the karts stand still); pressing it again closes it and the race goes on. Opened again, A
    /// retires: behind the fade the game goes back to the front end.
    /// </summary>
    [Fact]
    public void TheQuitInputPausesUnderTheRetireDialogAndConfirmingGoesToTheFrontEnd()
    {
        QuickRace();
        Run("drive on", "wait 60", "button \"" + Start + "\"", "wait 30");
        Assert.True(QuitMenu.Instance.InProgress());
        Assert.Equal("Confirm to Retire", ((TextMesh)Example.Build.Get(QuitMenu.Instance, "QuitText")).text);
        Assert.True(GameTime.Instance.IsPaused() && Time.timeScale == 0.0f && GameTime.Instance.DeltaTime() == 0.0f);
        Vector3 held = Human().transform.position;
        Run("wait 30");
        Assert.Equal(held, Human().transform.position);

        Run("button \"" + Start + "\"", "wait 30");
        Assert.False(QuitMenu.Instance.InProgress() || GameTime.Instance.IsPaused());
        Assert.NotEqual(held, Human().transform.position);
        RunUntil(() => !Dialog().activeSelf, 300);
        Run("drive off");

        Retire();
        RunUntil(() => GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Frontend && FEMManager.Instance && !QuitMenu.Instance.InProgress(), 900);
        Assert.Null(GameObject.Find("GameRoot"));
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The track's zone file is read at race start; the zone the camera stands in and the zones it
    /// sees show their scenery, the others hide theirs, and this follows the camera.
    /// </summary>
    [Fact]
    public void OcclusionZonesShowAndHideSceneryAsTheCameraMoves()
    {
        QuickRace();
        Transform scenery = GameObject.Find("SceneryRoot").transform;
        System.Func<string, bool> shown = name => scenery.Find(name).GetComponent<MeshRenderer>().enabled;
        Player human = Human();
        // An empty slot in a zone's list of the zones it sees is passed over.
        OcclusionZone zoneA = GameObject.Find("Zone_A").GetComponent<OcclusionZone>();
        Example.Build.Set(zoneA, "VisibleZones", new[] { GameObject.Find("Zone_B").GetComponent<OcclusionZone>(), null });

        // The camera rides in the kart.
        human.transform.position = new Vector3(-220.0f, 0.0f, 0.0f);
        Example.Program.Frames(3);
        Assert.True(shown("Scenery_A") && shown("Scenery_B") && !shown("Scenery_C"));

        human.transform.position = new Vector3(220.0f, 0.0f, 0.0f);
        Example.Program.Frames(3);
        Assert.True(!shown("Scenery_A") && shown("Scenery_B") && shown("Scenery_C"));
        Assert.Empty(Engine.Errors);
    }
}
