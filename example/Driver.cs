// The start's "drive on" / "drive off" lines: a person at the pad who holds the throttle (button
// 0) and steers the human kart round the track's waypoint circuit, looking a little way ahead, for
// as long as the race is on. It only moves the pad's stick and button, as a player would.
using System;
using UnityEngine;

namespace Example
{
    public static class Driver
    {
        const float LookAhead = 25.0f;
        const float SteerPerRadian = 1.5f;

        public static bool On;
        static bool s_steering;

        /// <summary>Runs before each frame: steers while the human is racing, lets go of the pad otherwise.</summary>
        public static void Steer()
        {
            Player human = null;
            if (On && Gameplay.Instance && PlayerManager.Instance) PlayerManager.Instance.GetHumanPlayer(ref human);
            VRWaypointCircuit circuit = Gameplay.Instance ? Gameplay.Instance.GetCircuitPath() : null;
            if (!human || !circuit || human.PlayerFinishState != Player.PlayerFinishedState.None)
            {
                if (s_steering) { Input.SetAxis("X Axis", 0.0f); Input.SetButton("joystick button 0", false); }
                s_steering = false;
                return;
            }
            int from = 0, to = 0;
            float along = circuit.ConvertWaypointDistanceToDistances(circuit.GetClosestPointOnTrack(human.transform.position, ref from, ref to));
            Vector3 ahead = circuit.GetRoutePoint(along + LookAhead).position - human.transform.position;
            Vector3 forward = human.transform.forward;
            // Positive when the point ahead lies to the right; the pad's stick pushed right reads positive.
            float angle = (float)Math.Atan2(forward.z * ahead.x - forward.x * ahead.z, forward.x * ahead.x + forward.z * ahead.z);
            Input.SetAxis("X Axis", Mathf.Clamp(angle * SteerPerRadian, -1.0f, 1.0f));
            Input.SetButton("joystick button 0", true);
            s_steering = true;
        }
    }
}
