/*
 * Translates named game actions such as "Steering" or "Button A" into physical controller input
 * names and reads them. A Merge.MSDK controller is read when one is connected, and Unity's Input
 * axes and buttons otherwise. Every query first calls RemapInputString, which returns up to four
 * physical names and writes per-name inversion flags into the shared m_invertedMapping field; a
 * committed player rebind overrides the per-pad default tables in InputDataEntry. Rebinding has
 * two steps: SetMappedInputSetup stages choices and SetMappedGameInput commits them. LateUpdate
 * records which raw inputs are held, so WaitForAnyInput reports only fresh presses while a rebind
 * is being captured.
 */
using UnityEngine;
using System.Xml.Serialization;

public class InputRemapper : MonoBehaviour
{
    /// <summary>
    /// Each value's position must match the entry at the same index in JoypadInputName, because
    /// RemapInputString casts a value to int and indexes that table; e.g. X_Axis is 21 and reads "X
    /// Axis".
    /// </summary>
    public enum JoypadInput
    {
        joystick_button_0,
        joystick_button_1,
        joystick_button_2,
        joystick_button_3,
        joystick_button_4,
        joystick_button_5,
        joystick_button_6,
        joystick_button_7,
        joystick_button_8,
        joystick_button_9,
        joystick_button_10,
        joystick_button_11,
        joystick_button_12,
        joystick_button_13,
        joystick_button_14,
        joystick_button_15,
        joystick_button_16,
        joystick_button_17,
        joystick_button_18,
        joystick_button_19,
        joystick_button_20,
        X_Axis,
        Y_Axis,
        Third_Axis,
        Fourth_Axis,
        Fifth_Axis,
        Sixth_Axis,
        Seventh_Axis,
        Eighth_Axis,
        Ninth_Axis,
        Tenth_Axis,
        Eleventh_Axis,
        Twelfth_Axis,
        Thirteenth_Axis,
        Fourteenth_Axis,
        Fifteenth_Axis,
        Sixteenth_Axis,
        Seventeenth_Axis,
        Eighteenth_Axis,
        Ninteenth_Axis,
        Twentieth_Axis,
        Esc
    }

    /// <summary>
    /// Physical input names in enum order, 42 entries. WaitForAnyInput and LateUpdate scan all of
    /// them, and both treat a name as an axis when it contains "Axis" and as a button otherwise, so
    /// "Esc" is handled as a button.
    /// </summary>
    private string[] JoypadInputName = { "joystick button 0", "joystick button 1", "joystick button 2", "joystick button 3", "joystick button 4", "joystick button 5", "joystick button 6", "joystick button 7", "joystick button 8", "joystick button 9", "joystick button 10", "joystick button 11", "joystick button 12", "joystick button 13", "joystick button 14", "joystick button 15", "joystick button 16", "joystick button 17", "joystick button 18", "joystick button 19", "joystick button 20", "X Axis", "Y Axis", "3rd Axis", "4th Axis", "5th Axis", "6th Axis", "7th Axis", "8th Axis", "9th Axis", "10th Axis", "11th Axis", "12th Axis", "13th Axis", "14th Axis", "15th Axis", "16th Axis", "17th Axis", "18th Axis", "19th Axis", "20th Axis", "Esc" };
    /// <summary>
    /// Labels of the nine rebindable actions. Awake copies each into the matching staged slot, and
    /// these labels are the keys RemapInputString compares against, so only these action names can
    /// be overridden by a rebind.
    /// </summary>
    public string[] ConfigureControllerText = { "Horn", "Weapon", "SpeedBoost", "Acceleration", "Brake", "Steer Left", "Steer Right", "Quit Menu", "Recentre View" };

    /// <summary>
    /// One default binding: a physical input and whether its reading is negated before use.
    /// </summary>
    [System.Serializable]
    private struct PadInput
    {
        public JoypadInput Input;
        public bool Inverted;
    }

