/*
 * Tests for the title scene, built on the Play base: each test seeds PlayerPrefs, the
 * PLAY_GAMES_USER variable or PlayGamesScores.txt, loads the title, then checks its texts, active
 * objects, UI animation, music and the scene a click leads to. Most run the engine in this
 * process. Two start the host as a separate dotnet process in the same temporary folder, so the
 * second run sees the files the first one wrote. Order matters within a test: Title() reloads the
 * scene, so whatever is set before it is what the title reads.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TitleTests : Play
{
    [Fact]
    public void TitleShowsTheRecordUnlocksInfiniteModeAndMarksANewRecordOnce()
    {
        // Setting record to Score before Title stands for a run that has just ended with a new
        // score record.
        PlayerPrefs.SetInt("ScoreRecord", 1234);
        PlayerPrefs.SetInt("NormalModeBeaten", 1);
        GameController.record = GameController.NewRecord.Score;
        Title();
        Assert.Equal("<size=24>record</size>\n0001234", Text("Record"));
        Assert.True(Named("InfiniteMode").GetComponent<Button>().interactable);
        Assert.True(Named("Unlocked").activeInHierarchy);
        Assert.False(Named("Locked").activeInHierarchy);
        Assert.True(Named("NewRecord").activeInHierarchy);

        // The next visit skips the intro, plays the first clip again and shows no marker
        Music.volume = 0.2f;
        // This second Title() does not call NewRun, so it runs with the static state the first
        // visit left.
        Title();
        Assert.False(Named("NewRecord").activeInHierarchy);
        Assert.Equal("NoAnimTitle", Animation("UI"));
        Assert.Equal(("Music0", 1f, true), (Music.clip.name, Music.volume, Music.isPlaying));
    }

    /// <summary>Runs the host as a player starts it, in this test's working folder.</summary>
    static string StartHost(string commands)
    {
        // No working directory is given, so the child starts in the current folder, the temporary
        // one the constructor made.
        ProcessStartInfo start = new ProcessStartInfo("dotnet", typeof(Host).Assembly.Location) { RedirectStandardInput = true, RedirectStandardOutput = true };
        using (Process host = Process.Start(start))
        {
            // Closing stdin ends the command input, and ReadToEnd returns once the host's output
            // closes.
            host.StandardInput.Write(commands);
            host.StandardInput.Close();
            return host.StandardOutput.ReadToEnd();
        }
    }

    [Fact]
    public void RefusedSignInStartsTheTitleAndIsNotAskedAgainOnTheNextRun()
    {
        // The constructor cleared PLAY_GAMES_USER and the child inherits that environment, so its
        // sign-in is refused.
        string first = StartHost("wait 2.2\nshow\n");
        Assert.Contains("[play games] sign-in refused", first);
        Assert.Contains("UI animation: MainTitle", first);
        Assert.Contains("music: Music0, volume 1.00, playing", first);

        // A 0.1 second wait is shorter than the 2.2 seconds the first run needed, so the title
        // must come up without a sign-in step.
        string next = StartHost("wait 0.1\nshow\n");
        Assert.DoesNotContain("sign-in", next);
        Assert.Contains("UI animation: MainTitle", next);
    }

    [Fact]
    public void SameAccountReportsTheRecord()
    {
        PlayerPrefs.SetInt("ScoreRecord", 500);
        Environment.SetEnvironmentVariable("PLAY_GAMES_USER", "ana");
        Title();
        Assert.Equal("ana", PlayerPrefs.GetString("GPGSUID"));
        // The report is one tab-separated line: user, leaderboard id, score.
        Assert.Equal("ana\tLEADERBOARD_ID\t500", File.ReadAllText("PlayGamesScores.txt").Trim());
        Assert.Equal("MainTitle", Animation("UI"));
    }

    /// <summary>
    /// Bob's stored 9000 replaces the local 500, while an empty file or a score stored only for ana
    /// leaves 500 as the record.
    /// </summary>
    [Theory]
    [InlineData("bob\tLEADERBOARD_ID\t9000", 9000)]
    [InlineData("", 500)]
    [InlineData("ana\tLEADERBOARD_ID\t700", 500)]
    public void OtherAccountTakesItsLeaderboardScoreAsTheRecord(string scores, int record)
    {
        PlayerPrefs.SetString("GPGSUID", "ana");
        PlayerPrefs.SetInt("ScoreRecord", 500);
        File.WriteAllText("PlayGamesScores.txt", scores);
        Environment.SetEnvironmentVariable("PLAY_GAMES_USER", "bob");
        Title();
        Assert.Equal(string.Format("<size=24>record</size>\n{0:0000000}", record), Text("Record"));
        Assert.Equal(record, GameController.GetScoreRecord());
        Assert.Equal(GameController.NewRecord.No, GameController.record);
        Assert.Equal("MainTitle", Animation("UI"));
    }

    /// <summary>
    /// With 2 earlier plays, Play opens the tutorial at level 0; with 3, it goes to Game at level
    /// 1.
    /// </summary>
    [Theory]
    [InlineData(2, "Tutorial", 0)]
    [InlineData(3, "Game", 1)]
    public void PlayStartsTheTutorialForTheFirstThreePlays(int tutorialCount, string scene, int level)
    {
        PlayerPrefs.SetInt("TutorialCount", tutorialCount);
        Title();
        Run("click Play");
        Assert.Equal(scene, Engine.scene);
        Assert.True(LevelManager.normalMode);
        Assert.Equal(level, LevelManager.level);
    }

    [Fact]
    public void InfiniteModeOpensOnceNormalModeIsBeaten()
    {
        // Before NormalModeBeaten is set, the button leaves the scene on Main.
        Title();
        Run("click InfiniteMode");
        Assert.Equal("Main", Engine.scene);

        PlayerPrefs.SetInt("NormalModeBeaten", 1);
        Title();
        Run("click InfiniteMode");
        Assert.Equal("Game", Engine.scene);
        Assert.False(LevelManager.normalMode);
        Assert.Equal("1\n<size=48>of 33</size>", Text("LevelNumber"));
        Assert.True(Named("TimeDisplay").activeInHierarchy);
    }

    [Fact]
    public void ShareRankingAndEscape()
    {
        PlayerPrefs.SetInt("ScoreRecord", 1234);
        Title();
        Run("click Share");
        // In the mailto body, spaces become %20 and the exclamation mark becomes %21.
        Assert.Contains("[open] mailto:?body=My%20record%20is%200001234%20points%21", output.ToString());

        Run("click Ranking", "wait 1");
        Assert.Equal("Ranking", Engine.scene);
        Assert.InRange(Music.volume, 0.4f, 0.6f);

        Title();
        // Pressing Escape on the title quits the application.
        Run("key Escape");
        Assert.True(Application.quitting);
    }
}
