// The start's "status" line: prints what a person would see at a glance, from the game's own
// state (the state GameEntry is in, the race's order, laps and speeds).
using System;
using System.Linq;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Prints the state as lines prefixed "[status]". Many values are private fields named as
    /// strings to Build.Get, so each string must keep matching its field's name in that component.
    /// </summary>
    public static class Status
    {
        /// <summary>
        /// The frame and GameEntry line comes first, then the front end when FEMManager exists,
        /// then Rounds. The race block is last and is skipped unless both Gameplay and
        /// PlayerManager exist.
        /// </summary>
        public static void Print()
        {
            GameEntry entry = GameEntry.Instance;
            // The tests on entry and on the singletons use Unity's bool conversion, so a destroyed
            // object counts as missing. An empty scene name leaves out the scene part.
            Console.WriteLine("[status] frame " + Time.frameCount + ", " + (entry ? entry.GetCurrentState().ToString() : "no GameEntry")
                + (Application.loadedLevelName != "" ? ", scene " + Application.loadedLevelName : ""));
            if (FEMManager.Instance)
            {
                // Two lookups in a row: Get reads MenuHintObj from FEMManager, then reads
                // SaveSpinner from that object. "saving sign" is added only while the spinner's
                // object is active.
                Console.WriteLine("[status] front end: " + FEMManager.Instance.CurrentOption
                    + (((MeshRenderer)Build.Get(Build.Get(FEMManager.Instance, "MenuHintObj"), "SaveSpinner")).gameObject.activeSelf ? ", saving sign" : ""));
                FrontEnd();
            }
            Rounds.Print();
            // Rounds has already printed by this point, so leaving early outside a race still
            // shows the round state.
            if (!Gameplay.Instance || !PlayerManager.Instance) return;
            Console.WriteLine("[status] race: " + Gameplay.Instance.GetGameplayState() + (Gameplay.Instance.RaceStarted() ? ", started" : "")
                + (Gameplay.Instance.RaceFinished() ? ", finished" : "") + RaceSigns());
            // Where(p => p) drops null or destroyed players. Racers print in CurrentRaceOrder,
            // shown as order + 1, so order 0 prints as "1.".
            foreach (Player player in PlayerManager.Instance.GetPlayerList().Where(p => p).OrderBy(p => p.CurrentRaceOrder))
            {
                KartController kart = player.GetComponent<KartController>();
                // InvariantCulture keeps a decimal point in any locale. {1,-10} left-aligns the
                // name in 10 characters, and {4,5:F1} right-aligns the speed in 5 (12.345 prints "
                // 12.3"). A player without a KartController shows speed 0.
                Console.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "[status]   {0}. {1,-10} {2,-5} lap {3}  speed {4,5:F1}  at {5}  {6}",
                    player.CurrentRaceOrder + 1, player.GetDisplayName(), player.GetPlayerType(), player.GetCurrentLap(),
                    kart ? kart.CurrentSpeed : 0f, player.transform.position, player.PlayerFinishState) + Weapons(player, kart));
            }
        }

        /// <summary>
        /// The front end as the player sees it: the open menu's rows (the highlighted one between
        /// "> <"), the signs' translated text, the subtitle and the credits on the TV, the on-screen keyboard, the
        /// preview kart's colours, what the front end's speaker last played, and the saved profile.
        /// </summary>
        static void FrontEnd()
        {
            FEMManager fem = FEMManager.Instance;
            var rows = (System.Collections.Generic.List<TextMesh>)Build.Get(fem, "m_menuTextOptions");
            // The menu rows print only while an option is open and the list has rows, and only
            // rows whose objects are active in the hierarchy.
            if (fem.CurrentOption != FEMManager.FEMOption.None && rows.Count > 0)
                Console.WriteLine("[status]   menu: " + string.Join(" | ", rows.Where(r => r.gameObject.activeInHierarchy).Select(r => r.text)));
            // Signs are the TextMesh texts of every StringTranslation object that has an active
            // TextMesh. The text is labelled with the string table's current language.
            Console.WriteLine("[status]   signs (" + GameSystem.Instance.GetStringTable().GetCurrentLanguage() + "): "
                + string.Join(", ", UnityEngine.Object.FindObjectsOfType<StringTranslation>().Select(t => t.GetComponent<TextMesh>()).Where(t => t && t.gameObject.activeInHierarchy).Select(t => t.text)));
            string subtitle = ((UnityEngine.UI.Text)Build.Get(fem.SubtitleUI, "Textfield")).text;
            // An empty subtitle prints nothing.
            if (subtitle.Length > 0) Console.WriteLine("[status]   subtitle: " + subtitle);
            Credits credits = UnityEngine.Object.FindObjectOfType<Credits>();
            if (credits && credits.gameObject.activeInHierarchy && fem.CurrentOption == FEMManager.FEMOption.TV)
                Console.WriteLine("[status]   TV credits, bottom lines: " + string.Join(" / ", ((System.Collections.Generic.List<TextMesh>)Build.Get(credits, "m_textList")).Select(t => t.text).Reverse().Take(4).Reverse()));
            Keyboard keyboard = UnityEngine.Object.FindObjectOfType<Keyboard>();
            if (keyboard && keyboard.gameObject.activeInHierarchy)
            {
                GameObject key = (GameObject)Build.Get(keyboard, "m_lastKey");
                // When m_lastKey is null the gazed key shows as "none". The name is the front
                // end's KeyBoardText.
                Console.WriteLine("[status]   keyboard: gazed key " + (key ? "'" + key.GetComponent<TextMesh>().text + "'" : "none")
                    + ", name '" + ((TextMesh)Build.Get(fem, "KeyBoardText")).text + "'");
            }
            ToyKartColours toy = UnityEngine.Object.FindObjectOfType<ToyKartColours>();
            if (toy)
            {
                Material driver = ((MeshRenderer)Build.Get(toy, "Driver")).material, kart = ((MeshRenderer)Build.Get(toy, "Kart")).material;
                // The racer's two colours print as _Color2 then _Color1, and the kart's as _Color1
                // then _Color2.
                Console.WriteLine("[status]   preview kart: racer " + driver.GetColor("_Color2") + " / " + driver.GetColor("_Color1")
                    + ", kart " + kart.GetColor("_Color1") + " / " + kart.GetColor("_Color2"));
            }
            AudioSource speaker = fem.GetComponent<AudioSource>();
            if (speaker && speaker.clip) Console.WriteLine("[status]   front-end sound: " + speaker.clip.name);
            ProfileManager profile = ProfileManager.Instance;
            // Only profile 0 is shown. m_hornIndex indexes HornDataDescription directly. FTUE
            // equal to 1 prints "on", and any other value prints "done".
            ProfileManager.PlayerData data = profile.GetPlayerData(0);
            Console.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "[status]   profile: name '{0}', speed {1}, laps {2}, horn {3}, music {4:F1}, effects {5:F1}, colours [{6}], tutorial {7}",
                data.m_profileName, profile.Speed, profile.NumLaps, GameSystem.Instance.GetHornCustomisation().HornDataDescription[data.m_hornIndex].HornName,
                profile.MusicVolume, profile.SFXVolume, string.Join(",", data.m_colourIndex), profile.FTUE == 1 ? "on" : "done"));
            MergeInputModule pointer = UnityEngine.Object.FindObjectOfType<MergeInputModule>();
            // The pointer and debug-panel line prints only when no front-end option is open.
            if (pointer && fem.CurrentOption == FEMManager.FEMOption.None)
            {
                GameObject focus = (GameObject)Build.Get(pointer, "currentFocusedObject");
                Transform panel = fem.transform.Find("DebugPanel");
                Console.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "[status]   pointer at {0}; debug panel {1}, size {2}, drag tab at {3}, frame {4}; input field '{5}'",
                    focus ? focus.name : "nothing", !panel.gameObject.activeSelf ? "closed" : panel.GetComponent<Canvas>().enabled ? "shown" : "hidden", ((RectTransform)panel).sizeDelta,
                    panel.Find("DragTab").localPosition, panel.Find("Frame").GetComponent<MeshRenderer>().material.color,
                    fem.GetComponentInChildren<UnityEngine.UI.InputField>().text));
            }
            Radio radio = UnityEngine.Object.FindObjectOfType<Radio>();
            // Music volume comes from the radio's own AudioSource. The effects figure is the
            // global AudioListener volume.
            if (radio)
                Console.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "[status]   radio music volume {0:F2}, effects (listener) {1:F2}",
                    radio.GetComponent<AudioSource>().volume, AudioListener.volume));
        }

        /// <summary>The grid lights that are lit, the wrong-way sign, the HUD, and the human's dashboard (position and lap).</summary>
        static string RaceSigns()
        {
            // Only the first grid light's LightsOn array is read.
            GameObject[] lights = (GameObject[])Build.Get(Gameplay.Instance.GridLightObjects[0], "LightsOn");
            // Active light names are joined with "+", such as "Red+Amber". An empty result prints
            // "off" below.
            string lit = string.Join("+", lights.Where(l => l.activeSelf).Select(l => l.name));
            GameObject sign = (GameObject)Build.Get(Gameplay.Instance, "WrongWaySign");
            Player human = null;
            // GetHumanPlayer fills human through ref. If it stays null, the dashboard part is left
            // out.
            PlayerManager.Instance.GetHumanPlayer(ref human);
            KartDashboard dashboard = human ? human.GetComponent<KartDashboard>() : null;
            PositionBoard board = UnityEngine.Object.FindObjectOfType<PositionBoard>();
            UIHUDManager hud = UnityEngine.Object.FindObjectOfType<UIHUDManager>();
            // The HUD counts as hidden while it has a parent and as shown at the scene root. Each
            // sign's part appears only when its object is found.
            return ", lights " + (lit.Length > 0 ? lit : "off") + (sign && sign.activeSelf ? ", WRONG WAY sign" : "")
                + (hud ? ", HUD " + (hud.transform.parent ? "hidden" : "shown") : "")
                + (dashboard ? ", dashboard '" + ((TextMesh)Build.Get(dashboard, "InfoText")).text + "'" : "")
                + (board ? ", position board '" + ((TextMesh)Build.Get(board, "PositionText")).text + "/" + ((TextMesh)Build.Get(board, "TotalRacersText")).text + "'" : "");
        }

        /// <summary>The weapon a racer holds and the weapon effects on it, e.g. " | Missile, immobilised".</summary>
        static string Weapons(Player player, KartController kart)
        {
            var states = new System.Collections.Generic.List<string>();
            // Each active effect adds a word. The order here is the order they print in.
            if (player.WeaponEnabled()) states.Add(player.WeaponType.ToString());
            if (kart && kart.IsImmobilized()) states.Add("immobilised");
            if (kart && kart.IsBoostEnabled()) states.Add("boost");
            if (player.IsShieldEnabled()) states.Add("shielded");
            if (player.ToxicTimer > 0.0f) states.Add("toxic");
            if (kart && kart.ReverseControlsEnabled()) states.Add("reversed");
            // "bomb" is added only when a BombheadBehaviour is present and enabled.
            if (player.GetComponent<BombheadBehaviour>() && player.GetComponent<BombheadBehaviour>().enabled) states.Add("bomb");
            // With no effects the result is empty, so the racer's row ends without the " | "
            // separator.
            return states.Count > 0 ? " | " + string.Join(", ", states) : "";
        }
    }
}