    /// <summary>
    /// Default bindings for one pad. Each action may hold up to four PadInput entries, since
    /// RemapInputString copies them into a four-slot array and a fifth would throw
    /// IndexOutOfRangeException. "Recentre View" reads Select and "Quit Menu" reads Start.
    /// </summary>
    [System.Serializable]
    private struct InputData
    {
        public string JoypadID;
        public PadInput[] Horn;
        public PadInput[] Weapon;
        public PadInput[] SpeedBoost;
        public PadInput[] Acceleration;
        public PadInput[] Brake;
        public PadInput[] Steering;
        public PadInput[] Button_A;
        public PadInput[] Button_B;
        public PadInput[] Button_X;
        public PadInput[] Button_Y;
        public PadInput[] DPad_Vertical;
        public PadInput[] DPad_Horizontal;
        public PadInput[] Select;
        public PadInput[] Start;
    };

    /// <summary>
    /// A player's rebind of one action: the action label, the chosen physical input (null until
    /// rebound) and whether the axis was captured in its negative direction.
    /// </summary>
    public struct RemappedGameInput
    {
        public string gameInput;
        public string remappedInput;
        public bool isNegative;
    }

    private const bool ENABLE_INPUT_TEST = false;

    /// <summary>
    /// Per-pad default tables set in the Inspector; only the entry at m_currentJoypadID is
    /// consulted.
    /// </summary>
    [SerializeField]
    private InputData[] InputDataEntry;

    /// <summary>
    /// Set by the first Awake to run; later instances leave it unchanged.
    /// </summary>
    public static InputRemapper Instance = null;

    /// <summary>
    /// Inversion flags parallel to the array RemapInputString returns. Each lookup overwrites them,
    /// so they describe only the most recent query.
    /// </summary>
    private bool[] m_invertedMapping;
    private bool m_controllerFound = false;
    private string m_currentJoypadIDString = string.Empty;
    private int m_currentJoypadID = 0;
    /// <summary>
    /// Held state of each JoypadInputName entry as seen at the end of the previous frame; allocated
    /// in Start and written by LateUpdate.
    /// </summary>
    private bool[] m_prevInput = null;

    /// <summary>
    /// Staged rebinds edited by SetMappedInputSetup. Nothing reads them for gameplay until
    /// SetMappedGameInput copies them into m_remappedGameInput, which RemapInputString consults.
    /// Both arrays hold nine slots in ConfigureControllerText order.
    /// </summary>
    private RemappedGameInput[] m_remappedGameInputSetup = new RemappedGameInput[9];
    private RemappedGameInput[] m_remappedGameInput = new RemappedGameInput[9];

    public void SetControllerFound(bool set)
    {
        m_controllerFound = set;
    }

    public bool ControllerFound()
    {
        return m_controllerFound;
    }

    /// <summary>
    /// Returns the first input in table order that became active this frame, for capturing a
    /// rebind. Inputs held at the previous LateUpdate are skipped, so a stick still pushed from the
    /// last capture is not captured again. A direction needs the axis beyond ±0.5, while LateUpdate
    /// treats anything outside ±0.1 as held; e.g. a stick at 0.3 neither triggers nor clears.
    /// Requires Start to have allocated m_prevInput.
    /// </summary>
    public bool WaitForAnyInput(ref string inputName, ref bool isNegative)
    {
        for(int i = 0; i < JoypadInputName.Length; ++i)
        {
            if (m_prevInput[i])
            {
                continue;
            }

            if(Input.GetButtonDown(JoypadInputName[i]))
            {
                inputName = JoypadInputName[i];
                isNegative = false;
                return true;
            }
            else if(Input.GetAxis(JoypadInputName[i]) > 0.5f)
            {
                inputName = JoypadInputName[i];
                isNegative = false;
                return true;
            }
            else if(Input.GetAxis(JoypadInputName[i]) < -0.5f)
            {
                inputName = JoypadInputName[i];
                isNegative = true;
                return true;
            }
        }

        // Both outputs are cleared when nothing new is pressed, so the caller sees an empty name
        // rather than a stale one.
        inputName = string.Empty;
        isNegative = false;
        return false;
    }

