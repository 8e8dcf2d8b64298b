/*
 * Reads the shipped data (tracks, environments, string tables, credits and occlusion zones)
 * through the game's own readers and checks what the rest of the game relies on. Most tests boot
 * and then query GameSystem's loaded listings. The credits test builds a Credits screen with five
 * hidden text templates and reads its private lists through Build.Get. The occlusion test builds
 * three zones with scenery and exports them under a Swedish culture into a temporary working
 * directory. It compares that export with the shipped XML and then loads the file back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Example;
using UnityEngine;
using Xunit;

/// <summary>The shipped data files (src/Resources), each read through the game's own reader.</summary>
public class DataTests : GameTest
{
    /// <summary>
    /// The string table test reads raw rows from here, and the occlusion test points the engine at
    /// it and compares its export with the XML here.
    /// </summary>
    static readonly string Shipped = Path.Combine(AppContext.BaseDirectory, "Resources");

    [Fact]
    public void TrackListGivesEachEnvironmentItsTracksAndEachCupItsLevels()
    {
        Boot();
        TrackList tracks = GameSystem.Instance.GetTrackListing();

        // Each environment must give three tracks both in the filled list and from the count
        // method, so the two paths have to agree.
        foreach (string env in new[] { "Env1", "Env2", "Env3" })
        {
            List<TrackList.TrackData> listed = new List<TrackList.TrackData>();
            tracks.GetTracksByEnv(ref listed, env);
            Assert.Equal(3, listed.Count);
            Assert.Equal(3, tracks.GetNumTracksByEnv(env));
        }

        // Starts at -1, so the index >= 0 checks below pass only once a lookup has written a
        // position; the cup loop reuses it without resetting it.
        int index = -1;
        Assert.Equal("Green Canyon", tracks.GetTrackByString("Green Canyon", ref index).Scene);    // the tutorial's track
        Assert.True(index >= 0);
        Assert.True(tracks.GetTrackByString("Night City").EnableHeadlights);

        bool bombTrack = false;
        // Ors over every track, so this passes if at least one track that is not a debug track is
        // a bomb track.
        for (int i = 0; i < tracks.GetTotalTracks(); ++i) bombTrack |= tracks.GetTrackByIndex(i).BombTrack && !tracks.GetTrackByIndex(i).DebugTrack;
        Assert.True(bombTrack);

        // FEMManager loads each cup level by track name.
        ChampionshipMode cups = GameSystem.Instance.GetChampionshipMode();
        foreach (ChampionshipMode.TrophyGroupingType cup in new[] { ChampionshipMode.TrophyGroupingType.Rookie, ChampionshipMode.TrophyGroupingType.Amateur, ChampionshipMode.TrophyGroupingType.Pro })
        {
            // Each of the three cups must name MaxLevelsPerTrophy levels, and each name must
            // resolve to a track in the listing.
            for (int i = 0; i < ChampionshipMode.MaxLevelsPerTrophy; ++i)
            {
                string level = cups.GetLevelName(cup, i);
                Assert.False(string.IsNullOrEmpty(level), cup + " " + i);
                tracks.GetTrackByString(level, ref index);
                Assert.True(index >= 0, level);
            }
        }
        Assert.Equal("Night City", cups.GetLevelName(ChampionshipMode.TrophyGroupingType.Pro, 0));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void EnvListNamesEveryEnvironmentTheTracksUse()
    {
        Boot();
        List<EnvList.EnvData> envs = new List<EnvList.EnvData>();
        EnvList.ParseEnvs(ref envs);

        // ConvertAll projects to EnvIndex, so this checks both which environments are parsed and
        // their order.
        Assert.Equal(new[] { "Env1", "Env2", "Env3" }, envs.ConvertAll(e => e.EnvIndex));
        Assert.All(envs, e => Assert.False(string.IsNullOrEmpty(e.EnvName)));
        TrackList tracks = GameSystem.Instance.GetTrackListing();
        for (int i = 0; i < tracks.GetTotalTracks(); ++i)
        {
            // Every track's Env has to be one of the parsed environments, so a track with an
            // unlisted Env fails here.
            Assert.Contains(envs, e => e.EnvIndex == tracks.GetTrackByIndex(i).Env);
        }
    }

    [Fact]
    public void StringTableFindsEveryRowInTheChosenLanguage()
    {
        Boot();
        StringTable table = GameSystem.Instance.GetStringTable();

        // Before any language is chosen, the lookup gives the English text; after switching to
        // German, the same identifier gives the German one.
        Assert.Equal("Race", table.GetTranslationByIdentifier("FEM_Race"));
        table.SetCurrentLanguage(StringTable.Language.German);
        Assert.Equal("Rennen", table.GetTranslationByIdentifier("FEM_Race"));

        // Every row of both files is found, each language from its own column.
        foreach (string file in new[] { "VR_Karts_VO.txt", "VR_Karts_Stringtable.txt" })
        {
            foreach (string line in File.ReadAllLines(Path.Combine(Shipped, file)))
            {
                // Rows are tab-separated: cell 0 holds the identifier and language n is read from
                // cell 3 + n, so the language with value 1 is read from cell 4, and every row
                // needs at least 3 + Language.Max cells.
                string[] cells = line.Split('\t');
                for (int language = 0; language < (int)StringTable.Language.Max; ++language)
                {
                    table.SetCurrentLanguage((StringTable.Language)language);
                    Assert.Equal(cells[3 + language], table.GetTranslationByIdentifier(cells[0]));
                }
            }
        }

        // The loop above leaves the last language selected; an identifier found in neither file
        // gives the fixed text STR_UNKNOWN.
        Assert.Equal("STR_UNKNOWN", table.GetTranslationByIdentifier("FEM_NoSuchString"));
    }

    [Fact]
    public void CreditsRollFromTheCreditsFile()
    {
        Boot();
        Credits credits = null;
        Engine.Build(() =>
        {
            GameObject screen = Build.Make("Credits", Build.Make("CreditsRoot").transform, typeof(Credits));
            credits = screen.GetComponent<Credits>();
            // Each style gets an inactive TextMesh template with a Shadow child, handed to the
            // Credits field of the same name through Build.Set.
            foreach (string style in new[] { "Title0", "Title1", "Title2", "Title2_Name1", "Title2_Name2" })
            {
                GameObject template = Build.Make(style, screen.transform, typeof(TextMesh));
                Build.Make("Shadow", template.transform, typeof(TextMesh));
                template.SetActive(false);
                Build.Set(credits, style, template.GetComponent<TextMesh>());
            }
        });
        // The lists are read only after one frame has run on the built screen.
        Program.Frames(1);

        List<Credits.CreditData> list = (List<Credits.CreditData>)Build.Get(credits, "m_creditList");
        Assert.Equal(9, list.Count);
        Assert.Equal("Credits", list[0].title0);
        Assert.Equal("Development", list[1].title1);
        Assert.Equal("Programming", list[2].title2);
        Assert.Equal("The development team", list[2].name);
        Assert.Null(list[8].name);      // a title with no name
        List<TextMesh> shown = (List<TextMesh>)Build.Get(credits, "m_textList");
        // The first shown text mesh carries the first entry's title0.
        Assert.Equal("Credits", shown[0].text);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The track scene's zones, each seeing its neighbours, with one scenery mesh (layer 14) in
    /// each, as the shipped file lists them: the file is what ExportZones writes for them, and
    /// LoadOcclusionZones hands each zone its own object.
    /// </summary>
    [Fact]
    public void OcclusionZonesExportAndLoadTheShippedFile()
    {
        // No Boot here: the engine is pointed straight at the shipped folder, so that
        // LoadOcclusionZones below reads the shipped file.
        Engine.ResourcesPath = Shipped;
        string[] letters = { "A", "B", "C" };
        OcclusionZone[] zones = new OcclusionZone[3];
        MeshRenderer[] scenery = new MeshRenderer[3];
        GameObject sceneryRoot = new GameObject("SceneryRoot");
        for (int i = 0; i < 3; ++i)
        {
            // x is -200, 0 and 200 for i = 0, 1 and 2; each zone is 190 wide in x, and its scenery
            // stands at the same x with z 150.
            float x = -200f + 200f * i;
            zones[i] = Build.Make("Zone_" + letters[i], null, new Vector3(x, 0f, 0f), typeof(OcclusionZone)).GetComponent<OcclusionZone>();
            zones[i].transform.localScale = new Vector3(190f, 50f, 400f);
            scenery[i] = Build.Make("Scenery_" + letters[i], sceneryRoot.transform, new Vector3(x, 0f, 150f), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            scenery[i].gameObject.layer = 14;
        }
        for (int i = 0; i < 3; ++i)
        {
            // FindAll drops the zone at i, so each zone sees the other two and never itself.
            Build.Set(zones[i], "VisibleZones", Array.FindAll(zones, z => z != zones[i]));
        }

        // The Guid keeps the folder unique, and the export is searched for under this folder once
        // it is the working directory.
        string dir = Path.Combine(Path.GetTempPath(), "kart-zones-" + Guid.NewGuid());
        string cwd = Directory.GetCurrentDirectory();
        Directory.CreateDirectory(dir);
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            Directory.SetCurrentDirectory(dir);
            // Exported on a Swedish machine (decimal comma, its own minus sign), read back here.
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
            OcclusionZoneManager.ExportZones("Green Canyon");
            string exported = Array.Find(Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories), f => f.EndsWith("OcclusionZone_Green Canyon.xml"));
            // Both sides go through Xml, so only the document element's markup is compared.
            Assert.Equal(Xml(Path.Combine(Shipped, "Occlusion", "OcclusionZone_Green Canyon.xml")), Xml(exported));
        }
        finally
        {
            // The culture and the working directory are put back before the folder is deleted, so
            // the process is never left inside a removed folder.
            CultureInfo.CurrentCulture = culture;
            Directory.SetCurrentDirectory(cwd);
            Directory.Delete(dir, true);
        }

        // After loading, hiding only zone B (index 1) must disable only Scenery_B, giving true,
        // false, true.
        new GameObject("Zones").AddComponent<OcclusionZoneManager>().LoadOcclusionZones("Green Canyon");
        zones[1].SetObjectsToRender(false);
        Assert.Equal(new[] { true, false, true }, Array.ConvertAll(scenery, s => s.enabled));
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Load drops whitespace-only nodes (PreserveWhitespace is false by default), and OuterXml of
    /// the root leaves out the declaration, so indentation and the header do not affect the
    /// comparison.
    /// </summary>
    static string Xml(string path)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(path);
        return doc.DocumentElement.OuterXml;
    }
}
