// The start's "status" line: prints what a person would see at a glance, from the game's own
// state (the state GameEntry is in, the race's order, laps and speeds).
using System;
using System.Linq;
using UnityEngine;

namespace Example
{
    public static class Status
    {
        public static void Print()
        {
            GameEntry entry = GameEntry.Instance;
            Console.WriteLine("[status] frame " + Time.frameCount + ", " + (entry ? entry.GetCurrentState().ToString() : "no GameEntry")
                + (Application.loadedLevelName != "" ? ", scene " + Application.loadedLevelName : ""));
            if (FEMManager.Instance)
                Console.WriteLine("[status] front end: " + FEMManager.Instance.CurrentOption);
            if (!Gameplay.Instance || !PlayerManager.Instance) return;
            Console.WriteLine("[status] race: " + Gameplay.Instance.GetGameplayState() + (Gameplay.Instance.RaceStarted() ? ", started" : "")
                + (Gameplay.Instance.RaceFinished() ? ", finished" : ""));
            foreach (Player player in PlayerManager.Instance.GetPlayerList().Where(p => p).OrderBy(p => p.CurrentRaceOrder))
            {
                KartController kart = player.GetComponent<KartController>();
                Console.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "[status]   {0}. {1,-10} {2,-5} lap {3}  speed {4,5:F1}  at {5}  {6}",
                    player.CurrentRaceOrder + 1, player.GetDisplayName(), player.GetPlayerType(), player.GetCurrentLap(),
                    kart ? kart.CurrentSpeed : 0f, player.transform.position, player.PlayerFinishState));
            }
        }
    }
}