    /// <summary>
    /// Updates the first staged slot whose label equals gameInput; an unknown label changes
    /// nothing. The change affects input reads only after SetMappedGameInput.
    /// </summary>
    public void SetMappedInputSetup(string gameInput, string remappedInput, bool isNegative)
    {
        for(int i = 0; i < m_remappedGameInputSetup.Length; ++i)
        {
            if (m_remappedGameInputSetup[i].gameInput == gameInput)
            { 
                m_remappedGameInputSetup[i].remappedInput = remappedInput;
                m_remappedGameInputSetup[i].isNegative = isNegative;
                break;
            }
        }
    }

    /// <summary>
    /// Commits all nine staged rebinds at once, field by field, so later edits to the staging array
    /// leave the live bindings alone until the next commit.
    /// </summary>
    public void SetMappedGameInput()
    {
        for(int i = 0; i < m_remappedGameInputSetup.Length; ++i)
        {
            m_remappedGameInput[i].gameInput = m_remappedGameInputSetup[i].gameInput;
            m_remappedGameInput[i].remappedInput = m_remappedGameInputSetup[i].remappedInput;
            m_remappedGameInput[i].isNegative = m_remappedGameInputSetup[i].isNegative;
        }
    }

    /// <summary>
    /// Reads the live rebind at a slot index in ConfigureControllerText order (0 to 8). mappedInput
    /// is null for an action never rebound.
    /// </summary>
    public void GetMappedGameInput(int index, ref string mappedInput, ref bool isNegative)
    {
        mappedInput = m_remappedGameInput[index].remappedInput;
        isNegative = m_remappedGameInput[index].isNegative;
    }

    /// <summary>
    /// Selects the first InputDataEntry table for default bindings.
    /// </summary>
    public void SetCurrentJoypad(string joypadID)
    {
        m_currentJoypadID = 0;
    }

    /// <summary>
    /// Returns the first non-zero reading among the action's bound inputs after applying each one's
    /// inversion flag, or 0 when all read zero or the action has no bindings. Example: Steering
    /// bound to "X Axis" and an inverted "4th Axis"; X reads 0 and 4th reads 0.6, so -0.6 is
    /// returned. A rebound action has one input, inverted when it was captured in the negative
    /// direction.
    /// </summary>
    public float GetAxis(string gameInputString)
    {
        string[] gameInput = RemapInputString(gameInputString, ref m_invertedMapping);

        // When the Merge.MSDK singleton exists, its directional inputs can answer certain actions
        // directly, before any bound input is read.
        if (Merge.Singleton<Merge.MSDK>.Instance!=null)
        {
            // DPad Vertical reports +1 or -1 only on the frame the Left or Right input is
            // released; on other frames it falls through to the bound inputs.
            if (gameInputString == "DPad Vertical")
            {
                if (Merge.MergeInput.GetInputUp(Merge.MergeInput.InputType.Left))  //Forward
                    return 1.0f;
                else if(Merge.MergeInput.GetInputUp(Merge.MergeInput.InputType.Right))    //Reverse
                    return -1.0f;
            }
            else if(gameInputString == "Steer Left" && GameSystem.Instance && GameSystem.Instance.UsingDibberDabbers &&
                Merge.MergeInput.GetInput(Merge.MergeInput.InputType.Left) )
            {
                // Steer Left and Steer Right each give a fixed full deflection, +1 and -1, while
                // the matching direction is held with dibber dabbers in use.
                return 1.0f;
            }
            else if(gameInputString == "Steer Right" && GameSystem.Instance && GameSystem.Instance.UsingDibberDabbers &&
                Merge.MergeInput.GetInput(Merge.MergeInput.InputType.Right))
            {
                return -1.0f;
            }
        }

        for (int i = 0; i < gameInput.Length; ++i)
        {
            if (gameInput[i] != null)
            {
                float value;
                // A connected Merge controller is read from controller 0 by the name
                // RemapInputString chose for it; otherwise Unity's named axis is read.
                if (GameSystem.Instance.MergeControllerConnected)
                {
                    value = Merge.Singleton<Merge.MSDK>.Instance.GetController(0).GetAxis(gameInput[i]);

                    // On this controller DPad Horizontal resolves to the same "Vertical" name as
                    // steering, and its reading is negated here.
                    if(gameInputString == "DPad Horizontal")
                    {
                        value = -value;
                    }
                }
                else
                {
                    value = Input.GetAxis(gameInput[i]);
                }

				value = m_invertedMapping[i] ? -value : value;

                // Mathf.Approximately treats tiny readings as zero, so a resting input lets the
                // next binding answer.
                if (!Mathf.Approximately(value, 0.0f))
                {
                    return value;
                }
            }
        }
     
        return 0.0f;
    }

