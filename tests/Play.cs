using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The engine is one static world: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game through the host's scenes and commands, each test from a fresh engine and a
/// fresh working folder, so PlayerPrefs.txt and PlayGamesScores.txt start empty.
/// </summary>
public abstract class Play
{
    protected readonly StringWriter output = new StringWriter();

    protected Play()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("game").FullName);
        Console.SetOut(output);
        Environment.SetEnvironmentVariable("PLAY_GAMES_USER", null);
        Host.Register();
        NewRun();
    }

    /// <summary>What a new run of the app starts from: only the files are kept.</summary>
    protected static void NewRun()
    {
        Engine.Reset();
        typeof(MainTitle).GetField("firstAccess", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        GameController.record = GameController.NewRecord.No;
    }

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands) Host.Run(command);
    }

    /// <summary>Loads a scene and runs its first frame.</summary>
    protected static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        Run("wait 0");
    }

    /// <summary>Loads the title and lets its sign-in run out.</summary>
    protected static void Title()
    {
        Load("Main");
        Run("wait 2.2");
    }

    /// <summary>Goes from the title to the given level, as the level before it would.</summary>
    protected static LevelManager Level(int level, bool normalMode = true)
    {
        Title();
        LevelManager.normalMode = normalMode;
        LevelManager.level = level - 1;
        Load("Game");
        return Object.FindObjectOfType<LevelManager>();
    }

    protected static GameObject[] Tagged(string tag) { return Engine.objects.Where(o => o.tag == tag).ToArray(); }

    protected static GameObject Named(string name) { return Engine.objects.Single(o => o.name == name); }

    protected static string Text(string name) { return Named(name).GetComponent<Text>().text; }

    protected static Player Bot { get { return Object.FindObjectOfType<Player>(); } }

    protected static string Animation(string name) { return Named(name).GetComponent<Animator>().state; }

    protected static AudioSource Music { get { return Object.FindObjectOfType<Soundtrack>().GetComponent<AudioSource>(); } }

    /// <summary>Puts a thing on the bot for a frame, then takes it away.</summary>
    protected static void Touch(GameObject thing)
    {
        thing.transform.position = Bot.transform.position;
        Run("wait 0");
        Object.Destroy(thing);
    }

    protected static void Clear(string tag)
    {
        foreach (GameObject o in Tagged(tag)) Object.Destroy(o);
    }

    /// <summary>Picks the needed trees up and reaches the exit once it works.</summary>
    protected static void Win(LevelManager level, int trees)
    {
        for (int i = 0; i < trees; i++) level.IncreasePickedUpItems();
        Run("wait 2.1");
        Touch(Tagged("Exit").Single());
    }

    protected static (int r, int c) Cell(GameObject o)
    {
        return (Mathf.RoundToInt(o.transform.position.y + 4.5f), Mathf.RoundToInt(o.transform.position.x + 7.5f));
    }
}
