// The splash scene, built in code as its scene file would hold it: the two headset kits the player
// picks between by gazing at one (SDKPicker).
using UnityEngine;
using static Example.Build;

namespace Example
{
    public static class Splash
    {
        public static void Register()
        {
            Engine.RegisterScene("Splash", Create);
        }

        /// <summary>
        /// SplashRoot (GameEntry destroys it by that name) holds the picker. The picker turns its own
        /// object off when done, so it sits on a child: GameObject.Find only finds an active root.
        /// The kits stand 3 m ahead of the rig (at the world origin, facing +z), 25 degrees either
        /// side at eye height: `look -25 0` gazes at Cardboard, `look 25 0` at Merge.
        /// </summary>
        static void Create()
        {
            GameObject root = Make("SplashRoot");
            GameObject picker = Make("SDKPicker", root.transform, typeof(SDKPicker));
            SDKPicker sdk = picker.GetComponent<SDKPicker>();

            Set(sdk, "CardboardCollider", Kit("Cardboard", picker.transform, -1.4f));
            Set(sdk, "CardboardSprite", picker.transform.Find("Cardboard/Sprite").gameObject);
            Set(sdk, "MergeCollider", Kit("Merge", picker.transform, 1.4f));
            Set(sdk, "MergeSprite", picker.transform.Find("Merge/Sprite").gameObject);
        }

        /// <summary>A kit: its collider on the layer the picker's gaze ray hits, and the sprite it grows.</summary>
        static BoxCollider Kit(string name, Transform parent, float x)
        {
            BoxCollider kit = Box(name, parent, new Vector3(x, 0f, 3f), new Vector3(1f, 1f, 0.2f), "SDKOptions");
            Make("Sprite", kit.transform, typeof(SpriteRenderer));
            return kit;
        }
    }
}