    /// <summary>
    /// True while the Merge.MSDK singleton exists and MergeInput reports a double input;
    /// GetButtonDown treats that as a press of Button A.
    /// </summary>
    public bool UsingDoubleDibberDabbers()
    {
        if (Merge.Singleton<Merge.MSDK>.Instance != null && Merge.MergeInput.GetDoubleInput())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reports whether any bound input is pressed. Buttons use Unity's press-frame test, but a
    /// bound axis counts on every frame it sits beyond 0.1 in its mapped direction, and the dibber
    /// dabber Steer Left or Steer Right overrides return true on every frame the direction is held.
    /// Example: Brake rebound to "3rd Axis" captured negative gives true when that axis reads -0.4
    /// and false at 0.4.
    /// </summary>
    public bool GetButtonDown(string gameInputString)
    {
        string[] gameInput = RemapInputString(gameInputString, ref m_invertedMapping);

        if (Merge.Singleton<Merge.MSDK>.Instance != null)
        {
            if (gameInputString == "Button A" && UsingDoubleDibberDabbers())
            {
                return true;
            }
            
            if(GameSystem.Instance != null && GameSystem.Instance.UsingDibberDabbers)
            {
                if(gameInputString == "Steer Left" && Merge.MergeInput.GetInput(Merge.MergeInput.InputType.Left))
                {
                    return true;
                }
                else if(gameInputString == "Steer Right" && Merge.MergeInput.GetInput(Merge.MergeInput.InputType.Right))
                {
                    return true;
                }
            }
        }

        for (int i = 0; i < gameInput.Length; ++i)
        {
            if (gameInput[i] != null)
            {
                if (GameSystem.Instance.MergeControllerConnected)
                {
                    if (Merge.Singleton<Merge.MSDK>.Instance.GetController(0).GetButtonDown(gameInput[i]))
                    {
                        return true;
                    }
                }
                else if(gameInput[i].Contains("Axis"))
                {
                    // Here the inversion flag selects which direction counts as pressed instead of
                    // negating a value.
                    if (m_invertedMapping[i] && Input.GetAxis(gameInput[i]) < -0.1f)
                    {
                        return true;
                    }
                    else if (!m_invertedMapping[i] && Input.GetAxis(gameInput[i]) > 0.1f)
                    {
                        return true;
                    }
                }
                else if (Input.GetButtonDown(gameInput[i]))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true if any bound input was released this frame. Unlike GetButtonDown it has no
    /// Merge.MSDK overrides and no axis handling; every bound name is queried as a button.
    /// </summary>
    public bool GetButtonUp(string gameInputString)
    {
        string[] gameInput = RemapInputString(gameInputString, ref m_invertedMapping);

        for (int i = 0; i < gameInput.Length; ++i)
        {
            if (gameInput[i] != null)
            {
                if (GameSystem.Instance.MergeControllerConnected)
                {
                    if (Merge.Singleton<Merge.MSDK>.Instance.GetController(0).GetButtonUp(gameInput[i]))
                    {
                        return true;
                    }
                }
                else if (Input.GetButtonUp(gameInput[i]))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Held-state counterpart of GetButtonUp with the same lookup: true if any bound input is down
    /// this frame.
    /// </summary>
    public bool GetButton(string gameInputString)
    {
        string[] gameInput = RemapInputString(gameInputString, ref m_invertedMapping);

        for (int i = 0; i < gameInput.Length; ++i)
        {
            if (gameInput[i] != null)
            {
                if (GameSystem.Instance.MergeControllerConnected)
                {
                    if (Merge.Singleton<Merge.MSDK>.Instance.GetController(0).GetButton(gameInput[i]))
                    {
                        return true;
                    }
                }
                else if (Input.GetButton(gameInput[i]))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Must run before any query. It allocates the four inversion flags RemapInputString writes and
    /// seeds the nine staged slots with their labels, which SetMappedGameInput later copies into
    /// the live slots.
    /// </summary>
    void Awake()
    {
        if (!Instance)
        {
            Instance = this;
        }

        m_invertedMapping = new bool[4];
        m_remappedGameInputSetup[0].gameInput = ConfigureControllerText[0];
        m_remappedGameInputSetup[1].gameInput = ConfigureControllerText[1];
        m_remappedGameInputSetup[2].gameInput = ConfigureControllerText[2];
        m_remappedGameInputSetup[3].gameInput = ConfigureControllerText[3];
        m_remappedGameInputSetup[4].gameInput = ConfigureControllerText[4];
        m_remappedGameInputSetup[5].gameInput = ConfigureControllerText[5];
        m_remappedGameInputSetup[6].gameInput = ConfigureControllerText[6];
        m_remappedGameInputSetup[7].gameInput = ConfigureControllerText[7];
        m_remappedGameInputSetup[8].gameInput = ConfigureControllerText[8];
    }

    void Start()
    {
        // Sized to match JoypadInputName, because WaitForAnyInput and LateUpdate index both arrays
        // by the same position.
        m_prevInput = new bool[JoypadInputName.Length];
    }

    void Update()
    {
    }

    /// <summary>
    /// Returns a new four-slot array of physical input names for an action, null where unused, and
    /// writes the matching inversion flags. An unknown action yields all nulls, so the readers
    /// return 0 or false. With a Merge controller connected each action has one fixed name and no
    /// flags are written.
    /// </summary>
    private string[] RemapInputString(string inputString, ref bool[] invertedMapping)
    {
        string[] gameInput = new string[4];

        if (GameSystem.Instance.MergeControllerConnected)
        {
            switch (inputString)
            {
            case "Horn":
                gameInput[0] = "Horizontal";
                break;
            case "Weapon":
                gameInput[0] = "Trigger1";
                break;
            case "SpeedBoost":
                gameInput[0] = "up";
                break;
            case "Acceleration":
                gameInput[0] = "square";
                break;
            case "Brake":
                gameInput[0] = "down";
                break;
            case "Steering":
            case "Steer Left":
            case "Steer Right":
                gameInput[0] = "Vertical";
                break;
            case "Button A":
                gameInput[0] = "square";
                break;
            case "Button B":
                gameInput[0] = "up";
                break;
            case "Button X":
                gameInput[0] = "Trigger1";
                break;
            case "Button Y":
                gameInput[0] = "Trigger2";
                break;
            case "DPad Vertical":
                gameInput[0] = "Horizontal";
                break;
            case "DPad Horizontal":
                gameInput[0] = "Vertical";
                break;
            case "Select":
                gameInput[0] = "z";
                break;
            case "Quit Menu":
                gameInput[0] = "circle";
                break;
            case "DebugToggle":
                gameInput[0] = "Trigger2";
                break;
            default:
                break;
            }
        }
        else
        {
            // A live rebind takes precedence over the defaults, and the method returns with that
            // single name.
            for(int i = 0; i < m_remappedGameInput.Length; ++i)
            {
                // An action not yet rebound has a null remappedInput and falls through to its
                // default binding below.
                if(inputString == m_remappedGameInput[i].gameInput && m_remappedGameInput[i].remappedInput != null)
                {
                    gameInput[0] = m_remappedGameInput[i].remappedInput;
                    // Only axes carry a direction, so a button rebind is never inverted even if
                    // isNegative was set.
                    invertedMapping[0] = false;
                    if(gameInput[0] != null && gameInput[0].Contains("Axis"))
                    {
                        invertedMapping[0] = m_remappedGameInput[i].isNegative;
                    }

                    return gameInput;
                }
            }

            // Defaults come from the selected pad's table; each action copies its bindings in
            // order, up to four.
            switch (inputString)
            {
                case "Horn":
                    for (int i = 0; i < InputDataEntry[m_currentJoypadID].Horn.Length; ++i)
                    {
                        gameInput[i] = JoypadInputName[(int)InputDataEntry[m_currentJoypadID].Horn[i].Input];
                        invertedMapping[i] = InputDataEntry[m_currentJoypadID].Horn[i].Inverted;
                    }
                    break;
                case "Weapon":
                    for (int i = 0; i < InputDataEntry[m_currentJoypadID].Weapon.Length; ++i)
                    {
                        gameInput[i] = JoypadInputName[(int)InputDataEntry[m_currentJoypadID].Weapon[i].Input];
                        invertedMapping[i] = InputDataEntry[m_currentJoypadID].Weapon[i].Inverted;
                    }
                    break;
                case "SpeedBoost":
                    for (int i = 0; i < InputDataEntry[m_currentJoypadID].SpeedBoost.Length; ++i)
                    {
                        gameInput[i] = JoypadInputName[(int)InputDataEntry[m_currentJoypadID].SpeedBoost[i].Input];
                        invertedMapping[i] = InputDataEntry[m_currentJoypadID].SpeedBoost[i].Inverted;
                    }
                    break;
                case "Acceleration":
                    for (int i = 0; i < InputDataEntry[m_currentJoypadID].Acceleration.Length; ++i)
                    {
                        gameInput[i] = JoypadInputName[(int)InputDataEntry[m_currentJoypadID].Acceleration[i].Input];
                        invertedMapping[i] = InputDataEntry[m_currentJoypadID].Acceleration[i].Inverted;
                    }
                    break;
                case "Brake":
                    for (int i = 0; i < InputDataEntry[m_currentJoypadID].Brake.Length; ++i)
                    {
                        gameInput[i] = JoypadInputName[(int)InputDataEntry[m_currentJoypadID].Brake[i].Input];
                        invertedMapping[i] = InputDataEntry[m_currentJoypadID].Brake[i].Inverted;
                    }
                    break;
                // Steering, Steer Left and Steer Right all take the Steering bindings.
                case "Steering":
                case "Steer Left":
                case "Steer Right":
                    for (int i = 0; i < InputDataEntry[m_currentJoypadID].Steering.Length; ++i)
                    {
                        gameInput[i] = JoypadInputName[(int)InputDataEntry[m_currentJoypadID].Steering[i].Input];
                        invertedMapping[i] = InputDataEntry[m_currentJoypadID].Steering[i].Inverted;
                    }
                    break;
                case "Button A":
                    for (int i = 0; i < InputDataEntry[m_currentJoypadID].Button_A.Length; ++i)
                    {
                        gameInput[i] = JoypadInputName[(int)InputDataEntry[m_currentJoypadID].Button_A[i].Input];
                        invertedMapping[i] = InputDataEntry[m_currentJoypadID].Button_A[i].Inverted;
                    }
                    break;
                case "Button B":
                    for (int i = 0; i < InputDataEntry[m_currentJoypadID].Button_B.Length; ++i)
                    {
                        gameInput[i] = JoypadInputName[(int)InputDataEntry[m_currentJoypadID].Button_B[i].Input];
                        invertedMapping[i] = InputDataEntry[m_currentJoypadID].Button_B[i].Inverted;
                    }
                    break;
                case "Button X":
                    for (int i = 0; i < InputDataEntry[m_currentJoypadID].Button_X.Length; ++i)
                    {
                        gameInput[i] = JoypadInputName[(int)InputDataEntry[m_currentJoypadID].Button_X[i].Input];
                        invertedMapping[i] = InputDataEntry[m_currentJoypadID].Button_X[i].Inverted;
                    }
                    break;
                case "Button Y":
                    for (int i = 0; i < InputDataEntry[m_currentJoypadID].Button_Y.Length; ++i)
                    {
                        gameInput[i] = JoypadInputName[(int)InputDataEntry[m_currentJoypadID].Button_Y[i].Input];
                        invertedMapping[i] = InputDataEntry[m_currentJoypadID].Button_Y[i].Inverted;
                    }
                    break;
                case "DPad Vertical":
                    for (int i = 0; i < InputDataEntry[m_currentJoypadID].DPad_Vertical.Length; ++i)
                    {
                        gameInput[i] = JoypadInputName[(int)InputDataEntry[m_currentJoypadID].DPad_Vertical[i].Input];
                        invertedMapping[i] = InputDataEntry[m_currentJoypadID].DPad_Vertical[i].Inverted;
                    }
                    break;
                case "DPad Horizontal":
                    for (int i = 0; i < InputDataEntry[m_currentJoypadID].DPad_Horizontal.Length; ++i)
                    {
                        gameInput[i] = JoypadInputName[(int)InputDataEntry[m_currentJoypadID].DPad_Horizontal[i].Input];
                        invertedMapping[i] = InputDataEntry[m_currentJoypadID].DPad_Horizontal[i].Inverted;
                    }
                    break;
                // Recentre View reads the Select table and Quit Menu the Start table. "Select" and
                // "Start" have no case of their own, so those names get no default bindings.
                case "Recentre View":
                    for (int i = 0; i < InputDataEntry[m_currentJoypadID].Select.Length; ++i)
                    {
                        gameInput[i] = JoypadInputName[(int)InputDataEntry[m_currentJoypadID].Select[i].Input];
                        invertedMapping[i] = InputDataEntry[m_currentJoypadID].Select[i].Inverted;
                    }
                    break;
                case "Quit Menu":
                    for (int i = 0; i < InputDataEntry[m_currentJoypadID].Start.Length; ++i)
                    {
                        gameInput[i] = JoypadInputName[(int)InputDataEntry[m_currentJoypadID].Start[i].Input];
                        invertedMapping[i] = InputDataEntry[m_currentJoypadID].Start[i].Inverted;
                    }
                    break;
                default:
                    break;
            }
        }

        return gameInput;
    }

    /// <summary>
    /// Records each raw input's held state after all Update calls, so that in the next frame
    /// WaitForAnyInput ignores inputs already active. An axis counts as held outside the range -0.1
    /// to 0.1; e.g. 0.05 clears it and -0.2 sets it.
    /// </summary>
    void LateUpdate()
    {
        for (int i = 0; i < JoypadInputName.Length; ++i)
        {
            if (JoypadInputName[i].Contains("Axis"))
            {
                if (Input.GetAxis(JoypadInputName[i]) > -0.1f && Input.GetAxis(JoypadInputName[i]) < 0.1f)
                {
                    m_prevInput[i] = false;
                }
                else
                {
                    m_prevInput[i] = true;
                }
            }
            else
            {
                m_prevInput[i] = Input.GetButton(JoypadInputName[i]);
            }
        }
    }
}
