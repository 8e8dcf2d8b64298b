using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Pickups and weapons (job 13) in a race started from the front end on a profile with the
/// tutorial done. The weapons are fired through Gameplay.FireWeapon (as WeaponControl and the AI
/// do) just after the green light, with the karts they act on placed by hand.
/// </summary>
public class WeaponTests : GameTest
{
    Player m_human;
    Player[] m_ai;

    void StartRace()
    {
        m_human = BootToRace();
        m_ai = PlayerManager.Instance.GetPlayerList().Where(p => p && p != m_human).ToArray();
        // Each kart is let go a moment after the green light.
        RunUntil(() => m_ai.All(p => p.GridTimerIsGo()), 300);
    }

    static KartController Kart(Player p) { return p.GetComponent<KartController>(); }

    static void Fire(Player player, Player target, WeaponManager.WeaponType type)
    {
        Gameplay.Instance.FireWeapon(player, target, type);
    }

    /// <summary>Puts a kart at a spot (on the track, facing +x) and stops it.</summary>
    static void Place(Player p, Vector3 position)
    {
        p.transform.position = position;
        p.transform.rotation = Quaternion.LookRotation(Vector3.right);
        p.GetComponent<Rigidbody>().velocity = Vector3.zero;
    }

    void Frames(int n) { Example.Program.Frames(n); }

    [Fact]
    public void PickupsGiveAWeaponByRacePositionAndRespawnAndZonesActOnTheKart()
    {
        StartRace();
        WeaponManager weapons = WeaponManager.Instance;

        // The table: the leader draws only mines and stingers; last place never them. Toxic
        // (offline), bombhead, portal, bees and shockwave are never drawn, nor one weapon twice running.
        var never = new[] { WeaponManager.WeaponType.Toxic, WeaponManager.WeaponType.Bombhead, WeaponManager.WeaponType.Portal,
            WeaponManager.WeaponType.Bees, WeaponManager.WeaponType.Shockwave };
        foreach (int order in new[] { 0, 5 })
        {
            m_human.CurrentRaceOrder = order;
            WeaponManager.WeaponType last = weapons.ChooseRandomWeapon(m_human);
            for (int i = 0; i < 40; ++i)
            {
                WeaponManager.WeaponType w = weapons.ChooseRandomWeapon(m_human);
                Assert.NotEqual(last, w);
                Assert.DoesNotContain(w, never);
                bool mineOrStinger = w == WeaponManager.WeaponType.Mine || w == WeaponManager.WeaponType.Stinger;
                Assert.Equal(order == 0, mineOrStinger);
                last = w;
            }
        }

        // Driving through a weapon box gives a weapon, the box hides, and comes back after 2 s.
        Place(m_human, new Vector3(0.0f, 0.0f, -100.0f));
        GameObject box = GameObject.Find("WeaponBox_Bottom_2");
        Spawn spawn = box.GetComponentInChildren<Spawn>();
        RunUntil(() => m_human.WeaponEnabled(), 60);
        Assert.False(spawn.IsEnabled());
        Assert.False(box.transform.Find("Spawn/Geometry/Mesh").gameObject.activeSelf);
        RunUntil(() => spawn.IsEnabled(), 200);
        Assert.True(box.transform.Find("Spawn/Geometry/Mesh").gameObject.activeSelf);

        // A speed pickup fills the boost jar and raises the kart's top speed.
        float jar = m_human.GetSpeedPickupAmount();
        Place(m_human, new Vector3(100.0f, 0.0f, -100.0f));
        RunUntil(() => m_human.GetSpeedPickupAmount() > jar, 60);
        Assert.True((float)Example.Build.Get(Kart(m_human), "m_speedPickupAmount") > 0.0f);

        // The tunnel switches the headlights on and off again; the drift zone lets the kart drift.
        GameObject headlight = (GameObject)Example.Build.Get(m_human, "HeadlightL");
        Place(m_human, new Vector3(-60.0f, 0.0f, 100.0f));
        RunUntil(() => headlight.activeSelf, 5);
        Place(m_human, new Vector3(230.0f, 0.0f, 0.0f));
        RunUntil(() => !headlight.activeSelf, 5);
        Assert.True((bool)Example.Build.Get(m_human.GetComponent<KartUserControl>(), "m_enableDrift"));
        Place(m_human, new Vector3(0.0f, 0.0f, 100.0f));
        Frames(2);
        Assert.False((bool)Example.Build.Get(m_human.GetComponent<KartUserControl>(), "m_enableDrift"));
        Assert.Empty(Engine.Errors);
    }

