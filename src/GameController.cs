using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// One persistent object made in the Main scene: scene loads, records kept in PlayerPrefs, the two
/// sound effects, the camera size and sharing.
/// </summary>
public class GameController : MonoBehaviour
{
    public enum Scenes { Main, Game, Tutorial, Ranking, End }
    public enum NewRecord { No, Score, Level, ScoreAndLevel, Infinite }

    public AudioSource transitionClip;
    public AudioSource buttonClip;

    /// <summary>
    /// The record set since the title last showed it. Game over and the title's marker read it.
    /// </summary>
    public static NewRecord record = NewRecord.No;

    static GameController instance;

    void Awake()
    {
        KeepFirst(ref instance, this);
    }

    /// <summary>
    /// Every visit to the Main scene makes a new persistent object; only the first stays.
    /// </summary>
    public static bool KeepFirst<T>(ref T instance, T candidate) where T : MonoBehaviour
    {
        if (instance)
        {
            Destroy(candidate.gameObject);
            return false;
        }
        instance = candidate;
        DontDestroyOnLoad(candidate.gameObject);
        return true;
    }

    public static void LoadScene(Scenes scene)
    {
        SceneManager.LoadScene(scene.ToString());
    }

    public static int GetScoreRecord()
    {
        return PlayerPrefs.GetInt("ScoreRecord");
    }

    public static void SetScoreRecord(int score)
    {
        PlayerPrefs.SetInt("ScoreRecord", score);
        MarkRecord(NewRecord.Score);
    }

    public static int LevelRecord
    {
        get { return PlayerPrefs.GetInt("LevelRecord"); }
        set
        {
            PlayerPrefs.SetInt("LevelRecord", value);
            MarkRecord(NewRecord.Level);
        }
    }

    public static int InfiniteRecord
    {
        get { return PlayerPrefs.GetInt("InfiniteRecord"); }
        set
        {
            PlayerPrefs.SetInt("InfiniteRecord", value);
            record = NewRecord.Infinite;
        }
    }

    // A score record and a level record in the same run make ScoreAndLevel
    static void MarkRecord(NewRecord newRecord)
    {
        if (record == NewRecord.No || record == newRecord) record = newRecord;
        else record = NewRecord.ScoreAndLevel;
    }

    public static bool WasNormalModeBeaten()
    {
        return PlayerPrefs.GetInt("NormalModeBeaten") == 1;
    }

    public static void NormalModeBeaten()
    {
        PlayerPrefs.SetInt("NormalModeBeaten", 1);
    }

    /// <summary>
    /// Kept in PlayerPrefs, so a refused sign-in is not asked again on later runs.
    /// </summary>
    public static bool PlayGamesConnectionRefused
    {
        get { return PlayerPrefs.GetInt("PlayGamesConnectionRefused") == 1; }
        set { PlayerPrefs.SetInt("PlayGamesConnectionRefused", value ? 1 : 0); }
    }

    public static void CameraCorretSize()
    {
        // The 16 x 10 board fits the height (half of it is 5) or, on screens narrower than 16:10,
        // the width (half of it is 8)
        float aspect = (float)Screen.width / Screen.height;
        Camera.main.orthographicSize = Mathf.Max(5f, 8f / aspect);
    }

    public static void PlayTransitionClip()
    {
        instance.transitionClip.Play();
    }

    public static void PlayButtonClip()
    {
        instance.buttonClip.Play();
    }

    public static void Share()
    {
        string text = string.Format("My record is {0:0000000} points!", GetScoreRecord());
        Application.OpenURL("mailto:?body=" + System.Uri.EscapeDataString(text));
    }
}
