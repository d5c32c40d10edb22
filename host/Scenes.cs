// The scenes that the game's scripts run in, as Unity's editor would hold them: the plain objects,
// names and fields that the scripts look up or are given, with blank art. Tutorial, Ranking and
// End are empty: their own scripts are not part of this code.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static partial class Host
{
    /// <summary>
    /// The bot's mask is 1 &lt;&lt; 8, and OverlapPoint tests that bit against each collider's
    /// layer, so only objects on this layer block its steps.
    /// </summary>
    const int obstacleLayer = 8;

    public static void Register()
    {
        // The keys are the names of GameController.Scenes, whose LoadScene passes the enum's name.
        SceneManager.builders["Main"] = BuildMain;
        SceneManager.builders["Game"] = BuildGame;
        // These three scenes load with no objects at all.
        foreach (string name in new[] { "Tutorial", "Ranking", "End" }) SceneManager.builders[name] = () => { };
    }

    static void BuildMain()
    {
        // Camera.main finds the first Camera, so each scene makes one.
        new GameObject("Main Camera").AddComponent<Camera>();
        GameController controller = new GameObject("GameController").AddComponent<GameController>();
        // Both sounds sit on the GameController's own object, each as a separate AudioSource.
        controller.transitionClip = Sound(controller.gameObject, "Transition");
        controller.buttonClip = Sound(controller.gameObject, "Button");
        Soundtrack soundtrack = new GameObject("Soundtrack").AddComponent<Soundtrack>();
        soundtrack.gameObject.AddComponent<AudioSource>();
        // Eight clips, Music0 to Music7; SetNextClipIndex wraps an index modulo this count.
        soundtrack.clips = Blank<AudioClip>("Music", 8);

        GameObject ui = Ui("UI", null);
        ui.AddComponent<Animator>();
        MainTitle title = ui.AddComponent<MainTitle>();
        title.normalRecord = Ui<Text>("Record", ui.transform);
        // The marker hangs under the record text and starts hidden.
        Ui<Text>("NewRecord", title.normalRecord.transform, false).text = "new record!";
        title.infiniteModeButton = AddButton("InfiniteMode", ui.transform, title.StartInfiniteMode);
        // Infinite mode starts locked, showing the Locked image with Unlocked hidden, so Click
        // cannot press it.
        title.infiniteModeButton.interactable = false;
        Ui<Image>("Locked", title.infiniteModeButton.transform);
        Ui<Image>("Unlocked", title.infiniteModeButton.transform, false);
        AddButton("Play", ui.transform, title.StartGame);
        AddButton("Share", ui.transform, title.Share);
        AddButton("Ranking", ui.transform, title.GoToRanking);
    }

    static void BuildGame()
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        new GameObject("Banner").AddComponent<Banner>();
        LevelManager level = new GameObject("LevelManager").AddComponent<LevelManager>();
        // Red falls and blue rises with the index: i = 0 gives (1, 0.6, 0) and i = 6 gives about
        // (0.14, 0.6, 0.86).
        level.levelColors = Enumerable.Range(0, 7).Select(i => new Color(1f - i / 7f, 0.6f, i / 7f)).ToArray();
        level.bot = Prefab("Bot", "Player");
        level.bot.AddComponent<Player>().obstacleLayers = 1 << obstacleLayer;
        level.saw = Prefab("Saw", "Saw");
        level.saw.AddComponent<Saw>();
        level.obstacle = Prefab("Obstacle", "Obstacle");
        level.obstacle.layer = obstacleLayer;
        level.obstacle.AddComponent<SpriteRenderer>();
        // Seven sprites, Section0 to Section6, one for each section that Obstacle works out from
        // levels 1 to 21.
        level.obstacle.AddComponent<Obstacle>().sprites = Blank<Sprite>("Section", 7);
        level.tree = Prefab("Tree", "Tree");
        level.exit = Prefab("Exit", "Exit");
        level.exit.GetComponent<Collider2D>().enabled = false;
        level.sawSound = Sound(level.gameObject, "Saws");
        level.background = new GameObject("Background").AddComponent<MeshRenderer>();
        level.backgroundMaterials = Blank<Material>("Background", 3);
        level.countDown = new GameObject("CountDownText").AddComponent<TextMesh>();
        level.countDown.transform.SetParent(new GameObject("CountDown").transform);

        GameObject ui = Ui("UI", null);
        level.uiAnim = ui.AddComponent<Animator>();
        level.fade = Ui<Animator>("Fade", ui.transform);
        AddButton("Pause", ui.transform, level.PauseGame);
        // Ui always makes its objects with a RectTransform, so this cast holds; Show reads the
        // bar's width from its localScale.x.
        level.health = (RectTransform)Ui("Health", ui.transform).transform;
        Ui<Image>("HealthFlash", level.health);
        Ui<Image>("HealthBar", level.health);
        Ui<Text>("TimeText", Ui("TimeDisplay", ui.transform, false).transform);

        // The level title: the map of the 21 levels, a snake of tiles 64 apart
        Transform title = Ui("Level", ui.transform).transform;
        Transform map = Ui("Map", title).transform;
        Transform tiles = Ui("MapTiles", map).transform;
        for (int i = 0; i < 21; i++)
            Ui<Image>("MapTile" + (i + 1), tiles).transform.localPosition = new Vector3((i / 7 % 2 == 0 ? i % 7 : 6 - i % 7) * 64f, i / 7 * -64f);
        // The map's bot starts one tile to the left of MapTile1.
        Ui("LevelBot", map).transform.localPosition = new Vector3(-64f, 0f);
        level.levelNumber = Ui<Text>("LevelNumber", Ui("LevelText", title).transform);

        // The pause, victory and game-over screens all start hidden.
        level.pauseScreen = Ui("PauseScreen", ui.transform, false);
        AddButton("Resume", level.pauseScreen.transform, level.ResumeGame);
        // Restarting from the pause screen passes true; the game-over button passes false.
        AddButton("PauseRestart", level.pauseScreen.transform, () => level.Restart(true));

        level.victoryScreen = Ui("VictoryScreen", ui.transform, false).transform;
        Transform health = Ui("VictoryHealth", level.victoryScreen).transform;
        Ui<Image>("VictoryHealthBar1", health);
        Ui<Text>("VictoryHealthResult", health);
        Transform trees = Ui("VictoryTrees", level.victoryScreen).transform;
        Ui<Text>("TreesNumber", trees);
        Ui<Text>("VictoryTreesResult", trees);
        Transform multiplication = Ui("VictoryMultiplication", level.victoryScreen).transform;
        Ui<Text>("X", multiplication);
        Ui<Text>("VictoryMultiplicationResult", multiplication);
        Ui<Text>("VictoryTotalScore", level.victoryScreen);
        FadingButton("VictoryButton", level.victoryScreen, level.GoToNextLevel);

        level.gameOverScreen = Ui("GameOverScreen", ui.transform, false).transform;
        Ui<Text>("NewScoreRecordValue", Ui("NewScoreRecord", level.gameOverScreen).transform);
        Ui<Text>("NewLevelRecordValue", Ui("NewLevelRecord", level.gameOverScreen).transform);
        FadingButton("GameOverButton", level.gameOverScreen, () => level.Restart(false));
        FadingButton("RankingButton", level.gameOverScreen, level.GoToRanking);
    }

    static GameObject Ui(string name, Transform parent, bool active = true)
    {
        // Made with a RectTransform from the start, so the transform of any UI object can be cast
        // to it.
        GameObject o = new GameObject(name, typeof(RectTransform));
        // A null parent leaves the object at the top level.
        o.transform.SetParent(parent);
        o.SetActive(active);
        return o;
    }

    static T Ui<T>(string name, Transform parent, bool active = true) where T : Component, new()
    {
        return Ui(name, parent, active).AddComponent<T>();
    }

    static Button AddButton(string name, Transform parent, Action onClick, bool active = true)
    {
        // The Image gives the button a graphic; onClick then calls the given action.
        Button button = Ui<Button>(name, parent, active);
        button.gameObject.AddComponent<Image>();
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>A hidden button that LevelManager.ShowButton fades in: an icon and a label.</summary>
    static void FadingButton(string name, Transform parent, Action onClick)
    {
        // The button starts inactive, so neither Click nor Show sees it until it is activated.
        Transform button = AddButton(name, parent, onClick, false).transform;
        Ui<Image>("Icon", button);
        Ui<Text>("Label", button);
    }

    static AudioSource Sound(GameObject o, string clip)
    {
        AudioSource source = o.AddComponent<AudioSource>();
        // Each clip is a new object, named after the sound, for Show and the logs to print.
        source.clip = new AudioClip { name = clip };
        return source;
    }

    /// <summary>An object outside the scene, with a box collider, that LevelManager copies.</summary>
    static GameObject Prefab(string name, string tag)
    {
        GameObject prefab = new GameObject(name) { tag = tag };
        // A collider that counts as a one-cell box around its position.
        prefab.AddComponent<Collider2D>();
        // Taken out of Engine.objects, so the template itself is never shown, clicked or drawn;
        // only the copies LevelManager makes appear.
        Engine.objects.Remove(prefab);
        return prefab;
    }

    static T[] Blank<T>(string name, int count) where T : UnityEngine.Object, new()
    {
        // Named by index, as Section0 to Section6 for count 7.
        return Enumerable.Range(0, count).Select(i => new T { name = name + i }).ToArray();
    }
}
