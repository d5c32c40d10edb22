using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class LevelTests : Play
{
    [Fact]
    public void EveryNormalLevelBuildsWithOpenGroundInOnePieceAndItsSectionsSprites()
    {
        for (int level = 1; level <= 21; level++)
        {
            Level(level);
            Assert.Equal(level, GameController.LevelRecord);
            Assert.Single(Tagged("Player"));
            Assert.NotEmpty(Tagged("Saw"));
            Assert.InRange(Tagged("Obstacle").Length, 1, level == 14 ? 27 : 42);
            Assert.All(Tagged("Obstacle"), o => Assert.Equal("Section" + (level - 1) / 3, o.GetComponent<SpriteRenderer>().sprite.name));

            // The bot moves in four directions, so open ground must be 4-connected
            HashSet<(int, int)> obstacles = Tagged("Obstacle").Select(Cell).ToHashSet();
            List<(int r, int c)> open = Enumerable.Range(0, 160).Select(i => (i / 16, i % 16)).Where(cell => !obstacles.Contains(cell)).ToList();
            HashSet<(int, int)> reached = new HashSet<(int, int)> { open[0] };
            Queue<(int r, int c)> queue = new Queue<(int r, int c)>(reached);
            while (queue.Count > 0)
            {
                (int r, int c) = queue.Dequeue();
                foreach ((int, int) next in new[] { (r + 1, c), (r - 1, c), (r, c + 1), (r, c - 1) })
                    if (open.Contains(next) && reached.Add(next)) queue.Enqueue(next);
            }
            Assert.Equal(open.Count, reached.Count);
        }
    }

    [Theory]
    [InlineData(true, 1, 6, 3)]
    [InlineData(true, 7, 9, 4)]
    [InlineData(true, 20, 13, 6)]
    [InlineData(true, 21, 22, 12)]
    [InlineData(false, 9, 1, 1)]
    public void TreesAndTreesNeededPerLevel(bool normalMode, int number, int trees, int needed)
    {
        LevelManager level = Level(number, normalMode);
        Assert.Equal(trees, Tagged("Tree").Length);
        Assert.DoesNotContain(Tagged("Tree"), t => Cell(t).r == 5 || Cell(t).c == 8);
        for (int i = 1; i < needed; i++) level.IncreasePickedUpItems();
        Assert.Empty(Tagged("Exit"));
        level.IncreasePickedUpItems();
        level.IncreasePickedUpItems();
        Assert.Single(Tagged("Exit"));
    }

    [Theory]
    [InlineData(1, "00:07", 2)]
    [InlineData(2, "00:10", 4)]
    [InlineData(10, "00:14", 7)]
    public void InfiniteLevelsClockAndSaws(int number, string clock, int saws)
    {
        Level(number, false);
        Assert.Equal(number, GameController.InfiniteRecord);
        Assert.Equal(GameController.NewRecord.Infinite, GameController.record);
        Assert.Equal(clock, Text("TimeText"));
        Assert.Equal(saws, Tagged("Saw").Length);
        Assert.False(Named("Map").activeInHierarchy);
        Assert.DoesNotContain(Tagged("Obstacle"), o => new[] { (9, 7), (9, 8), (4, 7) }.Contains(Cell(o)));
    }

    [Fact]
    public void LevelTitleWalksTheMapThenCountsDown()
    {
        LevelManager level = Level(3);
        Assert.Equal("2", Text("LevelNumber"));
        Run("wait 2.2");
        Assert.Equal("3", Text("LevelNumber"));
        Assert.Equal("NewLevel", Animation("UI"));

        Run("wait 4");
        Assert.False(Named("Level").activeInHierarchy);
        Assert.Equal("3", Named("CountDownText").GetComponent<TextMesh>().text);
        Assert.False(level.countDownFinished);

        Run("wait 3");
        Assert.True(level.countDownFinished);
        Assert.False(Named("CountDown").activeInHierarchy);
    }

    [Fact]
    public void BotStepsCollectsTreesAndUsesTheExitTwoSecondsAfterItAppears()
    {
        LevelManager level = Level(1);
        Clear("Saw");
        Clear("Obstacle");
        GameObject[] trees = Tagged("Tree");
        foreach (GameObject tree in trees) tree.transform.position = new Vector3(-7.5f, -4.5f, -1f);
        Run("hold RightArrow 0.2");
        Assert.Equal(0.5f, Bot.transform.position.x);

        Run("wait 9");
        trees[0].transform.position = new Vector3(1.5f, 0.5f, -1f);
        Run("hold RightArrow 0.1", "wait 0.5");
        Assert.Equal(1.5f, Bot.transform.position.x);
        Assert.False(trees[0]);

        // Neither an obstacle nor the board's edge lets the bot through
        Object.Instantiate(level.obstacle, new Vector3(2.5f, 0.5f, -1f), Quaternion.identity);
        Run("hold RightArrow 0.5", "hold UpArrow 2");
        Assert.Equal(new Vector3(1.5f, 4.5f, -2f), Bot.transform.position);

        Touch(trees[1]);
        Assert.Empty(Tagged("Exit"));
        Touch(trees[2]);
        GameObject exit = Tagged("Exit").Single();
        exit.transform.position = Bot.transform.position;
        Run("wait 1.5");
        Assert.False(Bot.reachedExit);
        Run("wait 0.6");
        Assert.True(Bot.reachedExit);
        Assert.True(Named("VictoryScreen").activeInHierarchy);
    }

    [Fact]
    public void VictoryScoresTheLevelReportsItAndGoesToTheNextLevel()
    {
        Environment.SetEnvironmentVariable("PLAY_GAMES_USER", "ana");
        LevelManager level = Level(3);
        Clear("Saw");
        Run("wait 9");
        Win(level, 3);
        Run("wait 3.5");
        Assert.Equal("= 10", Text("VictoryHealthResult"));
        Assert.Equal("03", Text("TreesNumber"));
        Assert.Equal("= 3000", Text("VictoryTreesResult"));
        Assert.Equal("10 x 3000 =", Text("X"));
        Assert.Equal("30000", Text("VictoryMultiplicationResult"));
        Assert.Equal("0030000", Text("VictoryTotalScore"));
        Assert.Equal(30000, GameController.GetScoreRecord());
        Assert.Equal(GameController.NewRecord.ScoreAndLevel, GameController.record);
        Assert.Contains("achievement ACHIEVEMENT_CONCLUDE_3_LEVELS_ID", output.ToString());
        Assert.Equal("ana\tLEADERBOARD_ID\t30000", File.ReadAllText("PlayGamesScores.txt").Trim());

        Run("wait 6");
        Assert.True(Named("Banner").GetComponent<Banner>().shown);
        Run("click VictoryButton");
        Assert.Equal(4, LevelManager.level);
        Assert.Equal(30000, LevelManager.score);
        Assert.False(Named("Banner").GetComponent<Banner>().shown);
    }

    [Theory]
    [InlineData(true, 21, 12, "End")]
    [InlineData(false, 33, 1, "Main")]
    [InlineData(false, 5, 1, "Game")]
    public void VictoryButtonLeadsOn(bool normalMode, int number, int trees, string scene)
    {
        LevelManager level = Level(number, normalMode);
        Clear("Saw");
        Run("wait 9");
        Win(level, trees);
        Run("wait 6", "click VictoryButton");
        Assert.Equal(scene, Engine.scene);
        Assert.Equal(normalMode, GameController.WasNormalModeBeaten());
    }

    [Fact]
    public void ThreeSawHitsEndTheGameWithTheNewRecord()
    {
        LevelManager level = Level(1);
        Run("wait 9");
        Clear("Saw");
        Color[] colours = new Color[2];
        for (int hit = 0; hit < 3; hit++)
        {
            Touch((GameObject)Object.Instantiate(level.saw, new Vector3(-7.5f, -4.5f, -1.5f), Quaternion.identity));
            Run("wait 1");
            if (hit < 2) colours[hit] = level.health.GetChild(1).GetComponent<Image>().color;
        }
        Assert.Equal(new[] { new Color(1f, 1f, 0f, 0.75f), new Color(1f, 0f, 0f, 0.75f) }, colours);
        Assert.Equal(-2f, Bot.Health);
        Assert.Equal(0f, level.health.localScale.x);
        Assert.Equal("GameOver", Animation("UI"));

        Run("wait 4");
        Assert.Equal("GameOverLevelRecord", Animation("UI"));
        Assert.Equal("1", Text("NewLevelRecordValue"));
        Assert.True(level.levelEnded);
        Run("wait 4");
        Assert.False(Music.isPlaying);

        Run("click GameOverButton", "wait 0");
        Assert.Equal("Main", Engine.scene);
        Assert.Equal(GameController.NewRecord.No, GameController.record);
    }

    [Theory]
    [InlineData(GameController.NewRecord.No, "GameOver")]
    [InlineData(GameController.NewRecord.Score, "GameOverScoreRecord")]
    [InlineData(GameController.NewRecord.Infinite, "GameOverLevelRecord")]
    [InlineData(GameController.NewRecord.ScoreAndLevel, "GameOverScoreAndLevelRecord")]
    public void GameOverShowsTheKindOfRecord(GameController.NewRecord record, string animation)
    {
        PlayerPrefs.SetInt("LevelRecord", 5);
        LevelManager level = Level(1);
        Assert.Equal(GameController.NewRecord.No, GameController.record);
        Clear("Saw");
        Run("wait 9");
        GameController.record = record;
        level.StartCoroutine(level.GameOver());
        Run("wait 4");
        Assert.Equal(animation, Animation("UI"));
    }

    [Fact]
    public void InfiniteClockRunningOutCostsDamage()
    {
        Level(1, false);
        Clear("Saw");
        Run("wait 12.8");
        Assert.Equal("00:00", Text("TimeText"));
        Assert.Equal(100f, Bot.Health);
        Run("wait 1");
        Assert.Equal(66f, Bot.Health);
    }

    [Fact]
    public void SawsWaitForTheCountdownThenBounceOnTheBoard()
    {
        Level(1);
        Vector3[] start = Tagged("Saw").Select(s => s.transform.position).ToArray();
        Run("wait 8");
        Assert.Equal(start, Tagged("Saw").Select(s => s.transform.position));
        Run("wait 10");
        Assert.All(Tagged("Saw"), s => Assert.True(Mathf.Abs(s.transform.position.x) <= 7.5f && Mathf.Abs(s.transform.position.y) <= 4.5f));
        Assert.All(start.Zip(Tagged("Saw")), p => Assert.NotEqual(p.First, p.Second.transform.position));
    }

    [Fact]
    public void PauseFreezesTheLevelUntilResumedAndRestartsFromTheMenu()
    {
        Level(4);
        Run("wait 1");
        Assert.Equal("Music5", Music.clip.name);
        Run("background");
        Assert.Equal(0f, Time.timeScale);
        Run("foreground");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Named("PauseScreen").activeInHierarchy);

        Run("wait 9", "key Escape");
        Assert.True(Named("PauseScreen").activeInHierarchy);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(Music.isPlaying);
        Vector3[] saws = Tagged("Saw").Select(s => s.transform.position).ToArray();
        Run("wait 1");
        Assert.Equal(saws, Tagged("Saw").Select(s => s.transform.position));

        Run("click Resume");
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Music.isPlaying);
        Run("click Pause", "click Resume", "background");
        Assert.True(Named("PauseScreen").activeInHierarchy);

        Run("click PauseRestart");
        Assert.Equal("Main", Engine.scene);
        Assert.Equal(1f, Time.timeScale);
    }
}
