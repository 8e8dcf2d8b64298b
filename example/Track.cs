// The race scenes: what the track scene files hold, built in code. One builder serves the scene of
// each track in Tracks.xml, registered by its name: a flat stadium circuit at y = 0 with its grid,
// start and mid lines, pickups, occlusion zones (the Occlusion files hold the zones' scenery for
// "Green Canyon" and "Night City") and the race managers under "GameRoot". Gameplay then loads the
// "Results" scene (the podium and results board) into itself. The art is blank placeholder.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    public static class Track
    {
        // The circuit: two straights along x at z = -100 (driven towards +x) and z = +100 (driven
        // towards -x), joined by half circles of radius 100 around x = -180 and x = +180.
        const float StraightEnd = 180.0f;
        const float StraightZ = 100.0f;
        const float TurnRadius = 100.0f;
        const float StartLineX = -125.0f;
        const int NumRacers = 6;
        const int SceneryLayer = 14;

        public static void Register()
        {
            List<TrackList.TrackData> tracks = new List<TrackList.TrackData>();
            TrackList.ParseTracks(ref tracks);
            foreach (TrackList.TrackData track in tracks)
            {
                Engine.RegisterScene(track.Scene, Race);
            }
            Engine.RegisterScene("Results", Results);
        }

        /// <summary>The track scene: everything under "GameRoot", which GameEntry destroys on leaving.</summary>
        static void Race()
        {
            Transform root = Make("GameRoot").transform;
            Circuit(root);
            LapLines(root);
            GameObject scenery = Scenery(root);
            SystemParts.Track(root);
            Pickups(root);
            Zones(root);

            GameObject gameplay = Make("Gameplay", root, typeof(Gameplay), typeof(OcclusionZoneManager));
            Set(gameplay.GetComponent<OcclusionZoneManager>(), "ZoneRoot", OcclusionZones(root));
            WeaponManager weapons = Weapons(Make("WeaponManager", root, typeof(WeaponManager)).GetComponent<WeaponManager>());
            SetUpGameplay(gameplay.GetComponent<Gameplay>(), root, scenery, weapons);

            Racers(root);
            Make("KartManager", root, typeof(KartManager));
            // Only a bomb track's scene holds the bomb-head round rules (they run on every master).
            if (GameEntry.Instance.GetLoadedTrack().BombTrack) Make("BombheadMode", root, typeof(BombheadMode));
            Replay(root);
            Hud(root);
        }

        /// <summary>
        /// The waypoint loop the AI drives and laps are counted on. Waypoint 0 starts the bottom
        /// straight just behind the grid; each waypoint faces along the track.
        /// </summary>
        static void Circuit(Transform root)
        {
            List<Vector3> points = new List<Vector3>();
            for (float x = -StraightEnd; x < StraightEnd; x += 60.0f)
            {
                points.Add(new Vector3(x, 0.0f, -StraightZ));
            }
            for (int i = 0; i <= 8; ++i)
            {
                float angle = (-90.0f + 22.5f * i) * Mathf.Deg2Rad;
                points.Add(new Vector3(StraightEnd + TurnRadius * (float)Math.Cos(angle), 0.0f, TurnRadius * (float)Math.Sin(angle)));
            }
            for (float x = StraightEnd - 60.0f; x > -StraightEnd; x -= 60.0f)
            {
                points.Add(new Vector3(x, 0.0f, StraightZ));
            }
            for (int i = 0; i < 8; ++i)
            {
                float angle = (90.0f + 22.5f * i) * Mathf.Deg2Rad;
                points.Add(new Vector3(-StraightEnd + TurnRadius * (float)Math.Cos(angle), 0.0f, TurnRadius * (float)Math.Sin(angle)));
            }

            VRWaypointCircuit circuit = Make("Circuit", root, typeof(VRWaypointCircuit)).GetComponent<VRWaypointCircuit>();
            Transform[] waypoints = new Transform[points.Count];
            for (int i = 0; i < points.Count; ++i)
            {
                Vector3 along = points[(i + 1) % points.Count] - points[(i + points.Count - 1) % points.Count];
                waypoints[i] = Make("Waypoint_" + i.ToString("00"), circuit.transform, points[i]).transform;
                waypoints[i].rotation = Quaternion.LookRotation(along);
            }
            circuit.waypointList.circuit = circuit;
            circuit.waypointList.items = waypoints;
        }

        /// <summary>
        /// PlayerManager with its AIManager (its first child), the six grid slots in pairs behind
        /// the start line, the exhaust it fits to each kart and its skid mark prefab.
        /// </summary>
        static void Racers(Transform root)
        {
            PlayerManager players = Make("PlayerManager", root, typeof(PlayerManager)).GetComponent<PlayerManager>();
            AIManager ai = Make("AIManager", players.transform, typeof(AIManager)).GetComponent<AIManager>();
            ai.AI = new AIManager.AIData();
            ai.AI.AIStartSpeed = 30.0f;

            Transform grid = Make("Grid", root).transform;
            players.GridStartPositions = new Locator[NumRacers];
            for (int i = 0; i < NumRacers; ++i)
            {
                Vector3 position = new Vector3(StartLineX - 15.0f - 10.0f * (i / 2), 0.0f, -StraightZ + (i % 2 == 0 ? -3.0f : 3.0f));
                Locator slot = Make("GridSlot_" + i, grid, position, typeof(Locator)).GetComponent<Locator>();
                slot.transform.rotation = Quaternion.LookRotation(Vector3.right);
                players.GridStartPositions[i] = slot;
            }

            players.ExhaustList = new[] { Engine.Asset(Exhaust) };
            Set(players, "skidTrailPrefab", Engine.Asset(SkidTrailPrefab).transform);
        }

        /// <summary>The start/finish line ahead of the grid, the mid line halfway round, and LapManager.</summary>
        static void LapLines(Transform root)
        {
            // The start line's own source sounds the finish horn.
            GameObject start = Make("StartLine", root, new Vector3(StartLineX, 0.0f, -StraightZ), typeof(StartLine), typeof(AudioSource));
            start.transform.rotation = Quaternion.LookRotation(Vector3.right);
            start.GetComponent<AudioSource>().clip = Clip("FinishHorn", 2.0f);
            start.GetComponent<AudioSource>().playOnAwake = false;
            GameObject mid = Make("MidLine", root, new Vector3(10.0f, 0.0f, StraightZ), typeof(MidLine));
            mid.transform.rotation = Quaternion.LookRotation(-Vector3.right);

            LapManager laps = Make("LapManager", root, typeof(LapManager)).GetComponent<LapManager>();
            Set(laps, "StartLineObject", start.GetComponent<StartLine>());
            Set(laps, "MidLineObject", mid.GetComponent<MidLine>());
        }

        /// <summary>Sky, floor and the scenery blocks the occlusion files name (layer 14).</summary>
        static GameObject Scenery(Transform root)
        {
            Make("Skybox", root, typeof(MeshRenderer));
            // The ground the track lies on; a thrown bomb comes to rest on it (layer 14).
            GameObject floor = Box("Floor", root, new Vector3(0.0f, -0.5f, 0.0f), new Vector3(700.0f, 1.0f, 500.0f)).gameObject;
            floor.layer = SceneryLayer;
            floor.AddComponent<MeshRenderer>();
            // A grass verge on the infield beside the bottom straight: its top (y = 0.05) lies just
            // over the floor, within the 0.4 the wheels' rays reach down from 0.3 above the ground.
            Box("Offroad_Verge", root, new Vector3(0.0f, -0.45f, -StraightZ + 25.0f), new Vector3(300.0f, 1.0f, 20.0f)).tag = "GroundType_Offroad";
            GameObject scenery = Make("SceneryRoot", root);
            string[] zones = { "A", "B", "C" };
            for (int i = 0; i < zones.Length; ++i)
            {
                Make("Scenery_" + zones[i], scenery.transform, new Vector3(-200.0f + 200.0f * i, 0.0f, 150.0f), typeof(MeshRenderer)).layer = SceneryLayer;
            }
            return scenery;
        }

        /// <summary>Three side-by-side zones covering the track; each sees its neighbours.</summary>
        static GameObject OcclusionZones(Transform root)
        {
            GameObject zoneRoot = Make("ZoneRoot", root);
            OcclusionZone[] zones = new OcclusionZone[3];
            string[] names = { "Zone_A", "Zone_B", "Zone_C" };
            for (int i = 0; i < zones.Length; ++i)
            {
                zones[i] = Make(names[i], zoneRoot.transform, new Vector3(-200.0f + 200.0f * i, 0.0f, 0.0f), typeof(OcclusionZone)).GetComponent<OcclusionZone>();
                zones[i].transform.localScale = new Vector3(200.0f, 100.0f, 400.0f);
            }
            Set(zones[0], "VisibleZones", new[] { zones[1] });
            Set(zones[1], "VisibleZones", new[] { zones[0], zones[2] });
            Set(zones[2], "VisibleZones", new[] { zones[1] });
            return zoneRoot;
        }

        /// <summary>A row of weapon boxes and a row of speed pickups across each straight.</summary>
        static void Pickups(Transform root)
        {
            Transform pickups = Make("Pickups", root).transform;
            float[] across = { -8.4f, -4.0f, 0.0f, 4.0f, 8.4f };
            for (int i = 0; i < across.Length; ++i)
            {
                PickupBox<CutoutWeapon>("WeaponBox_Bottom_" + i, pickups, new Vector3(0.0f, 0.0f, -StraightZ + across[i]));
                PickupBox<CutoutWeapon>("WeaponBox_Top_" + i, pickups, new Vector3(0.0f, 0.0f, StraightZ + across[i]));
                PickupBox<SpeedPickup>("SpeedPickup_Bottom_" + i, pickups, new Vector3(100.0f, 0.0f, -StraightZ + across[i]));
                PickupBox<SpeedPickup>("SpeedPickup_Top_" + i, pickups, new Vector3(-100.0f, 0.0f, StraightZ + across[i]));
            }
        }

        /// <summary>
        /// A tunnel on the top straight that switches the karts' headlights on (HeadlightDetection),
        /// and a drift zone over the far turn where the human's kart may drift (DriftZone).
        /// </summary>
        static void Zones(Transform root)
        {
            Transform zones = Make("Zones", root).transform;
            Box("HeadlightZone_Tunnel", zones, new Vector3(-60.0f, 2.0f, StraightZ), new Vector3(40.0f, 4.0f, 24.0f), null, true)
                .gameObject.AddComponent<HeadlightDetection>();
            Box("DriftZone_FarTurn", zones, new Vector3(StraightEnd + TurnRadius / 2.0f, 2.0f, 0.0f), new Vector3(TurnRadius + 20.0f, 4.0f, 2.0f * StraightZ + 20.0f), null, true)
                .gameObject.AddComponent<DriftZone>();
        }

        /// <summary>
        /// A pickup: its trigger on the root, the Spawn child whose mesh hides while it respawns,
        /// and the toxic barrel that replaces it while a toxic weapon runs.
        /// </summary>
        static void PickupBox<T>(string name, Transform parent, Vector3 position) where T : Pickup
        {
            GameObject pickup = Make(name, parent, position, typeof(T), typeof(BoxCollider));
            BoxCollider trigger = pickup.GetComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.center = new Vector3(0.0f, 0.75f, 0.0f);
            trigger.size = new Vector3(3.0f, 1.5f, 3.0f);

            GameObject spawn = Make("Spawn", pickup.transform, typeof(Spawn));
            GameObject geometry = Make("Geometry", spawn.transform, new Vector3(0.0f, 1.0f, 0.0f));
            GameObject mesh = Make("Mesh", geometry.transform, typeof(MeshRenderer));
            GameObject barrel = Make("ToxicBarrel", pickup.transform, typeof(ToxicBarrel), typeof(MeshRenderer));

            T script = pickup.GetComponent<T>();
            Set(script, "PickupGeometryRoot", geometry);
            Set(script, "NormalWeaponMesh", mesh);
            Set(script, "ToxicBarrelPickup", barrel.GetComponent<ToxicBarrel>());
            Set(script, "NormalPickupAudio", Clip(typeof(T) == typeof(SpeedPickup) ? "SpeedPickup" : "WeaponPickup", 0.5f));
            Set(script, "ToxicPickupAudio", Clip("ToxicPickup", 0.5f));
            Set(script, "LocalSpawnPosition", new Vector3(0.0f, 1.0f, 0.0f));
        }

        /// <summary>Gameplay's scene references: lights, level audio, sky and scenery, signs and prefabs.</summary>
        static void SetUpGameplay(Gameplay gameplay, Transform root, GameObject scenery, WeaponManager weapons)
        {
            Transform gantry = Make("GridLights", root, new Vector3(StartLineX, 6.0f, -StraightZ)).transform;
            GridLights[] lights = new GridLights[3];
            for (int i = 0; i < lights.Length; ++i)
            {
                lights[i] = Make("GridLight_" + i, gantry, new Vector3(0.0f, 0.0f, -8.0f + 8.0f * i), typeof(GridLights)).GetComponent<GridLights>();
                Set(lights[i], "LightsOn", new[]
                {
                    Make("Red", lights[i].transform, new Vector3(0.0f, 1.0f, 0.0f), typeof(Light)),
                    Make("Amber", lights[i].transform, typeof(Light)),
                    Make("Green", lights[i].transform, new Vector3(0.0f, -1.0f, 0.0f), typeof(Light)),
                });
            }
            gameplay.GridLightObjects = lights;

            Transform audio = Make("LevelAudio", root).transform;
            AudioSource ambience = Karts.Audio("Ambience", audio, Clip("Ambience", 60.0f), true);
            AudioSource music = Karts.Audio("Music", audio, null, true);
            music.gameObject.AddComponent<GameMusic2D>();
            Set(gameplay, "LevelAudio", new[] { ambience, music });
            Set(gameplay, "GridStartAudio", new[]
            {
                Karts.Audio("GridBeep", gantry, Clip("GridBeep", 0.5f), false),
                Karts.Audio("GridGo", gantry, Clip("GridGo", 1.0f), false),
            });
            gameplay.FinalLapClip = Clip("FinalLap", 2.0f);

            Set(gameplay, "SkyboxGameObject", root.Find("Skybox").GetComponent<MeshRenderer>());
            Set(gameplay, "SceneryRootObject", scenery);
            gameplay.SceneryFloor = root.Find("Floor").GetComponent<MeshRenderer>();
            Set(gameplay, "WrongWaySign", Make("WrongWaySign", root, typeof(MeshRenderer)));
            Set(gameplay, "WaitingForPlayersBoardObject", Engine.Asset(WaitingBoard));
            Set(gameplay, "WeaponPrefab", Get(weapons, "MissilePrefab"));
            Set(gameplay, "MinePrefab", Get(weapons, "MinePrefab"));
        }

        /// <summary>The board over the grid that tells the tutorial's goal (or that players are awaited).</summary>
        static GameObject WaitingBoard()
        {
            GameObject board = Make("WaitingForPlayersBoard", null, typeof(WaitingForPlayersBoard));
            GameObject canvas = Make("Canvas", board.transform, typeof(Canvas));
            Set(board.GetComponent<WaitingForPlayersBoard>(), "Canvas", canvas);
            Set(board.GetComponent<WaitingForPlayersBoard>(), "DisplayText", Make("Text", canvas.transform, typeof(Text)).GetComponent<Text>());
            return board;
        }

        /// <summary>The weapon prefabs WeaponManager pools, its impact effects and the toxic sound.</summary>
        static WeaponManager Weapons(WeaponManager manager)
        {
            Set(manager, "MissilePrefab", Engine.Asset(() => Missile("Missile", false)));
            Set(manager, "ReversePrefab", Engine.Asset(() => Missile("Reverse", true)));
            Set(manager, "MinePrefab", Engine.Asset(Mine));
            Set(manager, "StingerPrefab", Engine.Asset(Stinger));
            Set(manager, "ToxicPrefab", Engine.Asset(() => Make("Toxic", null, typeof(ToxicWeapon))));
            Set(manager, "ShieldPrefab", Engine.Asset(() => Make("Shield", null, typeof(ShieldWeapon))));
            Set(manager, "NitroPrefab", Engine.Asset(() => Make("Nitro", null, typeof(NitroWeapon))));
            Set(manager, "BombheadPrefab", Engine.Asset(Bomb));
            Set(manager, "PortalPrefab", Engine.Asset(Portal));
            Set(manager, "BeehivePrefab", Engine.Asset(Beehive));
            Set(manager, "ShockwavePrefab", Engine.Asset(Shockwave));
            Set(manager, "ToxicFireAudio", Karts.Audio("ToxicFireAudio", manager.transform, Clip("ToxicFire", 1.0f), false));
            Set(manager, "MissileExplosionData", Impact("MissileExplosion", true));
            Set(manager, "MineExplosionData", Impact("MineExplosion", false));
            Set(manager, "ReverseExplosionData", Impact("ReverseExplosion", true));
            return manager;
        }

        static WeaponManager.ImpactData Impact(string name, bool attach)
        {
            ParticleSystem effect = Engine.Asset(() => Make(name, null, typeof(ParticleSystem))).GetComponent<ParticleSystem>();
            effect.duration = 1.0f;
            return new WeaponManager.ImpactData { ExplosionPrefab = effect, AttachToEntity = attach };
        }

        /// <summary>
        /// The homing rocket (or the reverse-controls rocket): a kinematic trigger that the script
        /// flies along the track, with launch, flight and impact sounds on children.
        /// </summary>
        static GameObject Missile(string name, bool reverse)
        {
            GameObject missile = Make(name, null, typeof(WeaponFiring), typeof(Rigidbody), typeof(SphereCollider), typeof(MeshRenderer));
            missile.GetComponent<Rigidbody>().isKinematic = true;
            missile.GetComponent<Rigidbody>().useGravity = false;
            missile.GetComponent<SphereCollider>().isTrigger = true;
            // Homing eases after the kart and trails it by about speed / 18: the trigger reaches that far.
            missile.GetComponent<SphereCollider>().radius = 1.5f;
            WeaponFiring firing = missile.GetComponent<WeaponFiring>();
            Set(firing, "IsReverseWeapon", reverse);
            Set(firing, "RocketLaunchAudio", Karts.Audio("LaunchAudio", missile.transform, Clip("RocketLaunch", 1.0f), false));
            Set(firing, "RocketFlightAudio", Karts.Audio("FlightAudio", missile.transform, Clip("RocketFlight", 2.0f), true));
            Set(firing, "RocketImpactAudio", Karts.Audio("ImpactAudio", missile.transform, Clip("RocketImpact", 1.0f), false));
            return missile;
        }

        static GameObject Mine()
        {
            GameObject mine = Make("Mine", null, typeof(Mine_Proximity), typeof(AudioSource), typeof(MeshRenderer));
            mine.GetComponent<AudioSource>().playOnAwake = false;
            Mine_Proximity proximity = mine.GetComponent<Mine_Proximity>();
            Set(proximity, "MineImpactAudio", Karts.Audio("ImpactAudio", mine.transform, Clip("MineExplode", 1.0f), false));
            Set(proximity, "MineImpactSFX", new[] { Clip("MineDrop_0", 0.5f), Clip("MineDrop_1", 0.5f) });
            return mine;
        }

        /// <summary>The stinger strip: a low trigger that StingerWeapon widens across the track.</summary>
        static GameObject Stinger()
        {
            GameObject stinger = Make("Stinger", null, typeof(StingerWeapon), typeof(AudioSource));
            stinger.GetComponent<AudioSource>().playOnAwake = false;
            GameObject strip = Make("StingerRoot", stinger.transform, typeof(StingerCollision), typeof(BoxCollider), typeof(MeshRenderer));
            BoxCollider trigger = strip.GetComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.center = new Vector3(0.0f, 0.25f, 0.0f);
            trigger.size = new Vector3(1.0f, 0.5f, 0.5f);
            StingerWeapon weapon = stinger.GetComponent<StingerWeapon>();
            Set(weapon, "StingerRoot", strip);
            Set(weapon, "ExpandSFX", Clip("StingerExpand", 0.5f));
            Set(weapon, "RetractSFX", Clip("StingerRetract", 0.5f));
            StingerCollision collision = strip.GetComponent<StingerCollision>();
            Set(collision, "ParentWeapon", weapon);
            Set(collision, "StingerPop", Karts.Audio("PopAudio", strip.transform, null, false));
            Set(collision, "StingerPopSFX", new[] { Clip("StingerPop_0", 0.3f), Clip("StingerPop_1", 0.3f) });
            return stinger;
        }

        static GameObject Bomb()
        {
            GameObject bomb = Make("Bombhead", null, typeof(BombheadWeapon), typeof(Rigidbody), typeof(SphereCollider), typeof(MeshRenderer));
            bomb.GetComponent<SphereCollider>().isTrigger = true;
            bomb.GetComponent<SphereCollider>().radius = 0.25f;
            Set(bomb.GetComponent<BombheadWeapon>(), "BombExplosionAudio", Karts.Audio("ExplosionAudio", bomb.transform, Clip("BombExplosion", 2.0f), false));
            return bomb;
        }

        static GameObject Portal()
        {
            GameObject portal = Make("Portal", null, typeof(PortalWeapon));
            GameObject entrance = Make("PortalEntrance", portal.transform, typeof(PortalCollision), typeof(BoxCollider), typeof(MeshRenderer));
            entrance.GetComponent<BoxCollider>().isTrigger = true;
            // Raised on the track's centre line, the gate spans the track so a kart in any lane drives into it.
            entrance.GetComponent<BoxCollider>().size = new Vector3(20.0f, 4.0f, 1.0f);
            Set(entrance.GetComponent<PortalCollision>(), "WeaponParent", portal.GetComponent<PortalWeapon>());
            Set(portal.GetComponent<PortalWeapon>(), "PortalObjectEntrance", entrance);
            Set(portal.GetComponent<PortalWeapon>(), "PortalObjectExit", Make("PortalExit", portal.transform, typeof(MeshRenderer)));
            return portal;
        }

        static GameObject Beehive()
        {
            GameObject hive = Make("Beehive", null, typeof(BeeWeapon));
            Set(hive.GetComponent<BeeWeapon>(), "BeeHiveObject", Make("Hive", hive.transform, typeof(MeshRenderer)));
            Bee bee = Make("Bee", null, typeof(Bee), typeof(MeshRenderer)).GetComponent<Bee>();
            Set(bee, "BeeAudio", Karts.Audio("BuzzAudio", bee.transform, Clip("Buzz", 1.0f), true));
            Set(hive.GetComponent<BeeWeapon>(), "BeePrefab", bee);
            return hive;
        }

        static GameObject Shockwave()
        {
            GameObject wave = Make("Shockwave", null, typeof(ShockwaveWeapon));
            ShockwaveWeapon weapon = wave.GetComponent<ShockwaveWeapon>();
            Set(weapon, "ShockwaveAI", Make("ShockwaveAI", wave.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>());
            Set(weapon, "ShockwavePlayer", Make("ShockwavePlayer", wave.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>());
            GameObject geometry = Make("Geometry", wave.transform);
            Set(weapon, "GeometryRoot", geometry);
            Set(weapon, "Sphere", Make("Sphere", geometry.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>());
            Set(weapon, "Quad", Make("Quad", geometry.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>());
            Set(weapon, "Cylinder", Make("Cylinder", geometry.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>());
            return wave;
        }

        /// <summary>The exhaust PlayerManager fits to each kart: idle, driving and two kinds of smoke.</summary>
        static GameObject Exhaust()
        {
            GameObject exhaust = Make("Exhaust", null, typeof(KartExhaust));
            KartExhaust script = exhaust.GetComponent<KartExhaust>();
            foreach (string list in new[] { "IdleExhaustList", "DrivingExhaustList", "BadSmokeExhaustList", "ToxicSmokeExhaustList" })
            {
                string name = list.Replace("ExhaustList", string.Empty);
                Set(script, list, new[] { Make(name, exhaust.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>() });
            }
            return exhaust;
        }

        /// <summary>One skid mark of PlayerManager's pool.</summary>
        static GameObject SkidTrailPrefab()
        {
            GameObject skid = Make("SkidTrail", null, typeof(SkidTrail), typeof(MeshRenderer));
            Set(skid.GetComponent<SkidTrail>(), "persistTime", 5.0f);
            Set(skid.GetComponent<SkidTrail>(), "fadeDuration", 2.0f);
            return skid;
        }

        /// <summary>Replay camera points round the track, one over each straight and each turn.</summary>
        static void Replay(Transform root)
        {
            GameObject replay = Make("ReplaySystem", root, typeof(ReplaySystem));
            Vector3[] points = { new Vector3(0.0f, 10.0f, -130.0f), new Vector3(250.0f, 10.0f, 0.0f), new Vector3(0.0f, 10.0f, 130.0f), new Vector3(-250.0f, 10.0f, 0.0f) };
            ReplayCamera[] cameras = Array.ConvertAll(points, p => Make("ReplayCamera", replay.transform, p, typeof(ReplayCamera)).GetComponent<ReplayCamera>());
            foreach (ReplayCamera camera in cameras)
            {
                camera.DetectionRange = 150.0f;
            }
            Set(replay.GetComponent<ReplaySystem>(), "CameraPoints", cameras);
            replay.GetComponent<ReplaySystem>().PlayerCarSpeedForReplay = 40.0f;
        }

        /// <summary>The HUD hung from the player's head (the picked kit's rig, which the head turns), and the race position board.</summary>
        static void Hud(Transform root)
        {
            GameObject hud = Make("HUD", root, typeof(UIHUDManager));
            Make("HUD Panel", hud.transform, typeof(Canvas));
            Set(hud.GetComponent<UIHUDManager>(), "attachToObject", CameraManager.Instance.GetCurrentCamera().gameObject);

            GameObject board = Make("PositionBoard", root, new Vector3(StartLineX, 4.0f, -StraightZ - 14.0f), typeof(PositionBoard));
            Set(board.GetComponent<PositionBoard>(), "PositionText", Make("PositionText", board.transform, typeof(TextMesh)).GetComponent<TextMesh>());
            Set(board.GetComponent<PositionBoard>(), "TotalRacersText", Make("TotalRacersText", board.transform, typeof(TextMesh)).GetComponent<TextMesh>());
        }

        /// <summary>
        /// The results scene Gameplay loads into itself: the podium slots the finishers are put on,
        /// the trophy, and the results board, all hidden until the race ends.
        /// </summary>
        static void Results()
        {
            GameObject root = Make("ResultsRoot");
            GameObject manager = Make("ResultsManager", root.transform, typeof(ResultsManager), typeof(AudioSource));
            manager.GetComponent<AudioSource>().playOnAwake = false;
            ResultsManager results = manager.GetComponent<ResultsManager>();

            GameObject scenery = Make("ResultsScenery", root.transform, new Vector3(0.0f, 0.0f, 400.0f));
            Locator[] podium = new Locator[8];
            for (int i = 0; i < podium.Length; ++i)
            {
                podium[i] = Make("Podium_" + i, scenery.transform, new Vector3(-14.0f + 4.0f * i, 0.0f, 0.0f), typeof(Locator)).GetComponent<Locator>();
                podium[i].transform.rotation = Quaternion.LookRotation(-Vector3.forward);
            }
            Set(results, "GridPositions", podium);
            GameObject trophy = Make("WinnerTrophy", scenery.transform, typeof(MeshRenderer), typeof(RotateAndBob));
            trophy.SetActive(false);
            Set(results, "WinnerTrophy", trophy);
            Set(results, "ResultsScenery", scenery);
            Set(results, "GreenlightRoot", Make("Greenlight", scenery.transform));
            Set(results, "Timer", Make("ResultsTimer", scenery.transform, typeof(ResultsTimer), typeof(MeshRenderer)).GetComponent<ResultsTimer>());
            Board(scenery.transform, podium.Length);
        }

        /// <summary>
        /// The board's columns: a header then one text row per finisher; the winner panel's second
        /// child names the champion.
        /// </summary>
        static void Board(Transform parent, int rows)
        {
            GameObject boardObject = Make("ResultsBoard", parent, new Vector3(0.0f, 6.0f, 6.0f), typeof(ResultsBoard));
            ResultsBoard board = boardObject.GetComponent<ResultsBoard>();
            GameObject canvas = Make("Canvas", boardObject.transform, typeof(Canvas));
            Set(board, "CanvasObj", canvas.GetComponent<Canvas>());
            foreach (string column in new[] { "Pos", "Driver", "Time", "Avg", "ChampionPoints" })
            {
                GameObject columnObject = Make(column, canvas.transform);
                Make("Header", columnObject.transform, typeof(Text)).GetComponent<Text>().text = column;
                for (int i = 1; i <= rows; ++i)
                {
                    Make("Row_" + i, columnObject.transform, typeof(Text));
                }
                Set(board, column + "Obj", columnObject);
            }
            GameObject winner = Make("Winner", canvas.transform);
            Make("Title", winner.transform, typeof(Text)).GetComponent<Text>().text = "Champion";
            Make("Name", winner.transform, typeof(Text));
            Set(board, "WinnerObj", winner);
            Set(board, "TracksRemainingObj", Make("TracksRemaining", canvas.transform, typeof(Text)));
            MeshRenderer[] colours = new MeshRenderer[rows];
            for (int i = 0; i < rows; ++i)
            {
                colours[i] = Make("Colour_" + (i + 1), canvas.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            }
            Set(board, "ColourIndicator", colours);
        }
    }
}
