// The start's "status" line, continued: what the results stage, the championship, bombhead rounds,
// replay cameras, the tutorial, the quit dialog and the occlusion zones show, read from the game's
// own state. Each part prints only while it is on.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class Rounds
    {
        public static void Print()
        {
            ProfileManager profile = ProfileManager.Instance;
            if (FTUE.Instance && profile && (profile.FTUE == 1 || FTUE.Instance.State != FTUE.FTUEState.None))
                Console.WriteLine("[status] tutorial: " + FTUE.Instance.State + ", profile FTUE " + profile.FTUE + Targets());
            ChampionshipMode cup = GameSystem.Instance ? GameSystem.Instance.GetChampionshipMode() : null;
            if (cup && cup.ModeInProgress())
                Console.WriteLine("[status] championship: " + cup.GetTrophyType() + " cup, track " + (cup.CurrentTrackProgress() + 1)
                    + " (" + GameEntry.Instance.GetLoadedTrack().Name + "), " + cup.TracksRemaining() + " remaining");
            if (QuitMenu.Instance && QuitMenu.Instance.InProgress())
                Console.WriteLine("[status] quit dialog: '" + ((TextMesh)Build.Get(QuitMenu.Instance, "QuitText")).text + "'"
                    + (QuitMenu.Instance.QuitInProgress() ? ", quitting" : "") + Time());
            if (!Gameplay.Instance || !PlayerManager.Instance) return;
            if (GameSystem.Instance.BombHeadMode && BombheadMode.Instance)
                Console.WriteLine("[status] bombhead round: " + Build.Get(BombheadMode.Instance, "m_ruleState") + Bombs());
            if (ReplaySystem.Instance && ReplaySystem.Instance.enabled)
                Console.WriteLine("[status] replay: " + ReplayView());
            Occlusion();
            Results();
        }

        /// <summary>The practice balloons: which one floats, where.</summary>
        static string Targets()
        {
            FTUETargets targets = UnityEngine.Object.FindObjectOfType<FTUETargets>();
            if (!targets) return "";
            GameObject[] balloons = (GameObject[])Build.Get(targets, "Targets");
            return ", balloons: " + string.Join(", ", balloons.Select(b => b.name + (b.activeSelf ? " shown at " + b.transform.position : " hidden")));
        }

        static string Time()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, ", time scale {0}, game delta {1:F4}, paused {2}",
                UnityEngine.Time.timeScale, GameTime.Instance.DeltaTime(), GameTime.Instance.IsPaused());
        }

        /// <summary>Who wears the bomb and how long its fuse has left.</summary>
        static string Bombs()
        {
            var holders = PlayerManager.Instance.GetPlayerList().Where(p => p && p.GetComponent<BombheadBehaviour>().enabled)
                .Select(p => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} holds the bomb, {1:F1} s left",
                    p.GetDisplayName(), (float)Build.Get(p.GetComponent<BombheadBehaviour>(), "m_timer") - UnityEngine.Time.time));
            return holders.Any() ? ", " + string.Join(", ", holders) : ", nobody holds the bomb";
        }

        /// <summary>The camera point that has the switchable camera, where the camera is and what it looks at.</summary>
        static string ReplayView()
        {
            GameObject target = (GameObject)Build.Get(ReplaySystem.Instance, "Target");
            Camera camera = CameraManager.Instance.GetCameraByType(CameraManager.CameraType.SwitchAbleCameras).GetComponent<Camera>();
            ReplayCamera[] points = (ReplayCamera[])Build.Get(ReplaySystem.Instance, "CameraPoints");
            string active = string.Join(",", points.Select((p, i) => p.enabled ? "point " + i : null).Where(s => s != null));
            return (active.Length > 0 ? active : "no point") + " in range of " + (target ? target.name + " at " + target.transform.position : "no target")
                + ", camera at " + camera.transform.position + " facing " + camera.transform.forward;
        }

        /// <summary>The scenery blocks the zones show or hide, and where the culling camera stands.</summary>
        static void Occlusion()
        {
            OcclusionZoneManager zones = Gameplay.Instance.GetComponent<OcclusionZoneManager>();
            Camera cull = zones ? (Camera)Build.Get(zones, "m_cullCam") : null;
            GameObject scenery = GameObject.Find("SceneryRoot");
            if (!cull || !scenery || !scenery.activeInHierarchy) return;
            Console.WriteLine("[status] occlusion: camera at " + cull.transform.position + ", scenery "
                + string.Join(", ", scenery.GetComponentsInChildren<MeshRenderer>().Select(r => r.name + (r.enabled ? " shown" : " hidden"))));
        }

        /// <summary>The results board's rows as they read, the standings, the trophy, the timer's cut-off and the points in the profile.</summary>
        static void Results()
        {
            ResultsManager results = ResultsManager.Instance;
            ResultsBoard board = UnityEngine.Object.FindObjectOfType<ResultsBoard>();
            if (!results || !board || !((Canvas)Build.Get(board, "CanvasObj")).gameObject.activeInHierarchy) return;
            List<string> rows = new List<string>();
            GameObject driver = (GameObject)Build.Get(board, "DriverObj"), time = (GameObject)Build.Get(board, "TimeObj");
            GameObject points = (GameObject)Build.Get(board, "ChampionPointsObj"), winner = (GameObject)Build.Get(board, "WinnerObj");
            GameObject remaining = (GameObject)Build.Get(board, "TracksRemainingObj");
            for (int i = 1; driver.activeInHierarchy && i < driver.transform.childCount; ++i)
            {
                string name = driver.transform.GetChild(i).GetComponent<Text>().text;
                if (name.Length == 0 || name.StartsWith("-")) continue;
                string value = points.activeInHierarchy ? points.transform.GetChild(i).GetComponent<Text>().text + " pts"
                    : time.activeInHierarchy ? time.transform.GetChild(i).GetComponent<Text>().text : "";
                rows.Add(i + ". " + name + " " + value);
            }
            string title = winner.activeInHierarchy ? "champion " + winner.transform.GetChild(1).GetComponent<Text>().text
                : points.activeInHierarchy ? "standings" : "results";
            Console.WriteLine("[status] board (" + title + "): " + string.Join(" | ", rows)
                + (remaining && remaining.activeInHierarchy ? " | " + remaining.GetComponent<Text>().text : "")
                + (((GameObject)Build.Get(results, "WinnerTrophy")).activeInHierarchy ? " | trophy shown" : "") + " | timer cut-off "
                + ((ResultsTimer)Build.Get(results, "Timer")).GetComponent<Renderer>().material.GetFloat("_Cutoff").ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
            Console.WriteLine("[status] points in the profile: " + string.Join(", ", PlayerManager.Instance.GetPlayerList()
                .Select((p, i) => p ? p.GetDisplayName() + " " + Points(i) : null).Where(s => s != null)));
        }

        static int Points(int index) { return ProfileManager.Instance.GetPlayerData(index).m_championPoints; }

        /// <summary>
        /// The "bombhead" line: the online room is switched off, so the start stands in for it
        /// choosing a bomb-head round, as FEMManager's room does: bomb-head mode on, the Tracks
        /// file's bomb track loaded.
        /// </summary>
        public static void Bombhead()
        {
            TrackList tracks = GameSystem.Instance.GetTrackListing();
            GameSystem.Instance.BombHeadMode = true;
            for (int i = 0; i < tracks.GetTotalTracks(); ++i)
            {
                if (tracks.GetTrackByIndex(i).BombTrack && !tracks.GetTrackByIndex(i).DebugTrack)
                {
                    GameEntry.Instance.SetTrackToLoad(tracks.GetTrackByIndex(i));
                    GameEntry.Instance.LoadGame();
                    return;
                }
            }
        }

        /// <summary>
        /// The "replay" line: what the game's debug entry does, the replay turned on mid-race for
        /// the first racer and the switchable camera shown.
        /// </summary>
        public static void Replay()
        {
            Gameplay.Instance.EnableReplay();
            ReplaySystem.Instance.DebugEnableReplaySystem();
        }
    }
}
