// The start: plays Unity's part for this game. It registers the scenes, loads Main and then reads
// typed commands, one a line, until input ends or the game quits.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static partial class Host
{
    /// <summary>
    /// Every frame advances time by this fixed step, so a "key" command lasts exactly one frame and
    /// Wait turns seconds into whole frames of it.
    /// </summary>
    const float frame = 1f / 60f;
    /// <summary>
    /// Printed for an unknown command, and also by Main when a command's words are missing or
    /// cannot be parsed.
    /// </summary>
    const string usage = "commands: click NAME, key NAME, hold NAME SECONDS, wait SECONDS, background, foreground, show";

    public static void Main()
    {
        // The builders must be registered before the first LoadScene, which looks up "Main" among
        // them.
        Register();
        SceneManager.LoadScene("Main");
        Engine.Frame(frame);
        string line;
        // Quitting is checked before each line is read, so a command that quits the game stops the
        // loop before any further input is taken.
        while (!Application.quitting && (line = Console.ReadLine()) != null)
        {
            // A missing word throws IndexOutOfRangeException, a bad number FormatException, and an
            // unknown key name ArgumentException; each only prints the usage and the loop carries
            // on, while any other exception ends the program.
            try
            {
                Run(line);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.WriteLine(usage);
            }
        }
    }

    /// <summary>Runs one typed command.</summary>
    public static void Run(string line)
    {
        // RemoveEmptyEntries lets words be separated by several spaces; a blank line gives no
        // words, so FirstOrDefault yields null and nothing runs, and words beyond those a command
        // reads are ignored.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "click":
                Click(words[1]);
                break;
            case "key":
                // A one-frame hold: the key is pressed and held in that frame, then released.
                Hold(words[1], frame);
                break;
            case "hold":
                Hold(words[1], Seconds(words[2]));
                break;
            case "wait":
                Wait(Seconds(words[1]));
                break;
            case "background":
                // The pause message is only broadcast; no frame runs, so its effects show up on
                // the next command that lets time pass.
                Engine.Broadcast("OnApplicationPause", true);
                break;
            case "foreground":
                Engine.Broadcast("OnApplicationPause", false);
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine(usage);
                break;
        }
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same on every machine.
    /// </summary>
    static float Seconds(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }

    /// <summary>Presses an active, interactable button, then runs a frame.</summary>
    static void Click(string name)
    {
        // Only active objects are searched, and a button that is not interactable is skipped, so a
        // locked button is reported as missing; with duplicate names the first interactable one
        // found wins.
        Button button = Shown().Where(o => o.name == name).Select(o => o.GetComponent<Button>()).FirstOrDefault(b => b != null && b.interactable);
        if (button == null) Console.WriteLine("no button " + name + " to click");
        else button.onClick.Invoke();
        // A frame runs even when nothing was pressed, so every click moves time on by the same
        // amount.
        Wait(frame);
    }

    /// <summary>Holds a key while time runs; it counts as pressed in the first frame.</summary>
    static void Hold(string name, float seconds)
    {
        // Names match without regard to case, so "uparrow" gives KeyCode.UpArrow.
        KeyCode key = Enum.Parse<KeyCode>(name, true);
        // Put in pressed as well as held so that GetKeyDown is true in the first frame only; Wait
        // empties pressed after each frame.
        Input.pressed.Add(key);
        Input.held.Add(key);
        Wait(seconds);
        Input.held.Remove(key);
    }

    /// <summary>Lets time run in frames of 1/60 s.</summary>
    static void Wait(float seconds)
    {
        // The frame count is seconds divided by the frame length, rounded, and never below one:
        // wait 0.5 gives 30 frames, while wait 0, a negative time or 0.005 each give one.
        for (int i = 0; i < Math.Max(1, (int)Math.Round(seconds / frame)); i++)
        {
            Engine.Frame(frame);
            Input.pressed.Clear();
        }
    }

    /// <summary>
    /// Prefabs are taken out of Engine.objects, so they are never listed here.
    /// </summary>
    static GameObject[] Shown() { return Engine.objects.Where(o => o.activeInHierarchy).ToArray(); }

    /// <summary>
    /// The first component of type T on any shown object, in Engine.objects order, or null.
    /// </summary>
    static T Find<T>(GameObject[] shown) where T : Component { return shown.Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null); }

    /// <summary>Prints the screen as text: the scene, the board, texts, buttons, animations,
    /// the health bar, the music and the banner.</summary>
    static void Show()
    {
        Console.WriteLine("scene: " + Engine.scene);
        GameObject[] shown = Shown();
        // The board is drawn only while a bot is shown.
        if (Find<Player>(shown) != null)
        {
            // Ten rows of sixteen cells; row 0 is the bottom of the board.
            char[][] board = Enumerable.Range(0, 10).Select(r => new string('.', 16).ToCharArray()).ToArray();
            string[] tags = { "Obstacle", "Tree", "Exit", "Saw", "Player" };
            // The tags are drawn in this order, so a later one covers an earlier one in the same
            // cell: the bot shows over the exit or a saw.
            for (int t = 0; t < tags.Length; t++)
                foreach (GameObject o in shown.Where(o => o.tag == tags[t]))
                {
                    // Cell centres run from -7.5 to 7.5 and from -4.5 to 4.5, so x = -7.5 gives
                    // column 0 and y = 4.5 gives row 9; a moving saw is drawn in its nearest cell.
                    int c = Mathf.RoundToInt(o.transform.position.x + 7.5f), r = Mathf.RoundToInt(o.transform.position.y + 4.5f);
                    if (r >= 0 && r < 10 && c >= 0 && c < 16) board[r][c] = "#TESB"[t];
                }
            Console.WriteLine("board (# obstacle, T tree, E exit, S saw, B bot):");
            // Rows are printed in reverse so that the highest y comes first.
            foreach (char[] row in board.Reverse()) Console.WriteLine("  " + new string(row));
            // In the Game scene only obstacles carry a SpriteRenderer, so this names the section
            // art in use.
            Console.WriteLine("obstacle art: " + Find<SpriteRenderer>(shown)?.sprite?.name);
        }
        foreach (GameObject o in shown)
        {
            // A UI Text takes precedence; a TextMesh is read only when the object has no Text.
            string text = o.GetComponent<Text>()?.text ?? o.GetComponent<TextMesh>()?.text;
            // The lazy pattern strips each rich-text tag on its own, so "<b>5</b>" prints as 5;
            // newlines become spaces to keep each object on one line.
            if (!string.IsNullOrEmpty(text)) Console.WriteLine(o.name + ": " + Regex.Replace(text, "<.*?>", "").Replace("\n", " "));
            Animator animator = o.GetComponent<Animator>();
            if (animator != null) Console.WriteLine(o.name + " animation: " + (animator.state ?? "stopped"));
            // A localScale.x of 0.66 prints as 66%.
            if (o.name == "Health") Console.WriteLine("health bar: " + Mathf.RoundToInt(o.transform.localScale.x * 100f) + "%");
        }
        // Locked buttons are still listed, marked as such, though Click cannot press them.
        Console.WriteLine("buttons: " + string.Join(", ", shown.Where(o => o.GetComponent<Button>() != null).Select(o => o.name + (o.GetComponent<Button>().interactable ? "" : " (locked)"))));
        AudioSource music = Find<Soundtrack>(shown)?.GetComponent<AudioSource>();
        if (music != null) Console.WriteLine("music: " + music.clip.name + ", volume " + music.volume.ToString("0.00", CultureInfo.InvariantCulture) + (music.isPlaying ? ", playing" : ", silent"));
        Banner banner = Find<Banner>(shown);
        if (banner != null) Console.WriteLine("banner: " + (banner.shown ? "shown" : "hidden"));
    }
}
