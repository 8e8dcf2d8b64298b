// The front end scene (FEMMain), built in code as its scene file would hold it: the room the player
// stands in, with the options opened by gazing at them (FEMManager), their menus, the TV with the
// tutorial and credits, the radio, the tablet and the customisation corner.
using UnityEngine;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    public static class FrontEnd
    {
        /// <summary>Metres from the eye to each option; its menu grows 1 m nearer.</summary>
        const float OptionDistance = 4f;
        static readonly Vector3 EyeHeight = new Vector3(0f, 1.2f, 0f);

        public static void Register()
        {
            Engine.RegisterScene("FEMMain", Create);
        }

        /// <summary>
        /// FEMRoot (GameEntry destroys it by that name, FEMManager finds it by it) carries FEMManager
        /// with the AudioSource and EnvList it gets from its own object. The rig stands at the camera
        /// locator facing +z; the options stand around it at eye height, by yaw (`look YAW 0`):
        /// Customise -80, Championship -40, TV +40, Race +80, Radio +120. Straight ahead is empty; the
        /// tablet lies ahead and below (`look 0 35`).
        /// </summary>
        static void Create()
        {
            GameObject root = Make("FEMRoot", null, typeof(FEMManager), typeof(AudioSource), typeof(EnvList));
            FEMManager fem = root.GetComponent<FEMManager>();

            Set(fem, "CameraLocator", Make("CameraLocator", root.transform, EyeHeight, typeof(Locator)).GetComponent<Locator>());
            Set(fem, "m_FEMSpeechSource", Make("Speech", root.transform, typeof(AudioSource)).GetComponent<AudioSource>());
            Set(fem, "MenuPopUp", Clip("MenuPopUp"));
            Set(fem, "MenuClosed", Clip("MenuClosed"));
            Set(fem, "OptionHighlight", Clip("OptionHighlight"));
            Set(fem, "OptionSelect", Clip("OptionSelect"));
            Set(fem, "MenuBack", Clip("MenuBack"));
            Set(fem, "LetsRaceClip", Clip("LetsRaceClip", 2f));
            Set(fem, "WelcomeShortClip", Clip("WelcomeShortClip", 3f));

            GameObject hint = Make("MenuHint", root.transform, typeof(MenuHint), typeof(MeshRenderer));
            Set(hint.GetComponent<MenuHint>(), "SaveSpinner", Make("SaveSpinner", hint.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>());
            Set(fem, "MenuHintObj", hint.GetComponent<MenuHint>());

            GameObject scenery = Make("Scenery", root.transform, EyeHeight);
            Set(fem, "SceneryRoot", scenery);
            Transform menus = Make("Menus", root.transform).transform;
            Locator[] menuLocators = new Locator[5];    // indexed by FEMOption, Customise to Championship

            menuLocators[(int)FEMManager.FEMOption.Customise] = CustomiseCorner(fem, scenery.transform, menus);
            menuLocators[(int)FEMManager.FEMOption.Championship] = Option(fem, "Championship", "ChampionshipObject", -40f, scenery.transform, "FEM_Championship");
            menuLocators[(int)FEMManager.FEMOption.TV] = TVCorner(fem, scenery.transform, root.transform);
            menuLocators[(int)FEMManager.FEMOption.Race] = Option(fem, "Race", "RaceObject", 80f, scenery.transform, "FEM_Race");
            menuLocators[(int)FEMManager.FEMOption.Radio] = RadioCorner(fem, scenery.transform, menus);
            Set(fem, "OptionLocators", menuLocators);
            TabletOnTable(scenery.transform);
            SystemParts.FrontEnd(scenery.transform);

            // The race menu also lists environments and tracks: a title row and three below it,
            // the scroll bar's knob (its first child) moving down the list.
            MenuPlane race = Menu("MenuTrophy", menus, 4);
            race.ScrollBar = Make("ScrollBar", race.transform, new Vector3(0.7f, 0f, 0f), typeof(MeshRenderer));
            Make("Knob", race.ScrollBar.transform, typeof(MeshRenderer));
            Set(fem, "MenuTrophy", race);
            Set(fem, "MenuChampionship", Menu("MenuChampionship", menus, 4));

            OnlineParts(fem, root.transform);
            PointerUI.Create(root);
        }

        // ----- the options around the room -----

        /// <summary>
        /// An option opened by gazing at it (layer FrontendScenery): its collider, the larger _Hold
        /// collider FEMManager swaps in while the menu is open so reading it keeps it open, a sign,
        /// and the locator its menu grows at. Returns the locator.
        /// </summary>
        static Locator Option(FEMManager fem, string name, string field, float yaw, Transform scenery, string sign)
        {
            GameObject group = Make(name, scenery, Quaternion.Euler(0f, yaw, 0f) * new Vector3(0f, 0f, OptionDistance));
            group.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
            Set(fem, field, Box(field, group.transform, Vector3.zero, new Vector3(1.2f, 1.2f, 0.2f), "FrontendScenery"));
            BoxCollider hold = Box(field + "_Hold", group.transform, Vector3.zero, new Vector3(2.4f, 2.4f, 0.2f), "FrontendScenery");
            hold.gameObject.SetActive(false);
            Set(fem, field + "_Hold", hold);
            Label("Sign", group.transform, new Vector3(0f, 0.8f, 0f), sign);
            return Make("MenuLocator", group.transform, new Vector3(0f, 0f, -1f), typeof(Locator)).GetComponent<Locator>();
        }

        /// <summary>
        /// The customisation corner: the toy kart showing the profile's colours, and its menu. Rows
        /// are name, speed, laps, horn, configure controller, then the four colour rows with their
        /// swatches; the name row is also the text the keyboard types into. The titles are
        /// translated; the configure texts replace the name while the controller is set up.
        /// </summary>
        static Locator CustomiseCorner(FEMManager fem, Transform scenery, Transform menus)
        {
            Locator at = Option(fem, "Customise", "CustomiseObject", -80f, scenery, "FEM_Customise");
            GameObject toy = Make("ToyKart", at.transform.parent, new Vector3(0f, -0.8f, -0.5f), typeof(ToyKartColours));
            Set(toy.GetComponent<ToyKartColours>(), "Driver", Make("Driver", toy.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>());
            Set(toy.GetComponent<ToyKartColours>(), "Kart", Make("Kart", toy.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>());

            MenuPlane menu = Menu("MenuCustomise", menus, 0);
            Transform t = menu.transform;
            GameObject[] options = new GameObject[9];
            for (int i = 0; i < options.Length; ++i)
            {
                options[i] = Line("Option" + i, t, new Vector3(0.2f, 0.45f - 0.1f * i, 0f)).gameObject;
            }
            GameObject[] swatches = new GameObject[4];
            for (int i = 0; i < swatches.Length; ++i)
            {
                swatches[i] = Make("Swatch" + i, t, new Vector3(0.6f, -0.05f - 0.1f * i, 0f), typeof(MeshRenderer));
            }
            TextMesh name = options[0].GetComponent<TextMesh>();
            Set(fem, "CustomiseMenuOptions", options);
            Set(fem, "CustomiseMenuQuads", swatches);
            Set(fem, "NameText", name);
            Set(fem, "KeyBoardText", name);
            Set(fem, "NameTitle", Label("NameTitle", t, new Vector3(-0.5f, 0.45f, 0f), "FEM_Name"));
            Set(fem, "SpeedTitle", Label("SpeedTitle", t, new Vector3(-0.5f, 0.35f, 0f), "FEM_Speed").gameObject);
            menu.ExtraText = new[] { Label("LapsTitle", t, new Vector3(-0.5f, 0.25f, 0f), "FEM_Laps"), Label("HornTitle", t, new Vector3(-0.5f, 0.15f, 0f), "FEM_Horn") };
            menu.Arrows = new[] { Make("ArrowLeft", t, new Vector3(-0.1f, 0f, 0f), typeof(MeshRenderer)), Make("ArrowRight", t, new Vector3(0.5f, 0f, 0f), typeof(MeshRenderer)) };

            TextMesh configureTitle = Line("ConfigureTitle", t, new Vector3(0f, 0.45f, 0f), "Configure Controller");
            TextMesh configureInput = Line("ConfigureInput", t, new Vector3(0f, 0.35f, 0f));
            configureTitle.gameObject.SetActive(false);
            configureInput.gameObject.SetActive(false);
            Set(fem, "ConfigureTitle", configureTitle);
            Set(fem, "ConfigureInput", configureInput);
            Set(fem, "LockedQuadCustom", Make("LockedQuad", t, typeof(MeshRenderer)));
            Set(fem, "KeyBoardObj", KeyboardPanel(t));
            Set(fem, "CustomiseMenuPlane", menu);
            return at;
        }

        /// <summary>
        /// The on-screen keyboard, hidden until the name row is chosen: five rows of keys with as
        /// many keys as Keyboard's tables name, each a collider on layer Keyboard whose first child
        /// is its label. With the menu grown at the customise locator, a key at (x, y) in the
        /// keyboard is gazed at by `look` -80 + atan(x / 3) degrees of yaw, -atan((y + 0.1) / 3) of pitch.
        /// </summary>
        static Keyboard KeyboardPanel(Transform menu)
        {
            GameObject board = Make("Keyboard", menu, new Vector3(0f, 0.1f, -0.02f), typeof(Keyboard));
            int[] keysInRow = { 13, 13, 11, 11, 2 };
            GameObject[] rows = new GameObject[keysInRow.Length];
            for (int r = 0; r < rows.Length; ++r)
            {
                rows[r] = Make("Row" + r, board.transform, new Vector3(0f, 0.2f - 0.1f * r, 0f));
                for (int k = 0; k < keysInRow[r]; ++k)
                {
                    BoxCollider key = Box("Key" + k, rows[r].transform, new Vector3(-0.6f + 0.1f * k, 0f, 0f), new Vector3(0.09f, 0.09f, 0.02f), "Keyboard");
                    Line("Label", key.transform, Vector3.zero);
                }
            }
            Keyboard keyboard = board.GetComponent<Keyboard>();
            Set(keyboard, "Row", rows);
            Set(keyboard, "KeyHighlighter", Make("KeyHighlighter", board.transform, typeof(MeshRenderer)));
            board.SetActive(false);
            return keyboard;
        }

        /// <summary>
        /// The TV: gazing at it is the TV option (ReplayObject). Its screen shows the tutorial
        /// presenter or the credits, which stand in a studio out of view that the credits camera rig
        /// films; its speaker plays the tutorial's lines, with subtitles below the screen.
        /// </summary>
        static Locator TVCorner(FEMManager fem, Transform scenery, Transform root)
        {
            Locator at = Option(fem, "TV", "ReplayObject", 40f, scenery, "FEM_Credits");
            Transform tv = at.transform.parent;
            fem.TVScreen = Make("Screen", tv, new Vector3(0f, 0f, -0.05f), typeof(MeshRenderer));
            fem.TVAudioSource = Make("Speaker", tv, typeof(AudioSource)).GetComponent<AudioSource>();

            GameObject subtitles = Make("Subtitles", tv, new Vector3(0f, -0.8f, -0.1f), typeof(Canvas), typeof(Subtitles));
            Set(subtitles.GetComponent<Subtitles>(), "Background", Make("Background", subtitles.transform, typeof(Image)).GetComponent<Image>());
            Set(subtitles.GetComponent<Subtitles>(), "Textfield", Make("Text", subtitles.transform, typeof(Text)).GetComponent<Text>());
            fem.SubtitleUI = subtitles.GetComponent<Subtitles>();

            Transform studio = Make("TVStudio", root, new Vector3(0f, -100f, 0f)).transform;
            fem.FTUERoot = Make("FTUERoot", studio);
            fem.HelmetTransform = Make("Helmet", fem.FTUERoot.transform, typeof(MeshRenderer)).transform;
            fem.CreditsRoot = Make("CreditsRoot", studio, new Vector3(5f, 0f, 0f));
            CreditsScreen(fem.CreditsRoot.transform);
            return at;
        }

        /// <summary>
        /// The scrolling credits, the first child of CreditsRoot (FTUE finds it there). Each line
        /// style is an inactive template text with its shadow text as first child, copied per line.
        /// </summary>
        static void CreditsScreen(Transform creditsRoot)
        {
            GameObject screen = Make("Credits", creditsRoot, typeof(Credits));
            foreach (string style in new[] { "Title0", "Title1", "Title2", "Title2_Name1", "Title2_Name2" })
            {
                TextMesh template = Line(style, screen.transform, Vector3.zero);
                Line("Shadow", template.transform, new Vector3(0.002f, -0.002f, 0.001f));
                template.gameObject.SetActive(false);
                Set(screen.GetComponent<Credits>(), style, template);
            }
        }

        /// <summary>
        /// The radio: its speaker plays the front end's music (Radio turns it down during the
        /// tutorial), and its menu has music and effects volume rows, each with a slider below.
        /// </summary>
        static Locator RadioCorner(FEMManager fem, Transform scenery, Transform menus)
        {
            Locator at = Option(fem, "Radio", "RadioObject", 120f, scenery, "FEM_Radio");
            GameObject speaker = Make("Speaker", at.transform.parent, typeof(AudioSource), typeof(GameMusic3D), typeof(Radio));
            speaker.GetComponent<AudioSource>().clip = Clip("RadioMusic", 120f);
            speaker.GetComponent<AudioSource>().loop = true;

            MenuPlane menu = Menu("MenuRadio", menus, 4);
            menu.SliderObject = new[] { VolumeSlider("MusicSlider", menu.transform, menu.MenuText[1]), VolumeSlider("SFXSlider", menu.transform, menu.MenuText[3]) };
            Set(fem, "MenuRadio", menu);
            return at;
        }

        /// <summary>A slider on a menu row; FEMManager moves its level along x with the volume.</summary>
        static FEMSlider VolumeSlider(string name, Transform menu, TextMesh row)
        {
            FEMSlider slider = Make(name, menu, row.transform.localPosition, typeof(FEMSlider), typeof(MeshRenderer)).GetComponent<FEMSlider>();
            slider.SliderLevel = Make("Level", slider.transform, typeof(MeshRenderer));
            return slider;
        }

        /// <summary>
        /// The tablet on the table ahead: battery and clock on its screen (the Merge screen shows
        /// while no pad is found). Gazing at its quad (layer MenuHint) makes the gaze pointer small.
        /// </summary>
        static void TabletOnTable(Transform scenery)
        {
            GameObject go = Make("Tablet", scenery, Quaternion.Euler(35f, 0f, 0f) * new Vector3(0f, 0f, 1f), typeof(Tablet));
            go.transform.localRotation = Quaternion.Euler(35f, 0f, 0f);
            Tablet tablet = go.GetComponent<Tablet>();
            Set(tablet, "TabletObject", Box("Body", go.transform, new Vector3(0f, 0f, 0.02f), new Vector3(0.3f, 0.2f, 0.02f), "FrontendScenery").gameObject);
            Box("Quad-Tablet", go.transform, Vector3.zero, new Vector3(0.28f, 0.18f, 0.01f), "MenuHint");

            GameObject screen = Make("Screen", go.transform, typeof(MeshRenderer));
            Set(tablet, "TabletScreen", screen);
            Set(tablet, "ClockText", Make("Clock", screen.transform, typeof(Text)).GetComponent<Text>());
            Set(tablet, "BatteryText", Make("Battery", screen.transform, typeof(Text)).GetComponent<Text>());
            Set(tablet, "BatteryLevel", Make("BatteryLevel", screen.transform, typeof(Image)).GetComponent<Image>());
            Set(tablet, "TabletMerge", Make("ScreenMerge", go.transform, typeof(MeshRenderer)));
        }

        /// <summary>
        /// Online play is switched off; FEMManager still finds the room (turned off when the front end
        /// opens offline), the screen it asks for its OnlineTrackScreen, and the online lock quad.
        /// </summary>
        static void OnlineParts(FEMManager fem, Transform root)
        {
            GameObject online = Make("Online", root);
            GameObject room = Make("OnlineRoom", online.transform);
            room.SetActive(false);
            Set(fem, "OnlineRoom", room);
            Set(fem, "OnlineScreen", Make("OnlineScreen", online.transform));
            Set(fem, "LockedQuadOnline", Make("LockedQuad", online.transform, typeof(MeshRenderer)));
        }

        // ----- pieces -----

        /// <summary>
        /// A menu panel, off until FEMManager grows it, with rows of text top to bottom and a
        /// nine-slice background whose collider (layer MenuHint) puts the gaze pointer on the panel.
        /// Its lists start empty, as the editor leaves them.
        /// </summary>
        static MenuPlane Menu(string name, Transform parent, int rows)
        {
            GameObject go = Make(name, parent, typeof(MenuPlane));
            MenuPlane menu = go.GetComponent<MenuPlane>();
            menu.MenuText = new TextMesh[rows];
            for (int i = 0; i < rows; ++i)
            {
                menu.MenuText[i] = Line("Row" + i, go.transform, new Vector3(0f, 0.3f - 0.15f * i, 0f));
            }
            menu.SliderObject = new FEMSlider[0];
            menu.Arrows = new GameObject[0];
            menu.ExtraText = new TextMesh[0];

            GameObject background = Make("Background", go.transform, new Vector3(0f, 0f, 0.05f), typeof(NineSliceQuad), typeof(BoxCollider));
            background.layer = LayerMask.NameToLayer("MenuHint");
            background.GetComponent<BoxCollider>().size = new Vector3(1.6f, 1.2f, 0.02f);
            GameObject[] slices = new GameObject[9];
            for (int i = 0; i < slices.Length; ++i)
            {
                slices[i] = Make("Slice" + i, background.transform, typeof(MeshRenderer));
            }
            Set(background.GetComponent<NineSliceQuad>(), "NineSlices", slices);

            go.SetActive(false);
            return menu;
        }

        /// <summary>A 3D text; its renderer is what FEMManager blinks on the highlighted row.</summary>
        static TextMesh Line(string name, Transform parent, Vector3 localPosition, string text = "")
        {
            TextMesh mesh = Make(name, parent, localPosition, typeof(TextMesh), typeof(MeshRenderer)).GetComponent<TextMesh>();
            mesh.text = text;
            return mesh;
        }

        /// <summary>A 3D text filled from the string table by its identifier.</summary>
        static TextMesh Label(string name, Transform parent, Vector3 localPosition, string identifier)
        {
            TextMesh mesh = Line(name, parent, localPosition);
            Set(mesh.gameObject.AddComponent<StringTranslation>(), "Identifier", identifier);
            return mesh;
        }
    }
}