    /// <summary>The missile follows the track to its target and stops it; reverse swaps its steering; a shield takes the hit.</summary>
    [Fact]
    public void MissileAndReverseHitTheirTargetUnlessShielded()
    {
        StartRace();
        Player target = m_ai[0], shielded = m_ai[1];
        Place(m_human, new Vector3(-100.0f, 0.0f, -100.0f));
        Place(target, new Vector3(-60.0f, 0.0f, -100.0f));
        Place(shielded, new Vector3(-40.0f, 0.0f, -96.0f));

        Fire(m_human, target, WeaponManager.WeaponType.Missile);
        Assert.False(m_human.WeaponEnabled());
        RunUntil(() => Kart(target).IsImmobilized(), 300);

        Fire(m_human, target, WeaponManager.WeaponType.Reverse);
        RunUntil(() => Kart(target).ReverseControlsEnabled(), 300);

        Fire(shielded, null, WeaponManager.WeaponType.Shield);
        Frames(40);
        Assert.True(shielded.IsShieldEnabled());
        Fire(m_human, shielded, WeaponManager.WeaponType.Missile);
        RunUntil(() => !shielded.IsShieldEnabled(), 400);
        Assert.False(Kart(shielded).IsImmobilized());

        // Once its firer has finished, a rocket flies straight at its target far down the track.
        Player firer = m_ai[2], far = m_ai[3];
        Place(firer, new Vector3(-100.0f, 0.0f, -100.0f));
        Place(far, new Vector3(60.0f, 0.0f, -100.0f));
        Fire(firer, far, WeaponManager.WeaponType.Missile);
        firer.PlayerFinishState = Player.PlayerFinishedState.ReadyForResults;
        RunUntil(() => Kart(far).IsImmobilized(), 40);

        // A track point given as one and a half waypoints before the start is the one that far
        // before the end of the loop.
        VRWaypointCircuit circuit = Gameplay.Instance.GetCircuitPath();
        Assert.Equal(circuit.ConvertWaypointDistanceToDistances(circuit.Waypoints.Length - 1.5f), circuit.ConvertWaypointDistanceToDistances(-1.5f), 3);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>A mine spares its dropper and stops the first racer on it; a stinger widens, stops a racer and retracts.</summary>
    [Fact]
    public void MineAndStingerStopTheRacerOnThem()
    {
        StartRace();
        Place(m_human, new Vector3(-100.0f, 0.0f, -100.0f));
        Fire(m_human, null, WeaponManager.WeaponType.Mine);
        Frames(5);
        Assert.False(Kart(m_human).IsImmobilized());
        Assert.Single(Gameplay.Instance.MineList);
        Place(m_ai[0], new Vector3(-99.0f, 0.0f, -100.0f));
        RunUntil(() => Kart(m_ai[0]).IsImmobilized(), 5);
        Assert.Empty(Gameplay.Instance.MineList);

        // Two racers reach a second mine in the same frame, while the first blast still plays:
        // the mine goes off once, with a blast of its own beside the first.
        Place(m_human, new Vector3(-60.0f, 0.0f, -100.0f));
        Fire(m_human, null, WeaponManager.WeaponType.Mine);
        Frames(5);
        int sounds = Object.FindObjectsOfType<AudioSource>().Count(a => a.name == "WeaponAudioImpact");
        Place(m_ai[2], new Vector3(-59.0f, 0.0f, -100.0f));
        Place(m_ai[3], new Vector3(-59.0f, 0.0f, -99.0f));
        RunUntil(() => Gameplay.Instance.MineList.Count == 0, 5);
        Assert.Equal(sounds + 1, Object.FindObjectsOfType<AudioSource>().Count(a => a.name == "WeaponAudioImpact"));
        Assert.Equal(2, Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name.StartsWith("MineExplosion")));
        // A weapon with no impact effect of its own shows none.
        Thread impact = new Thread(() => WeaponManager.Instance.CreateImpactEffect(null, Vector3.zero, WeaponManager.WeaponType.Stinger)) { IsBackground = true };
        impact.Start();
        Assert.True(impact.Join(5000));

        Place(m_human, new Vector3(0.0f, 0.0f, 100.0f));
        Fire(m_human, null, WeaponManager.WeaponType.Stinger);
        StingerWeapon stinger = Object.FindObjectsOfType<StingerWeapon>().Single(s => s.gameObject.activeSelf);
        Transform strip = stinger.transform.Find("StingerRoot");
        RunUntil(() => strip.localScale.x >= 16.0f, 60);
        Assert.False(Kart(m_human).IsImmobilized());
        Place(m_ai[1], new Vector3(0.0f, 0.0f, 104.0f));
        RunUntil(() => Kart(m_ai[1]).IsImmobilized(), 5);
        RunUntil(() => !stinger.gameObject.activeSelf, 200);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The shockwave stuns racers within its range only; another racer's toxic turns the pickups into
    /// barrels that stop the others, while the human's own toxic leaves them as they are.
    /// </summary>
    [Fact]
    public void ShockwaveAndToxicStopTheOthers()
    {
        StartRace();
        Place(m_human, new Vector3(-100.0f, 0.0f, -100.0f));
        Place(m_ai[0], new Vector3(-90.0f, 0.0f, -100.0f));
        Place(m_ai[1], new Vector3(0.0f, 0.0f, 100.0f));
        Fire(m_human, null, WeaponManager.WeaponType.Shockwave);
        RunUntil(() => Kart(m_ai[0]).IsImmobilized(), 30);
        Assert.False(Kart(m_ai[1]).IsImmobilized());
        Assert.False(Kart(m_human).IsImmobilized());

        Player poisoner = m_ai[3];
        Spawn sinking = GameObject.Find("WeaponBox_Top_4").GetComponentInChildren<Spawn>();
        RunUntil(() => sinking.IsEnabled(), 200);
        Fire(poisoner, null, WeaponManager.WeaponType.Toxic);
        Assert.Equal(1, Gameplay.Instance.ToxicRefCount);
        Assert.True(poisoner.ToxicTimer > 0.0f);
        // A pickup still sinking gives what it shows.
        Frames(2);
        Place(m_human, new Vector3(0.0f, 0.0f, 108.4f));
        RunUntil(() => m_human.WeaponEnabled(), 5);
        Assert.False(Kart(m_human).IsImmobilized());
        Frames(40);
        Place(m_ai[2], new Vector3(0.0f, 0.0f, -100.0f));
        RunUntil(() => Kart(m_ai[2]).IsImmobilized(), 30);
        Assert.False(m_ai[2].WeaponEnabled());
        // Its user still collects a weapon.
        Place(poisoner, new Vector3(0.0f, 0.0f, -96.0f));
        RunUntil(() => poisoner.WeaponEnabled(), 30);
        RunUntil(() => Gameplay.Instance.ToxicRefCount == 0, 400);

        // The human's own toxic keeps the pickups he sees, and they give what they show.
        Frames(60);
        Spawn shown = GameObject.Find("WeaponBox_Top_0").GetComponentInChildren<Spawn>();
        RunUntil(() => shown.IsEnabled(), 200);
        Fire(m_human, null, WeaponManager.WeaponType.Toxic);
        Assert.True(m_human.ToxicTimer > 0.0f);
        Frames(40);
        Place(m_ai[4], new Vector3(0.0f, 0.0f, 91.6f));
        RunUntil(() => !shown.IsEnabled(), 30);
        Assert.False(Kart(m_ai[4]).IsImmobilized());
        Assert.Empty(Engine.Errors);
    }

    /// <summary>Nitro fills the boost jar, the portal moves its user on along the track, bees swarm the target, the bomb lands on it.</summary>
    [Fact]
    public void NitroPortalBeesAndBombActOnTheirRacer()
    {
        StartRace();
        float jar = m_human.GetSpeedPickupAmount();
        Fire(m_human, null, WeaponManager.WeaponType.Nitro);
        Assert.True(m_human.GetSpeedPickupAmount() >= jar + 0.2f);

        Player runner = m_ai[0];
        Place(runner, new Vector3(-100.0f, 0.0f, -100.0f));
        Frames(1);
        Fire(runner, null, WeaponManager.WeaponType.Portal);
        Vector3 before = runner.transform.position;
        bool jumped = false;
        for (int i = 0; i < 400 && !jumped; ++i)
        {
            Frames(1);
            jumped = (runner.transform.position - before).magnitude > 20.0f;
            before = runner.transform.position;
        }
        Assert.True(jumped, "the portal did not move its user on");

        Player swarmed = m_ai[1];
        Fire(m_human, swarmed, WeaponManager.WeaponType.Bees);
        Transform helmet = swarmed.GetKartGeometry().Helmet.transform;
        RunUntil(() => helmet.GetComponentsInChildren<Bee>().Length == 30, 120);

        Place(m_human, new Vector3(-100.0f, 0.0f, -100.0f));
        Player bombed = m_ai[2];
        Place(bombed, new Vector3(-76.0f, 0.0f, -100.0f));
        Fire(m_human, bombed, WeaponManager.WeaponType.Bombhead);
        RunUntil(() => bombed.GetComponent<BombheadBehaviour>().enabled, 120);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>The human fires with the weapon button (WeaponControl); the AI fires what it holds (VRCarAIControl).</summary>
    [Fact]
    public void TheHumanAndTheAIFireWhatTheyHold()
    {
        StartRace();
        m_human.GivePlayerWeapon(WeaponManager.WeaponType.Shield);
        Frames(5);
        Example.Program.Command(new[] { "button", "joystick button 2" });
        RunUntil(() => m_human.IsShieldEnabled(), 10);
        Assert.False(m_human.WeaponEnabled());

        // An AI holding a shield raises it when a missile comes for it.
        m_ai[0].GivePlayerWeapon(WeaponManager.WeaponType.Shield);
        Place(m_human, new Vector3(-100.0f, 0.0f, -100.0f));
        Place(m_ai[0], new Vector3(-40.0f, 0.0f, -100.0f));
        Frames(5);
        Fire(m_human, m_ai[0], WeaponManager.WeaponType.Missile);
        RunUntil(() => m_ai[0].IsShieldEnabled(), 120);
        Assert.False(m_ai[0].WeaponEnabled());
        Assert.Empty(Engine.Errors);
    }
}
