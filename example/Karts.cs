// The kart prefabs KartManager loads from Resources ("Karts/AIKart", "Karts/PlayerKart",
// "Karts/FEMKart"), built in code with the serialized fields their prefab files would hold. The art
// is blank placeholder: plain meshes, silent clips.
using UnityEngine;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    public static class Karts
    {
        // Layers the game's scripts test by number.
        public const int AIKartLayer = 11;
        public const int LocalPlayerLayer = 16;
        public const int PlayerCollisionLayer = 17;
        public const int IgnoreRaycastLayer = 2;

        public static void Register()
        {
            Engine.RegisterResource("Karts/AIKart", () => Kart("AIKart", false));
            Engine.RegisterResource("Karts/PlayerKart", () => Kart("PlayerKart", true));
            Engine.RegisterResource("Karts/FEMKart", () => Kart("FEMKart", true));
        }

        /// <summary>
        /// One kart: the driving scripts on the root, the model, four wheels, colliders, audio and
        /// name badge as children. A human's kart also carries the dashboard, weapon aiming and
        /// mirror. The root starts inactive: KartManager activates it once type and place are set.
        /// </summary>
        static GameObject Kart(string name, bool human)
        {
            GameObject root = Make(name, null, typeof(Rigidbody), typeof(AudioSource), typeof(Player), typeof(KartController),
                typeof(KartUserControl), typeof(VRCarAIControl), typeof(VRWaypointProgressTracker), typeof(KartSelfRighting),
                typeof(VRKartaudio), typeof(BombheadBehaviour));
            root.SetActive(false);
            Transform t = root.transform;

            // Kart physics: no gravity (the track is flat at y = 0), and the weight the start
            // boost and bumps are tuned for.
            Rigidbody body = root.GetComponent<Rigidbody>();
            body.useGravity = false;
            body.mass = 200.0f;

            // The announcer's source, on the root for Player and FTUE.
            root.GetComponent<AudioSource>().playOnAwake = false;

            Set(root.GetComponent<KartUserControl>(), "DriftData", new KartUserControl.DriftParams());
            Set(root.GetComponent<VRCarAIControl>(), "brakeCondition", VRCarAIControl.BrakeCondition.TargetDirectionDifference);

            Player player = root.GetComponent<Player>();
            KartGeometry geometry = Model(t);
            Set(player, "DefaultGeometry", geometry);
            Set(player, "FrontLeft", Wheel("Wheel_FL", t, 0, new Vector3(-0.7f, 0.3f, 0.9f), true, false));
            Set(player, "FrontRight", Wheel("Wheel_FR", t, 1, new Vector3(0.7f, 0.3f, 0.9f), true, false));
            Set(player, "BackLeft", Wheel("Wheel_RL", t, 2, new Vector3(-0.7f, 0.3f, -0.9f), false, true));
            Wheel("Wheel_RR", t, 3, new Vector3(0.7f, 0.3f, -0.9f), false, true);

            Colliders(t, human ? LocalPlayerLayer : AIKartLayer);

            player.CameraLocator = Make("CameraLocator", t, new Vector3(0.0f, 1.25f, -0.25f)).transform;
            player.MergeLocator = Make("MergeLocator", t, new Vector3(0.0f, 1.0f, 0.0f)).transform;
            player.ExhaustLocator = Make("ExhaustLocator", t, new Vector3(0.0f, 0.4f, -1.3f)).transform;
            Set(player, "HeadlightL", Make("HeadlightL", t, new Vector3(-0.5f, 0.5f, 1.2f), typeof(Light)));
            Set(player, "HeadlightR", Make("HeadlightR", t, new Vector3(0.5f, 0.5f, 1.2f), typeof(Light)));

            GameObject shield = Make("BubbleShield", t, new Vector3(0.0f, 0.6f, 0.0f), typeof(MeshRenderer));
            shield.GetComponent<MeshRenderer>().sharedMaterial.SetColor("_TintColor", new Color(0.4f, 0.8f, 1.0f, 0.5f));
            shield.SetActive(false);
            Set(player, "BubbleShieldObject", shield);

            NameTags(t, player);
            Sounds(root, player);

            // The bomb worn on the head in bomb-head rounds; its first child holds the bang.
            GameObject bomb = Make("BombHead", t, new Vector3(0.0f, 1.6f, -0.2f), typeof(MeshRenderer));
            Audio("BombExplosionAudio", bomb.transform, Clip("BombExplosion", 2.0f), false);
            bomb.SetActive(false);
            Set(root.GetComponent<BombheadBehaviour>(), "BombHeadGeometryRoot", bomb);
            Set(root.GetComponent<BombheadBehaviour>(), "HelmetRoot", geometry.Helmet);
            root.GetComponent<BombheadBehaviour>().enabled = false;

            if (human)
            {
                Cockpit(root, player);
            }
            return root;
        }

        /// <summary>The kart and driver model, under one object that hides them together.</summary>
        static KartGeometry Model(Transform kart)
        {
            KartGeometry geometry = Make("KartGeometry", kart, typeof(KartGeometry)).GetComponent<KartGeometry>();
            GameObject model = Make("Model", geometry.transform);
            geometry.ParentRenderingObject = model;
            geometry.KartRenderer = Make("KartBody", model.transform, new Vector3(0.0f, 0.4f, 0.0f), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            GameObject racer = Make("Racer", model.transform, new Vector3(0.0f, 0.6f, -0.2f), typeof(SkinnedMeshRenderer), typeof(Animator));
            geometry.RacerRenderer = racer.GetComponent<SkinnedMeshRenderer>();
            geometry.RacerAnimator = racer.GetComponent<Animator>();
            geometry.Helmet = Make("Helmet", racer.transform, new Vector3(0.0f, 0.6f, 0.0f), typeof(MeshRenderer));
            geometry.HelmetRenderer = geometry.Helmet.GetComponent<MeshRenderer>();
            geometry.KartShadow = Make("KartShadow", model.transform, typeof(MeshRenderer));
            geometry.Wheel_Front_Left = Make("Wheel_Front_Left", model.transform, new Vector3(-0.7f, 0.3f, 0.9f), typeof(MeshRenderer)).transform;
            geometry.Wheel_Front_Right = Make("Wheel_Front_Right", model.transform, new Vector3(0.7f, 0.3f, 0.9f), typeof(MeshRenderer)).transform;
            geometry.Wheel_Rear = Make("Wheel_Rear", model.transform, new Vector3(0.0f, 0.3f, -0.9f), typeof(MeshRenderer)).transform;
            return geometry;
        }

        /// <summary>A wheel collider on a direct child of the kart, as KartWheel looks for its kart.</summary>
        static KartWheel Wheel(string name, Transform kart, int index, Vector3 position, bool steerable, bool powered)
        {
            KartWheel wheel = Make(name, kart, position, typeof(KartWheel)).GetComponent<KartWheel>();
            Set(wheel, "WheelIndex", index);
            wheel.steerable = steerable;
            wheel.powered = powered;
            WheelCollider collider = wheel.GetComponent<WheelCollider>();
            collider.radius = 0.3f;
            collider.suspensionDistance = 0.1f;
            return wheel;
        }

        /// <summary>
        /// The body karts bump with (layer 11 or 16), the trigger weapons look for (layer 17), the
        /// trigger the weapon reticule's ray finds, and the buffer zone that pushes bumping karts away.
        /// </summary>
        static void Colliders(Transform kart, int bodyLayer)
        {
            Vector3 size = new Vector3(1.6f, 1.0f, 2.4f);
            Vector3 centre = new Vector3(0.0f, 0.5f, 0.0f);
            Box("Body", kart, centre, size).gameObject.layer = bodyLayer;
            Box("PlayerCollision", kart, centre, size, null, true).gameObject.layer = PlayerCollisionLayer;
            Box("TargetCollision", kart, centre, size, "TargetCollision", true);
            GameObject buffer = Box("BufferZone", kart, centre, size, null, true).gameObject;
            buffer.layer = IgnoreRaycastLayer;
            buffer.AddComponent<KartBufferZone>();
        }

        /// <summary>The floating name badge, the plate on the back and the coloured underglow.</summary>
        static void NameTags(Transform kart, Player player)
        {
            GameObject badge = Make("NameBadge", kart, new Vector3(0.0f, 2.8f, 0.0f), typeof(NameBadge), typeof(Canvas));
            player.NameObject = badge;
            Set(player, "NameField", Make("Name", badge.transform, typeof(Text)).GetComponent<Text>());
            Set(player, "NamePlate", Make("NamePlate", kart, new Vector3(0.0f, 0.7f, -1.25f), typeof(TextMesh)).GetComponent<TextMesh>());
            player.NameColours = Make("Underglow", kart, new Vector3(0.0f, 0.05f, 0.0f), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        }

        /// <summary>The kart's sound sources and clips: horn, pickups, impacts, and the engine loops.</summary>
        static void Sounds(GameObject kart, Player player)
        {
            Transform t = kart.transform;
            Set(player, "HornSource", Audio("Horn", t, null, false));
            Set(player, "LightSwitchSource", Audio("LightSwitch", t, Clip("LightSwitch", 0.3f), false));
            player.PickupAudioSource = Audio("PickupAudio", t, null, false);
            Set(player, "ImpactAudioSource", Audio("ImpactAudio", t, null, false));
            Set(player, "ShieldPowerDownAudio", Clip("ShieldPowerDown", 1.0f));
            Set(player, "StartBoostSFX", Clip("StartBoost", 1.0f));
            Set(player, "CurbImpactSFX", Clip("CurbImpact", 0.5f));
            Set(player, "EngineSplutterSFX", new[] { Clip("EngineSplutter_0", 0.5f), Clip("EngineSplutter_1", 0.5f) });
            Set(player, "SceneryImpactSFX", new[] { Clip("SceneryImpact_0", 0.5f), Clip("SceneryImpact_1", 0.5f) });
            Set(player, "KartImpactSFX", new[] { Clip("KartImpact_0", 0.5f), Clip("KartImpact_1", 0.5f) });

            VRKartaudio engine = kart.GetComponent<VRKartaudio>();
            Set(engine, "IdleAudio", Audio("IdleAudio", t, Clip("EngineIdle", 2.0f), true));
            Set(engine, "EngineAudio", Audio("EngineAudio", t, Clip("EngineRev", 2.0f), true));
            Set(engine, "SkidAudio", Audio("SkidAudio", t, Clip("Skid", 2.0f), true));
            Set(engine, "EngineOffroadAudio", Audio("OffroadAudio", t, Clip("Offroad", 2.0f), true));
            Set(engine, "BoostAudioSource", Audio("BoostAudio", t, Clip("Boost", 2.0f), true));
        }

        /// <summary>What only a human's kart shows: dashboard, weapon reticule, mirror and warnings.</summary>
        static void Cockpit(GameObject kart, Player player)
        {
            Transform t = kart.transform;
            player.MeterFillAudioSource = Audio("MeterFill", t, Clip("MeterFill", 1.0f), true);

            GameObject mirror = Make("Mirror", t, new Vector3(0.0f, 1.5f, 0.6f), typeof(MeshRenderer));
            mirror.SetActive(false);
            Set(player, "MirrorRoot", mirror.transform);
            GameObject disrupt = Make("ReverseDisrupt", t, new Vector3(0.0f, 1.25f, 0.5f), typeof(MeshRenderer));
            disrupt.SetActive(false);
            Set(player, "ReverseDisruptObject", disrupt);
            GameObject warning = Make("WarningLightFeedback", t, new Vector3(0.0f, 1.5f, 0.0f), typeof(Light));
            warning.SetActive(false);
            Set(player, "WarningLightFeedback", warning);

            KartDashboard dashboard = kart.AddComponent<KartDashboard>();
            dashboard.enabled = false;
            GameObject dash = Make("Dashboard", t, new Vector3(0.0f, 0.8f, 0.5f));
            Set(dashboard, "SpeedoNeedle", Make("SpeedoNeedle", dash.transform));
            Set(dashboard, "PickupLightBar", Make("PickupLightBar", dash.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>());
            Set(dashboard, "WarningLight", Make("WarningLight", dash.transform, typeof(MeshRenderer)));
            Set(dashboard, "WeaponLight", Make("WeaponLight", dash.transform, typeof(MeshRenderer)));
            Set(dashboard, "WeaponIconDetail", Make("WeaponIcon", dash.transform, typeof(MeshRenderer)));
            Set(dashboard, "InfoText", Make("InfoText", dash.transform, typeof(TextMesh)).GetComponent<TextMesh>());
            Set(dashboard, "WarningAudio", Audio("WarningAudio", dash.transform, Clip("Warning", 1.0f), true));

            WeaponControl weapons = kart.AddComponent<WeaponControl>();
            weapons.enabled = false;
            Set(weapons, "Player", player);
            GameObject reticule = Make("Reticule", t, new Vector3(0.0f, 1.25f, 1.35f), typeof(MeshRenderer));
            reticule.transform.localScale = Vector3.one * 0.2f;
            Set(weapons, "ReticuleObject", reticule);
            player.WeaponControlObject = weapons;
        }

        /// <summary>A sound source on its own child, started by the scripts rather than on enable.</summary>
        public static AudioSource Audio(string name, Transform parent, AudioClip clip, bool loop)
        {
            AudioSource source = Make(name, parent, typeof(AudioSource)).GetComponent<AudioSource>();
            source.clip = clip;
            source.loop = loop;
            source.playOnAwake = false;
            return source;
        }
    }
}
