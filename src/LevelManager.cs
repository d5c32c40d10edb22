/*
 * Builds and runs one level on a 10 by 16 grid. Awake advances the static level counter, colours
 * the background and fills the tiles grid with the bot, obstacles, saws and trees, then starts the
 * title coroutine, which plays the intro and a three-second countdown. The statics score, level,
 * totalTrees and completedLevelsWithNoDamage keep their values across scene reloads, so each load
 * of the game scene advances level by one. Picking up enough trees unveils the exit, and Victory
 * or GameOver show the end screens whose buttons call Restart, GoToRanking or GoToNextLevel.
 * canPause, set when the countdown starts and cleared at either ending, decides whether pausing
 * opens the pause menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Normal mode indexes this with ceil(level / 3) - 1, so levels 1 to 3 use entry 0 and levels
    /// 19 to 21 use entry 6; random mode picks any entry.
    /// </summary>
    public Color[] levelColors;
    public GameObject bot;
    public GameObject saw;
    public GameObject obstacle;
    public GameObject tree;
    public GameObject exit;
    public GameObject pauseScreen;
    public Transform victoryScreen;
    public Transform gameOverScreen;
    public AudioSource sawSound;
    public TextMesh countDown;
    public RectTransform health;
    public MeshRenderer background;
    public Material[] backgroundMaterials;
    public Animator uiAnim;
    public Animator fade;
    public Text levelNumber;

    /// <summary>
    /// tiles is indexed [row][column], so rows run 0 to 9 and columns 0 to 15.
    /// </summary>
    const int rows = 10;
    const int columns = 16;
    /// <summary>
    /// Last level of random mode. It is shown as "of 33" in the title, ends the run in
    /// GoToNextLevel and keeps the victory animation running longer.
    /// </summary>
    const int infiniteModeLevels = 33;

    /// <summary>
    /// Grid coordinates of the bot, with x as the column (8) and y as the row (5). Several checks
    /// compare r and c against these components directly.
    /// </summary>
    Vector2 botPos = new Vector2(8f, 5f);
    Player player;
    Banner banner;
    int treesNumber;
    int treesNeeded;
    /// <summary>
    /// A true tile holds an obstacle, saw, exit or one of the reserved random-mode tiles. The bot
    /// never marks its tile, and tree tiles are reset to false right after placement.
    /// </summary>
    bool[][] tiles;
    GameObject levelExit;
    /// <summary>
    /// Holds int[] { row, column } entries of free tiles. Trees are drawn from it and removed, and
    /// UnveilExit draws the exit position from what remains.
    /// </summary>
    ArrayList availableTiles;
    int pickedUpTrees;
    bool exitUnveiled;

    /// <summary>
    /// The game is on normal mode.
    /// </summary>
    public static bool normalMode = true;
    /// <summary>
    /// Static, so these survive scene reloads. Awake increments level before anything else reads
    /// it, which makes the first loaded level 1.
    /// </summary>
    public static int score, level, totalTrees, completedLevelsWithNoDamage;
    /// <summary>
    /// countDownFinished becomes true when the countdown ends. canPause is true from the countdown
    /// start until Victory or GameOver, and levelEnded becomes true just before the end-screen
    /// buttons appear.
    /// </summary>
    public bool countDownFinished, canPause, levelEnded;

    /// <summary>
    /// GoToNextLevel passes this to StopCoroutine, so the running Victory sequence, including its
    /// delayed banner.Show, stops when the next scene is requested.
    /// </summary>
    public Coroutine victoryCoroutine;

    /// <summary>
    /// Runs after Awake, so level is already the current level here.
    /// </summary>
    IEnumerator Start()
    {
        // The banner is looked up by name in each loaded scene. It is hidden during play and shown
        // again by Victory and GameOver.
        banner = GameObject.Find("Banner").GetComponent<Banner>();
        banner.Hide();

        // Wait until the screen fade in is finished
        yield return new WaitForSeconds(0.480f);

        Soundtrack.SetNextClipIndex(level + 1);
    }

    /// <summary>
    /// Order matters here. The grid must exist before PlaceElement writes to it, obstacles go in
    /// before saws, and availableTiles is built after obstacles and saws so that trees only go on
    /// tiles still free.
    /// </summary>
    void Awake()
    {
        // Correct the camera size
        GameController.CameraCorretSize();

        // Advance the level number
        level++;

        // Check if there was a new record
        if (normalMode && level > GameController.LevelRecord) GameController.LevelRecord = level;
        else if (!normalMode && level > GameController.InfiniteRecord) GameController.InfiniteRecord = level;

        // Called only in normal mode, after level has been advanced.
        if (normalMode) Obstacle.UpdateSectionNumber();

        // Background
        background.material = backgroundMaterials[Random.Range(0, backgroundMaterials.Length)];
        Color levelColor;
        // Example: level 4 gives CeilToInt(1.33) = 2, so index 1.
        if (normalMode) levelColor = levelColors[Mathf.CeilToInt(level / 3f) - 1];
        else levelColor = levelColors[Random.Range(0, levelColors.Length)];
        background.material.color = levelColor;
        // Component-wise product, so the camera clear colour is a darker, slightly green-weighted
        // version of the level colour.
        Camera.main.backgroundColor = levelColor * new Color(0.66f, 0.72f, 0.66f);

        // Prepare the map
        tiles = new bool[rows][];
        for (int r = 0; r < rows; r++) tiles[r] = new bool[columns];

        // Place the element
        player = PlaceElement(bot, (int)botPos.y, (int)botPos.x, -2f).GetComponent<Player>();

        // Show the level title
        StartCoroutine("LevelTitle");

        // Make some obstacles in the center of the map if it is the random mode
        if (!normalMode) tiles[9][7] = tiles[9][8] = tiles[4][7] = true;

        // Place the obstacles
        int numberObstacles;
        // These are attempt counts, not guaranteed obstacle counts, because a random tile that
        // fails CanPositionObstacle is skipped without retrying.
        if (normalMode)
        {
            // On the normal mode the 14th level demands less obstacles
            if (level == 14) numberObstacles = 27;
            else numberObstacles = 42;
        }
        else numberObstacles = 21;
        for (int i = 0; i < numberObstacles; i++)
        {
            int r = Random.Range(0, rows);
            int c = Random.Range(0, columns);
            // Each placed obstacle marks its tile, so later attempts see it as a blocked
            // neighbour.
            if (CanPositionObstacle(r, c)) PlaceElement(obstacle, r, c);
        }

        // Build the level based in the game mode
        if (normalMode) NormalMode();
        else RandomMode();

        availableTiles = new ArrayList();
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < columns; c++)
            {
                // The condition excludes every tile in the bot's row and every tile in its column,
                // not only the bot's own tile. For example, the free tile at row 5, column 3 is
                // never added.
                if (!tiles[r][c] && r != botPos.y && c != botPos.x) availableTiles.Add(new int[] { r, c });
            }
        }

        // Set the amount of trees to be placed in the level
        if (normalMode)
        {
            treesNeeded = 3;
            // Examples: levels 1 to 6 give 6 trees with 3 needed. Level 10 gives ceil(3.33) + 6 =
            // 10 trees with 5 needed. Level 20 gives 7 + 6 = 13 trees with 6 needed. Level 21 and
            // beyond give 22 with 12 needed.
            if (level <= 6)
            {
                treesNumber = 6;
            }
            else if (level <= 20)
            {
                treesNumber = Mathf.CeilToInt(level / 3f) + 6;
                treesNeeded = Mathf.FloorToInt(treesNumber / 2f);
            }
            else
            {
                treesNumber = 22;
                treesNeeded = 12;
            }
        }
        else treesNumber = treesNeeded = 1;

        // Place the trees randomly in the map
        for (int i = 0; i < treesNumber; i++)
        {
            // Random.Range with int arguments excludes the maximum, so the index is always inside
            // the list.
            int[] place = availableTiles[Random.Range(0, availableTiles.Count)] as int[];
            PlaceElement(tree, place[0], place[1]);
            // PlaceElement has just marked this tile. Resetting it leaves tree tiles free in the
            // grid, and they are kept out of later picks only by removing them from
            // availableTiles.
            tiles[place[0]][place[1]] = false;
            // ArrayList.Remove matches by reference here, and place is the same array instance
            // that is stored in the list.
            availableTiles.Remove(place);
        }
    }

    /// <summary>
    /// Started by name from Awake, so renaming this method breaks that StartCoroutine call without
    /// a compile error.
    /// </summary>
    IEnumerator LevelTitle()
    {
        if (normalMode) yield return NormalModeLevelTitle();
        else yield return RandomModeLevelTitle();
    }

    IEnumerator NormalModeLevelTitle()
    {
        // Shows the previous level number first. It switches to the current number once the bot
        // icon reaches its tile.
        levelNumber.text = (level - 1).ToString();
        fade.Play("FadeIn");
        RectTransform levelBot = GameObject.Find("LevelBot").GetComponent<RectTransform>();

        GameObject mapTiles = GameObject.Find("MapTiles");

        // Set the bot position on the map without the animation
        if (level > 1) levelBot.transform.localPosition = mapTiles.transform.GetChild(level - 2).localPosition;

        // Relies on the image array order matching the child order of MapTiles, because both are
        // indexed by level below.
        Image[] mapTilesImages = mapTiles.transform.GetComponentsInChildren<Image>();

        // Show the complete map
        for (int i = 0; i < level - 2; i++) mapTilesImages[i].color = new Color(0f, 0f, 0f, 0.25f);

        // Wait before showing the animation
        yield return new WaitForSeconds(1f);

        // Move the bot to the current level
        Transform currentMapTile = mapTiles.transform.GetChild(level - 1);
        // MoveTowards lands exactly on the target when it is within one step, so the distance
        // reaches zero and the loop ends. The speed is 64 units per second.
        while ((levelBot.localPosition - currentMapTile.localPosition).magnitude > float.Epsilon)
        {
            levelBot.transform.localPosition = Vector3.MoveTowards(levelBot.transform.localPosition, currentMapTile.localPosition, 64f * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }

        // Fill the last level on the map
        levelNumber.text = level.ToString();
        uiAnim.Play("NewLevel");
        // Example for level 3: the icon starts on child 1 with tile 0 already dimmed, moves to
        // child 2, and then tile 1 is dimmed and tile 2 is brightened.
        if (level > 1) mapTilesImages[level - 2].color = new Color(0f, 0f, 0f, 0.25f);
        Image levelTile = mapTilesImages[level - 1];
        levelTile.color *= 1.120f;

        // Wait the animation before start the level
        yield return new WaitForSeconds(3f);
        yield return CountDownToStart();
    }

    IEnumerator RandomModeLevelTitle()
    {
        // Uses a rich-text size tag, so level 5 shows as "5" with a smaller "of 33" on the next
        // line.
        levelNumber.text = level.ToString() + "\n<size=48>of " + infiniteModeLevels.ToString() + "</size>";
        levelNumber.transform.localPosition = new Vector3(0f, -208f, 0f);
        fade.Play("FadeIn");

        GameObject.Find("Map").SetActive(false);
        GameObject.Find("LevelText").transform.localPosition = new Vector3(0f, 152f, 0f);
        // GameObject.Find only returns active objects, so the inactive TimeDisplay is reached
        // through its active UI parent. It must be activated before TimeText can be found on the
        // next line.
        GameObject.Find("UI").transform.FindChild("TimeDisplay").gameObject.SetActive(true);

        Text time = GameObject.Find("TimeText").GetComponent<Text>();
        // Example: level 1 gives 7 + 0 = 7 seconds, level 2 gives 7 + ceil(2.02) = 10, and level
        // 33 gives 7 + ceil(10.18) = 18.
        int seconds = 7 + Mathf.CeilToInt(Mathf.Log(level, 1.41f));
        time.text = FormatedSeconds(seconds);

        yield return new WaitForSeconds(2f);
        yield return CountDownToStart();
        // The timer starts only after the countdown and one extra second have passed.
        yield return new WaitForSeconds(1f);

        // A destroyed Player compares as false, so the loop stops if the bot is gone.
        while (seconds > 0 && player)
        {
            // Stops the timer without any penalty once the exit is reached.
            if (!player || player.reachedExit) yield break;

            seconds--;
            // The colour stays red from 5 seconds down to 0.
            if (seconds <= 5) time.color = Color.red;
            time.text = FormatedSeconds(seconds);
            yield return new WaitForSeconds(1f);
        }

        // Damage is applied only when the time runs out with the bot still alive and short of the
        // exit.
        if (player && !player.reachedExit) player.SufferDamage();
    }

    IEnumerator CountDownToStart()
    {
        // Pausing is allowed from here on. Before this point OnApplicationPause only freezes or
        // restores the time scale.
        canPause = true;
        int seconds = 3;

        GameController.PlayTransitionClip();
        fade.Play("FadeOutFadeIn");

        // Wait until the screen shows the game elements
        yield return new WaitForSeconds(0.5f);

        sawSound.Play();
        // Must run while the Level object is still active, because GameObject.Find does not see
        // inactive objects.
        GameObject.Find("Level").SetActive(false);
        // Shows 3, 2 and 1, one per second, so the countdown ends about 3.5 seconds after the fade
        // starts.
        while (seconds > 0)
        {
            countDown.text = seconds.ToString();
            yield return new WaitForSeconds(1f);
            seconds--;
        }

        countDown.text = string.Empty;
        countDownFinished = true;
        countDown.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Example: 75 gives 1 minute and 15 seconds, formatted as "01:15".
    /// </summary>
    string FormatedSeconds(int seconds)
    {
        int minute = seconds / 60;
        seconds = seconds % 60;
        return string.Format("{0:00}", minute) + ":" + string.Format("{0:00}", seconds);
    }

    void NormalMode()
    {
        // Levels 1 to 21 have fixed layouts. Any other level gets 8 random saws, with behaviours
        // chosen per saw by RandomSawBehaviorForLevel.
        switch (level)
        {
            case 1:
                // In the 6-argument PlaceSaw calls the arguments are row, column, behaviour, x
                // direction and y direction.
                PlaceSaw(saw, 6, 6, 3, 1, 0);
                PlaceSaw(saw, 4, 10, 3, -1, 0);
                PlaceSaw(saw, 8, 14, 1, 1, 0);
                PlaceSaw(saw, 2, 3, 1, -1, 0);
                PlaceSawsRandomly(2, 1);
                break;
            case 2:
                PlaceSaw(saw, 2, 6, 4, 0, 1);
                PlaceSaw(saw, 4, 12, 2, 0, -1);
                PlaceSaw(saw, 6, 3, 2, 0, 1);
                PlaceSaw(saw, 8, 9, 4, 0, -1);
                PlaceSawsRandomly(2, 2);
                break;
            case 3:
                // SawVerticalLine(0, 0, 1) puts five saws in column 0 at rows 0, 2, 4, 6 and 8.
                // SawHorizontalLine(1, 9, 2) puts eight saws in row 9 at columns 1, 3 and so on up
                // to 15.
                SawVerticalLine(0, 0, 1);
                SawHorizontalLine(1, 9, 2);
                break;
            case 4:
                PlaceSawsRandomly(6, 0);
                PlaceSawsRandomly(2, 5);
                break;
            case 5:
                // Box
                PlaceSaw(saw, 2, 7, 1, -1, 0);
                PlaceSaw(saw, 2, 8, 1, 1, 0);
                PlaceSaw(saw, 7, 7, 1, -1, 0);
                PlaceSaw(saw, 7, 8, 1, 1, 0);

                // Top
                PlaceSaw(saw, 5, 5, 2, 0, 1);
                PlaceSaw(saw, 4, 5, 2, 0, -1);
                PlaceSaw(saw, 5, 10, 2, 0, 1);
                PlaceSaw(saw, 4, 10, 2, 0, -1);

                // Diamond
                PlaceSaw(saw, 6, 6, 0, -1, 1);
                PlaceSaw(saw, 3, 6, 0, -1, -1);
                PlaceSaw(saw, 6, 9, 0, 1, 1);
                PlaceSaw(saw, 3, 9, 0, 1, -1);
                break;
            case 6:
                // Location 3 runs diagonally from row 5, column 0 to row 9, column 4. Location 2
                // runs from row 0, column 11 to row 4, column 15.
                SawSnake(3, -1, 8, false);
                SawSnake(2, -1, 8, false);
                break;
            case 7:
                SawVerticalLine(1, 0, 1);
                SawVerticalLine(0, 15, 1);
                break;
            case 8:
                PlaceSaw(saw, 5, 0, 5, -1, -1);
                PlaceSaw(saw, 4, 1, 5, -1, -1);
                PlaceSaw(saw, 3, 2, 5, -1, -1);

                PlaceSaw(saw, 2, 3, 0, 1, 1);
                PlaceSaw(saw, 1, 4, 0, 1, 1);
                PlaceSaw(saw, 0, 5, 0, 1, 1);

                PlaceSaw(saw, 9, 10, 5, 1, 1);
                PlaceSaw(saw, 8, 11, 5, 1, 1);
                PlaceSaw(saw, 7, 12, 5, 1, 1);

                PlaceSaw(saw, 6, 13, 0, -1, -1);
                PlaceSaw(saw, 5, 14, 0, -1, -1);
                PlaceSaw(saw, 4, 15, 0, -1, -1);
                break;
            case 9:
                SawSnake(3, -1, 3, false);
                SawSnake(2, 1, 3, false);
                break;
            case 10:
                PlaceSaw(saw, 6, 0, 5, 1, 1);
                PlaceSaw(saw, 5, 1, 5, 1, 1);
                PlaceSaw(saw, 4, 2, 5, 1, 1);
                PlaceSaw(saw, 3, 3, 5, 1, 1);
                PlaceSaw(saw, 2, 4, 5, 1, 1);
                PlaceSaw(saw, 1, 5, 5, 1, 1);
                PlaceSaw(saw, 0, 6, 5, 1, 1);
                break;
            case 11:
                PlaceSaw(saw, 0, 0, 3, -1, 0);
                PlaceSaw(saw, 3, 4, 3, -1, 0);
                PlaceSaw(saw, 6, 4, 3, -1, 0);
                PlaceSaw(saw, 9, 0, 3, -1, 0);

                PlaceSaw(saw, 8, 15, 3, 1, 0);
                PlaceSaw(saw, 7, 15, 3, 1, 0);
                PlaceSaw(saw, 5, 11, 3, 1, 0);
                PlaceSaw(saw, 4, 11, 3, 1, 0);
                PlaceSaw(saw, 2, 15, 3, 1, 0);
                PlaceSaw(saw, 1, 15, 3, 1, 0);
                break;
            case 12:
                // The vertical wave sets saws at (0,0), (2,2), (4,4), (6,6) and (8,8). The
                // horizontal wave sets them at (1,1), (3,3), (5,5), (7,7), (9,9), (8,11), (7,13)
                // and (6,15).
                SawVerticalWave(3);
                SawHorizontalWave(4);
                break;
            case 13:
                SawHorizontalLine(1, 2, 2);
                SawHorizontalLine(0, 0, 2);
                break;
            case 14:
                // Rows 0, 3, 6 and 9 at column 0 each get a saw. The next loop adds a second saw
                // on rows 3 and 6 at the same tiles with the opposite y direction.
                for (int i = 0; i <= rows - 1; i += 3) PlaceSaw(saw, i, 0, 5, 1, 1);
                for (int i = 3; i <= 6; i += 3) PlaceSaw(saw, i, 0, 5, 1, -1);
                break;
            case 15:
                PlaceSaw(saw, 0, 0, 3, 1, 0);
                PlaceSaw(saw, 2, 2, 3, 1, 0);
                PlaceSaw(saw, 4, 4, 3, 1, 0);
                PlaceSaw(saw, 6, 6, 3, 1, 0);
                PlaceSaw(saw, 8, 8, 3, 1, 0);

                PlaceSaw(saw, 1, 7, 3, 1, 0);
                PlaceSaw(saw, 3, 9, 3, 1, 0);
                PlaceSaw(saw, 5, 11, 3, 1, 0);
                PlaceSaw(saw, 7, 13, 3, 1, 0);
                PlaceSaw(saw, 9, 15, 3, 1, 0);

                PlaceSaw(saw, 0, 12, 3, 1, 0);
                PlaceSaw(saw, 2, 14, 3, 1, 0);
                PlaceSaw(saw, 4, 14, 3, -1, 0);
                PlaceSaw(saw, 6, 12, 3, -1, 0);
                PlaceSaw(saw, 8, 10, 3, -1, 0);
                break;
            case 16:
                PlaceSaw(saw, 0, 0, 5, 1, 1);
                PlaceSaw(saw, 1, 1, 5, 1, 1);
                PlaceSaw(saw, 2, 2, 5, 1, 1);

                PlaceSaw(saw, 0, 15, 8, -1, 1);
                PlaceSaw(saw, 1, 14, 8, -1, 1);
                PlaceSaw(saw, 2, 13, 8, -1, 1);

                PlaceSaw(saw, 9, 0, 5, 1, -1);
                PlaceSaw(saw, 8, 1, 5, 1, -1);
                PlaceSaw(saw, 7, 2, 5, 1, -1);

                PlaceSaw(saw, 9, 15, 8, -1, -1);
                PlaceSaw(saw, 8, 14, 8, -1, -1);
                PlaceSaw(saw, 7, 13, 8, -1, -1);
                break;
            case 17:
                PlaceSaw(saw, 0, 3, 9, 1, 0);
                PlaceSaw(saw, 3, 6, 9, 1, 0);
                PlaceSaw(saw, 6, 9, 9, 1, 0);
                PlaceSaw(saw, 9, 12, 9, 1, 0);

                PlaceSaw(saw, 3, 15, 10, 0, -1);
                PlaceSaw(saw, 0, 12, 10, 0, 1);
                PlaceSaw(saw, 3, 9, 10, 0, 1);
                PlaceSaw(saw, 6, 6, 10, 0, 1);
                PlaceSaw(saw, 9, 3, 10, 0, 1);
                PlaceSaw(saw, 6, 0, 10, 0, -1);
                break;
            case 18:
                PlaceSaw(saw, 9, 0, 5, -1, -1);
                PlaceSaw(saw, 7, 2, 5, -1, -1);
                PlaceSaw(saw, 5, 4, 5, -1, -1);
                PlaceSaw(saw, 3, 6, 5, -1, -1);
                PlaceSaw(saw, 1, 8, 5, -1, -1);
                PlaceSaw(saw, 1, 10, 5, -1, 1);
                PlaceSaw(saw, 3, 12, 5, -1, 1);
                PlaceSaw(saw, 5, 14, 5, -1, 1);
                PlaceSaw(saw, 7, 14, 5, 1, 1);
                PlaceSaw(saw, 9, 12, 5, 1, 1);
                break;
            case 19:
                PlaceSaw(saw, 0, 0, 4, 0, 1);
                PlaceSaw(saw, 2, 3, 4, 0, 1);
                PlaceSaw(saw, 4, 6, 4, 0, 1);
                PlaceSaw(saw, 4, 9, 4, 0, 1);
                PlaceSaw(saw, 2, 12, 4, 0, 1);
                PlaceSaw(saw, 0, 15, 4, 0, 1);

                PlaceSaw(saw, 8, 1, 4, 0, -1);
                PlaceSaw(saw, 8, 2, 4, 0, -1);
                PlaceSaw(saw, 6, 4, 4, 0, -1);
                PlaceSaw(saw, 6, 5, 4, 0, -1);
                PlaceSaw(saw, 4, 7, 4, 0, -1);
                PlaceSaw(saw, 4, 8, 4, 0, -1);
                PlaceSaw(saw, 6, 10, 4, 0, -1);
                PlaceSaw(saw, 6, 11, 4, 0, -1);
                PlaceSaw(saw, 8, 13, 4, 0, -1);
                PlaceSaw(saw, 8, 14, 4, 0, -1);
                break;
            case 20:
                PlaceSaw(saw, 5, 0, 8, -1, -1);
                PlaceSaw(saw, 2, 3, 8, 1, -1);
                PlaceSaw(saw, 1, 6, 8, 1, 1);
                PlaceSaw(saw, 4, 9, 8, 1, 1);
                PlaceSaw(saw, 7, 12, 8, 1, 1);
                PlaceSaw(saw, 8, 15, 8, 1, -1);
                PlaceSaw(saw, 5, 12, 8, -1, -1);
                PlaceSaw(saw, 2, 9, 8, -1, -1);
                break;
            case 21:
                PlaceSawsRandomly(2, 5);
                PlaceSawsRandomly(3, 0);
                PlaceSawsRandomly(5, 1);
                PlaceSawsRandomly(5, 2);
                break;
            default:
                // Passing no behaviour means -1, which makes PlaceSawsRandomly pick a behaviour
                // for each saw.
                PlaceSawsRandomly(8);
                break;
        }
    }

    void RandomMode()
    {
        // Example: level 1 gives scale 0 and 2 saws. Level 5 gives ceil(ln 5 / ln 1.6) =
        // ceil(3.42) = 4, so 6 saws.
        int scale = Mathf.CeilToInt(Mathf.Log(level, 1.6f));
        // For a positive level the remainder is 0 to 3. Remainder 0 gives a random behaviour per
        // saw, and 1, 2 and 3 give the fixed behaviours 3, 4 and 0.
        int qtdMod = level % 4;
        int qtd = 2 + scale;
        switch (qtdMod)
        {
            case 0:
                PlaceSawsRandomly(qtd);
                break;
            case 1:
                PlaceSawsRandomly(qtd, 3);
                break;
            case 2:
                PlaceSawsRandomly(qtd, 4);
                break;
            case 3:
                PlaceSawsRandomly(qtd, 0);
                break;
            default:
                PlaceSawsRandomly(qtd);
                break;
        }
    }

    /// <summary>
    /// Called once, from IncreasePickedUpItems, when the required trees are collected. exitUnveiled
    /// blocks any second call from there.
    /// </summary>
    public void UnveilExit()
    {
        int r, c;

        if (normalMode)
        {
            Vector2 currentBotPos = player.transform.position;
            // Draws tiles with replacement until one passes both tests.
            while (true)
            {
                int[] place = availableTiles[Random.Range(0, availableTiles.Count)] as int[];
                // Converts the tile to world coordinates as PlaceElement does (column - 7.5, row -
                // 4.5), so the distance is measured against the bot's current position, not its
                // start tile.
                if (CanPositionObstacle(place[0], place[1]) && Vector2.Distance(new Vector2(place[1] - 7.5f, place[0] - 4.5f), currentBotPos) > 2f)
                {
                    r = place[0];
                    c = place[1];
                    break;
                }
            }
        }
        else
        {
            // Awake reserved this tile in random mode before obstacles were placed.
            r = 4;
            c = 7;
        }

        levelExit = PlaceElement(exit, r, c, -1.25f);
        exitUnveiled = true;

        // Invoked by name 2 seconds later, so renaming ActivateExit silently stops the exit from
        // becoming enterable.
        Invoke("ActivateExit", 2f);
    }

    public void ActivateExit()
    {
        levelExit.GetComponent<Collider2D>().enabled = true;
    }

    /// <summary>
    /// Returns true when the tile is free, is not the bot's start tile, and its occupied neighbours
    /// form at most one unbroken run around it. This keeps the new obstacle from joining two
    /// separate blocked areas.
    /// </summary>
    bool CanPositionObstacle(int r, int c)
    {
        if ((r == botPos.y && c == botPos.x) || tiles[r][c]) return false;

        // The eight neighbours in clockwise order, starting at (r + 1, c - 1). Any neighbour
        // outside the grid counts as occupied.
        bool[] surroundings = new bool[8]
        {
            c > 0 && r < rows - 1 ? tiles[r + 1][c - 1] : true,
            r < rows - 1 ? tiles[r + 1][c] : true,
            c < columns - 1 && r < rows - 1 ? tiles[r + 1][c + 1] : true,
            c < columns - 1 ? tiles[r][c + 1] : true,
            c < columns - 1 && r > 0 ? tiles[r - 1][c + 1] : true,
            r > 0 ? tiles[r - 1][c] : true,
            c > 0 && r > 0 ? tiles[r - 1][c - 1] : true,
            c > 0 ? tiles[r][c - 1] : true
        };

        // Counts runs of occupied neighbours. A run starting at index 7 that continues into index
        // 0 is merged by the decrement. Example at corner (0,0) with nothing nearby:
        // T,F,F,F,T,T,T,T gives runs at 0 and 4, and the wrap brings the count to 1, so the tile
        // is allowed.
        int count = 0;
        for (int i = 0; i < surroundings.Length; i++)
        {
            if (surroundings[i])
            {
                if (i == 0 || !surroundings[i - 1]) count++;
                if (i == 7 && surroundings[0]) count--;
            }
        }

        // Example: a middle tile with obstacles only directly above and below has two separate
        // runs, so the count is 2 and the tile is rejected.
        return count < 2;
    }

    GameObject PlaceElement(GameObject element, int r, int c, float z)
    {
        // columns / 2 and rows / 2 are integer divisions (8 and 5), so column 0 maps to x = -7.5,
        // column 15 to x = 7.5 and row 9 to y = 4.5.
        GameObject newElement = Instantiate(element, new Vector3(c - columns / 2 + 0.5f, r - rows / 2 + 0.5f, z), Quaternion.identity) as GameObject;
        // Every element except the bot marks its tile, including saws and the exit.
        if (element != bot) tiles[r][c] = true;

        return newElement;
    }
    /// <summary>
    /// Uses z = -1 for obstacles and trees. The other callers use -2 for the bot, -1.5 for saws and
    /// -1.25 for the exit.
    /// </summary>
    GameObject PlaceElement(GameObject element, int r, int c)
    {
        return PlaceElement(element, r, c, -1f);
    }

    Saw PlaceSaw(GameObject saw, int r, int c)
    {
        return PlaceElement(saw, r, c, -1.5f).GetComponent<Saw>();
    }
    void PlaceSaw(GameObject saw, int r, int c, int behavior)
    {
        Saw s = PlaceSaw(saw, r, c);
        s.SetBehavior(behavior);
    }
    void PlaceSaw(GameObject saw, int r, int c, int behavior, int xDir, int yDir)
    {
        Saw s = PlaceSaw(saw, r, c);
        s.SetDirections(xDir, yDir);
        s.SetBehavior(behavior);
    }

    /// <summary>
    /// A negative behaviour asks RandomSawBehaviorForLevel for a new value for each saw.
    /// </summary>
    void PlaceSawsRandomly(int qtd, int behavior)
    {
        // It generates qtd saws
        for (int s = 0; s < qtd; s++)
        {
            while (true)
            {
                int r = Random.Range(0, rows);
                int c = Random.Range(0, columns);
                // The distance is in grid units from the bot's start tile, and no other placement
                // test applies. Example: (5,5) is exactly 3 from (8,5) and is redrawn, while (5,4)
                // is about 3.16 away and is accepted.
                if (Vector2.Distance(new Vector2(c, r), botPos) > 3)
                {
                    PlaceSaw(saw, r, c, behavior < 0 ? RandomSawBehaviorForLevel() : behavior);
                    break;
                }
            }
        }
    }
    void PlaceSawsRandomly(int qtd)
    {
        PlaceSawsRandomly(qtd, -1);
    }

    int RandomSawBehaviorForLevel()
    {
        if (normalMode)
        {
            // Below level 6 the threshold is at most 0, so the first branch is almost always
            // taken. At level 20 the second branch has a 0.225 chance and returns 6 to 10, because
            // the int maximum is excluded.
            if (Random.value > (level - 5) * 0.015f)
            {
                // Roughly two thirds of the time this returns 1 to 4, otherwise 5.
                if (Random.value > 0.33f) return Random.Range(1, 5);
                else return 5;
            }
            else return Random.Range(6, 11);
        }
        else return Random.Range(0, 6);
    }

    void SawVerticalLine(int firstLine, int column, int behavior)
    {
        // Covers rows firstLine, firstLine + 2 and so on below firstLine + 10, which is five saws.
        // A firstLine of 0 or 1 keeps every row inside the grid.
        for (int r = firstLine; r < firstLine + rows; r += 2) PlaceSaw(saw, r, column, behavior, 1, 0);
    }

    void SawHorizontalLine(int firstColumn, int line, int behavior)
    {
        // Covers eight columns spaced by 2. A firstColumn of 0 or 1 keeps them inside the 16
        // columns.
        for (int c = firstColumn; c < firstColumn + columns; c += 2) PlaceSaw(saw, line, c, behavior, 0, 1);
    }

    void SawVerticalWave(int behavior)
    {
        for (int r = 0; r < rows; r += 2) PlaceSaw(saw, r, r, behavior, -1, 0);
    }

    void SawHorizontalWave(int behavior)
    {
        int r = 0;
        for (int c = 1; c < columns; c += 2)
        {
            // Climbs diagonally while the column fits within the row count, then descends by one
            // row per step. Example: c = 11 gives r = 8.
            if (c < rows) r = c;
            else r--;
            PlaceSaw(saw, r, c, behavior, 0, 1);
        }
    }

    /// <summary>
    /// location 1 to 4 picks a start corner block. Any other value leaves the start at (0,0).
    /// </summary>
    void SawSnake(int location, int dir, int behavior, bool inverted)
    {
        int c = 0;
        int r = 0;

        if (!inverted)
        {
            switch (location)
            {
                case 1:
                    c = 0;
                    r = 0;
                    break;
                case 2:
                    c = 11;
                    r = 0;
                    break;
                case 3:
                    c = 0;
                    r = 5;
                    break;
                case 4:
                    c = 11;
                    r = 5;
                    break;
            }
        }
        else
        {
            switch (location)
            {
                case 1:
                    c = 0;
                    r = 4;
                    break;
                case 2:
                    c = 11;
                    r = 4;
                    break;
                case 3:
                    c = 0;
                    r = 9;
                    break;
                case 4:
                    c = 11;
                    r = 9;
                    break;
            }
        }

        if (!inverted)
        {
            // Non-inverted snakes go up one row and right one column per saw. Both directions are
            // set to dir.
            for (int i = 0; i < 5; i++)
            {
                PlaceSaw(saw, r, c, behavior, dir, dir);
                r++;
                c++;
            }
        }
        else
        {
            // Inverted snakes go down one row per saw, and the y direction is the negation of dir.
            for (int i = 0; i < 5; i++)
            {
                PlaceSaw(saw, r, c, behavior, dir, dir * -1);
                r--;
                c++;
            }
        }
    }

    IEnumerator ShowButton(Button button)
    {
        button.gameObject.SetActive(true);
        Image icon = button.transform.GetChild(0).GetComponent<Image>();
        Text text = button.transform.GetChild(1).GetComponent<Text>();
        Color buttonColor = button.image.color;
        buttonColor.a = 0f;

        // Alpha rises by deltaTime each frame, so the fade takes about one second regardless of
        // frame rate.
        while (buttonColor.a < 1)
        {
            yield return new WaitForEndOfFrame();
            text.color = icon.color = Color.Lerp(text.color, Color.white, 1.5f * Time.deltaTime);
            buttonColor.a += 1f * Time.deltaTime;
            button.image.color = buttonColor;
        }

        // Lerp only approaches white, so the final colour is set explicitly.
        text.color = icon.color = Color.white;
    }
    IEnumerator SawSoundFadeOut()
    {
        while (sawSound.volume > 0f)
        {
            // The volume drops by a fixed amount per frame rather than per second. At 60 frames
            // per second a full-volume sound takes about 17 seconds to fade.
            sawSound.volume -= 0.001f;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Runs the end-of-level sequence and ends by showing the next-level button and then the
    /// banner. GoToNextLevel stops it through victoryCoroutine.
    /// </summary>
    public IEnumerator Victory()
    {
        // Runs first so that the static tree total and the no-damage streak are updated before
        // scoring.
        CheckAchievementsProgress();

        StartCoroutine("SawSoundFadeOut");
        canPause = false;
        victoryScreen.SetAsLastSibling();
        victoryScreen.gameObject.SetActive(true);

        if (normalMode)
        {
            if (level == 21 && !GameController.WasNormalModeBeaten()) GameController.NormalModeBeaten();

            // Example: health 100 and 4 trees give 10 x 4000 = 40000 points. Any health below 10
            // gives a health score of 0 and therefore a level score of 0.
            int healthScore = Mathf.FloorToInt(player.Health * 0.1f);
            int pickedUpTreesScore = pickedUpTrees * 1000;
            int levelScore = healthScore * pickedUpTreesScore;

            // Health section
            Transform healthBar = victoryScreen.Find("VictoryHealth").Find("VictoryHealthBar1").GetComponent<Image>().transform;
            Vector3 healthBarScale = healthBar.localScale;
            // The bar's x scale is health divided by 100.
            healthBarScale.x = player.Health * 0.01f;
            healthBar.transform.localScale = healthBarScale;
            victoryScreen.Find("VictoryHealth").Find("VictoryHealthResult").GetComponent<Text>().text = string.Format("= {0}", healthScore);

            // Trees section
            victoryScreen.Find("VictoryTrees").Find("TreesNumber").GetComponent<Text>().text = string.Format("{0:00}", pickedUpTrees);
            victoryScreen.Find("VictoryTrees").Find("VictoryTreesResult").GetComponent<Text>().text = string.Format("= {0}", pickedUpTreesScore);

            // Multiplication calcules
            victoryScreen.Find("VictoryMultiplication").Find("X").GetComponent<Text>().text = string.Format("{0} x {1} =", healthScore, pickedUpTreesScore);
            victoryScreen.Find("VictoryMultiplication").Find("VictoryMultiplicationResult").GetComponent<Text>().text = string.Format("{0}", levelScore);

            // Set the score
            score += levelScore;
            // Zero-padded to seven digits, so 40000 shows as 0040000.
            victoryScreen.Find("VictoryTotalScore").GetComponent<Text>().text = string.Format("{0:0000000}", score);

            // Check if there was a new record
            if (score > GameController.GetScoreRecord()) GameController.SetScoreRecord(score);

            // Update Google Play leaderboard
            if (Social.localUser.authenticated) Social.ReportScore(GameController.GetScoreRecord(), "LEADERBOARD_ID", null);

            uiAnim.Play("Victory");
            yield return new WaitForSeconds(2.42f);
        }
        else
        {
            uiAnim.Play("InfiniteModeVictory");
            yield return new WaitForSeconds(1.36f);
            // Before the final level the animation is cut short. On the final level it gets four
            // more seconds.
            if (level < infiniteModeLevels) uiAnim.Stop();
            else yield return new WaitForSeconds(4f);
        }

        levelEnded = true;

        // Waits for the button fade to finish, then waits 5.2 more seconds before the banner
        // shows.
        yield return ShowButton(victoryScreen.Find("VictoryButton").GetComponent<Button>());

        yield return new WaitForSeconds(5.2f);
        banner.Show();
    }

    /// <summary>
    /// Unlike Victory, this starts the two button fades in parallel and never shows the banner
    /// after them. The banner appears 0.5 seconds in.
    /// </summary>
    public IEnumerator GameOver()
    {
        canPause = false;
        StartCoroutine("SawSoundFadeOut");

        Soundtrack.FadeOut(0.0024f);

        gameOverScreen.SetAsLastSibling();
        gameOverScreen.gameObject.SetActive(true);

        uiAnim.Play("GameOver");

        yield return new WaitForSeconds(0.5f);
        banner.Show();

        yield return new WaitForSeconds(1.7f);

        // Any record value other than Score, Level or Infinite reaches the default branch, which
        // plays the combined score-and-level animation.
        if (GameController.record != GameController.NewRecord.No)
        {
            uiAnim.Play("GameOverNewRecord");
            gameOverScreen.Find("NewScoreRecord").Find("NewScoreRecordValue").GetComponent<Text>().text = score.ToString();
            gameOverScreen.Find("NewLevelRecord").Find("NewLevelRecordValue").GetComponent<Text>().text = level.ToString();

            yield return new WaitForSeconds(1.6f);
            switch (GameController.record)
            {
                case GameController.NewRecord.Score:
                    uiAnim.Play("GameOverScoreRecord");
                    break;
                case GameController.NewRecord.Level:
                case GameController.NewRecord.Infinite:
                    uiAnim.Play("GameOverLevelRecord");
                    break;
                default:
                    uiAnim.Play("GameOverScoreAndLevelRecord");
                    break;
            }
        }

        levelEnded = true;

        StartCoroutine(ShowButton(gameOverScreen.Find("GameOverButton").GetComponent<Button>()));
        StartCoroutine(ShowButton(gameOverScreen.Find("RankingButton").GetComponent<Button>()));
    }

    public void Restart(bool fromPauseMenu)
    {
        // PauseGame sets the time scale to 0, so a restart from the pause menu must restore it
        // before the next scene runs.
        if (fromPauseMenu) Time.timeScale = 1f;
        GameController.LoadScene(GameController.Scenes.Main);
        GameController.PlayButtonClip();
        banner.Hide();
    }

    public void GoToRanking()
    {
        GameController.PlayButtonClip();
        GameController.LoadScene(GameController.Scenes.Ranking);
        banner.Hide();
    }

    public void GoToNextLevel()
    {
        StopCoroutine(victoryCoroutine);
        // Level 21 ends normal mode and level 33 ends random mode. Any other level reloads the
        // game scene, whose Awake advances level.
        if (normalMode && level == 21) GameController.LoadScene(GameController.Scenes.End);
        else if (!normalMode && level == infiniteModeLevels)
        {
            Soundtrack.FadeOut(0.0075f);
            GameController.LoadScene(GameController.Scenes.Main);
        }
        else GameController.LoadScene(GameController.Scenes.Game);
        GameController.PlayButtonClip();
        banner.Hide();
    }

    void OnApplicationPause(bool paused)
    {
        // Outside the pausable phase the time scale simply follows the application pause state.
        // Inside it, pausing opens the pause menu and returning does not resume, so play continues
        // only after ResumeGame.
        if (!canPause) Time.timeScale = paused ? 0 : 1;
        else if (paused) PauseGame();
    }

    public void PauseGame()
    {
        // Has no effect before the countdown starts or after Victory or GameOver.
        if (canPause)
        {
            pauseScreen.transform.SetAsLastSibling();
            pauseScreen.SetActive(true);

            Soundtrack.Pause();

            Time.timeScale = 0f;
        }
    }

    public void ResumeGame()
    {
        // Does not check canPause, because it is reached only from the pause screen.
        pauseScreen.SetActive(false);
        Soundtrack.Resume();
        Time.timeScale = 1f;
        GameController.PlayButtonClip();
    }

    void Update()
    {
        // PC action for pause
        if (Input.GetKeyDown(KeyCode.Escape)) PauseGame();
    }

    /// <summary>
    /// Fades a red flash on the first health child by reducing alpha and red by deltaTime each
    /// frame. That takes about 0.43 seconds, after which red is zeroed at the remaining low alpha.
    /// </summary>
    IEnumerator HealthImageFade()
    {
        Image healthImg = health.GetChild(0).GetComponent<Image>();
        Color healthImgNewColor = new Color(0.85f, 0f, 0f);
        healthImgNewColor.a = 0.5f;

        while (healthImgNewColor.a > 0.075f)
        {
            healthImgNewColor.a -= Time.deltaTime;
            healthImgNewColor.r -= Time.deltaTime;
            healthImg.color = healthImgNewColor;
            yield return new WaitForEndOfFrame();
        }

        healthImgNewColor.r = 0;
        healthImg.color = healthImgNewColor;
    }

    /// <summary>
    /// targetValue is the new health on a 0 to 100 scale. The bar shrinks toward targetValue / 100
    /// at 0.5 scale units per second, so dropping from 1.0 to 0.7 takes about 0.6 seconds.
    /// </summary>
    public IEnumerator DecreaseHealth(float targetValue)
    {
        Image healthBar = health.GetChild(1).GetComponent<Image>();
        float newXScale = targetValue * 0.01f;
        if (newXScale < 0f) newXScale = 0f;

        // Health above 60 tints the bar yellow, and anything else tints it red.
        if (targetValue > 60f) healthBar.color = new Color(1f, 1f, 0f, 0.75f);
        else healthBar.color = new Color(1f, 0f, 0f, 0.75f);

        StartCoroutine(HealthImageFade());

        float speed = 0.5f;
        while (health.transform.localScale.x > newXScale)
        {
            Vector3 newScale = health.transform.localScale - new Vector3(speed * Time.deltaTime, 0f, 0f);
            // Clamped so the last frame's step cannot push the scale below zero.
            if (newScale.x < 0f) newScale.x = 0f;
            health.transform.localScale = newScale;

            if (speed > 3f) speed -= 7f * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // If the bot health gone, then end the game
        if (targetValue <= 1f) yield return GameOver();
    }

    public void IncreasePickedUpItems()
    {
        // In random mode a single tree is needed. In normal mode on levels 1 to 6, the third tree
        // unveils the exit.
        pickedUpTrees++;
        if (pickedUpTrees >= treesNeeded && !exitUnveiled) UnveilExit();
    }

    /// <summary>
    /// Updates the static tree total and the streak of levels finished at full health. Both are
    /// updated before the sign-in check, so they advance even when no social user is signed in.
    /// </summary>
    void CheckAchievementsProgress()
    {
        // Achievements
        totalTrees += pickedUpTrees;

        // The streak resets on any level finished with less than 100 health.
        if (player.Health == 100f) completedLevelsWithNoDamage++;
        else completedLevelsWithNoDamage = 0;

        if (!Social.localUser.authenticated) return;

        if (normalMode)
        {
            switch (level)
            {
                case 3:
                    Social.ReportProgress("ACHIEVEMENT_CONCLUDE_3_LEVELS_ID", 100.0, null);
                    break;
                case 6:
                    Social.ReportProgress("ACHIEVEMENT_CONCLUDE_6_LEVELS_ID", 100.0, null);
                    break;
                case 9:
                    Social.ReportProgress("ACHIEVEMENT_CONCLUDE_9_LEVELS_ID", 100.0, null);
                    break;
                case 12:
                    Social.ReportProgress("ACHIEVEMENT_CONCLUDE_12_LEVELS_ID", 100.0, null);
                    break;
                case 15:
                    Social.ReportProgress("ACHIEVEMENT_CONCLUDE_15_LEVELS_ID", 100.0, null);
                    break;
                case 18:
                    Social.ReportProgress("ACHIEVEMENT_CONCLUDE_18_LEVELS_ID", 100.0, null);
                    break;
                case 21:
                    Social.ReportProgress("ACHIEVEMENT_CONCLUDE_21_LEVELS_ID", 100.0, null);
                    break;
            }

            // These checks use the running total and are repeated after every later victory once a
            // threshold is passed.
            if (totalTrees >= 70) Social.ReportProgress("ACHIEVEMENT_COLLECT_70_TREES_ID", 100.0, null);
            if (totalTrees >= 140) Social.ReportProgress("ACHIEVEMENT_COLLECT_140_TREES_ID", 100.0, null);
            if (totalTrees >= 210) Social.ReportProgress("ACHIEVEMENT_COLLECT_210_TREES_ID", 100.0, null);

            // Reported only when the streak equals exactly 6 or exactly 12.
            if (completedLevelsWithNoDamage == 6) Social.ReportProgress("ACHIEVEMENT_6_LEVELS_NO_DAMAGE_ID", 100.0, null);
            else if (completedLevelsWithNoDamage == 12) Social.ReportProgress("ACHIEVEMENT_12_LEVELS_NO_DAMAGE_ID", 100.0, null);
        }
        else
        {
            switch (level)
            {
                case 11:
                    Social.ReportProgress("ACHIEVEMENT_INFINITE_11_LEVELS_ID", 100.0, null);
                    break;
                case 22:
                    Social.ReportProgress("ACHIEVEMENT_INFINITE_22_LEVELS_ID", 100.0, null);
                    break;
                case 33:
                    Social.ReportProgress("ACHIEVEMENT_INFINITE_33_LEVELS_ID", 100.0, null);
                    break;
            }
        }
    }
}
