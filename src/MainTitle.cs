using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

//Controlador do título inicial (MainTitle)
public class MainTitle : MonoBehaviour
{

    public Text normalRecord;
    public Button infiniteModeButton;

    /// <summary>
    /// Static, so it survives scene reloads and the sign-in sequence runs only on the first title
    /// visit of each app run.
    /// </summary>
    static bool firstAccess = true;

    IEnumerator Start()
    {
        GameController.PlayTransitionClip();

        LevelManager.score = 0;
        // Stays -1 until StartGame or StartInfiniteMode sets level 0.
        LevelManager.level = -1;
        LevelManager.totalTrees = 0;
        LevelManager.completedLevelsWithNoDamage = 0;

        // Pads to seven digits, e.g. a record of 1234 shows as 0001234.
        normalRecord.text = string.Format("<size=24>record</size>\n{0:0000000}", GameController.GetScoreRecord());

        if (GameController.WasNormalModeBeaten())
        {
            // Swaps the first child off and the second on, then enables the button.
            infiniteModeButton.transform.GetChild(0).gameObject.SetActive(false);
            infiniteModeButton.transform.GetChild(1).gameObject.SetActive(true);
            infiniteModeButton.interactable = true;
        }

        if(GameController.record == GameController.NewRecord.No)
        {
            yield return null;
        }
        else
        {
            switch (GameController.record)
            {
                case GameController.NewRecord.Score:
                case GameController.NewRecord.ScoreAndLevel:
                    // Only score records show the marker; other values of record change nothing
                    // here.
                    normalRecord.transform.GetChild(0).gameObject.SetActive(true);
                    break;
            }

            // Cleared so the marker shows on just one title visit.
            GameController.record = GameController.NewRecord.No;
        }

        if (firstAccess)
        {
            //Autenticar com o Google Play Games e habilitar a reprodução da trilha sonora
            GooglePlayGames.PlayGamesPlatform.Activate();

            if (!GameController.PlayGamesConnectionRefused)
            {
                yield return new WaitForSeconds(2.1f);

                Social.localUser.Authenticate(success => {

                    if (!success)
                    {
                        // Kept in PlayerPrefs, so Start skips sign-in on later runs too.
                        GameController.PlayGamesConnectionRefused = true;
                        FirstMainTitle();
                    }
                    else
                    {
                        string serverUID = GooglePlayGames.PlayGamesPlatform.Instance.GetUserId();

                        // Keeps the first account that signed in on this device; later sign-ins
                        // never overwrite it.
                        if (!PlayerPrefs.HasKey("GPGSUID"))
                        {
                            PlayerPrefs.SetString("GPGSUID", serverUID);
                        }

                        //É.. realmente parece que a conta logada no Play Games não é a que havia sido conectada primeiro, neste jogador no celular
                        //Isso em caso de o jogador ter trocado de conta do Play Games, o que faria o jogo reportar scores incorretos e mostrar a listagem de jogadores com recordes irreais
                        if (PlayerPrefs.GetString("GPGSUID") == serverUID)
                        {
                            // Reports the local record only when the signed-in account matches the
                            // stored one.
                            Social.ReportScore(GameController.GetScoreRecord(), GPGSIds.leaderboard_infinite_mode_rankings, null);
                            FirstMainTitle();
                        }
                        else
                            GooglePlayGames.PlayGamesPlatform.Instance.LoadScores(
                                GPGSIds.leaderboard_infinite_mode_rankings,
                                GooglePlayGames.BasicApi.LeaderboardStart.PlayerCentered,
                                12, GooglePlayGames.BasicApi.LeaderboardCollection.Public,
                                GooglePlayGames.BasicApi.LeaderboardTimeSpan.AllTime,
                                (data =>
                                {
                                    // Stale cached data is accepted as well as fresh data.
                                    if (((data.Status == GooglePlayGames.BasicApi.ResponseStatus.Success) || (data.Status == GooglePlayGames.BasicApi.ResponseStatus.SuccessWithStale)) && data.PlayerScore != null)
                                    {
                                        // The leaderboard value is cast to int.
                                        GameController.SetScoreRecord((int)data.PlayerScore.value);
                                        GameController.record = GameController.NewRecord.No;
                                        normalRecord.text = string.Format("<size=24>record</size>\n{0:0000000}", GameController.GetScoreRecord());
                                    }

                                    // Runs whether or not the load succeeded, so the title
                                    // animation always starts.
                                    FirstMainTitle();
                                }));
                    }

                }
                );
            }
            else
            {
                FirstMainTitle();
            }
            firstAccess = false;
        }
        else
        {
            //Não sendo o primeiro acesso, desativa a trilha sonora
            Soundtrack.Reset();
            // Later visits skip the intro animation.
            GetComponent<Animator>().Play("NoAnimTitle");
        }
    }

    public void FirstMainTitle()
    {
        //Depois que a sequência do início termina (mandei essa função ser sempre chamada ao final da animação), voolta com a trilha sonora
        Soundtrack.Resume();
        //No primeiro acesso não há nenhuma animação, então pula e comecei com a animação chatinha :D
        GetComponent<Animator>().Play("MainTitle");
    }

    //Inicia uma nova partida no modo normal (que possui um término)
    public void StartGame()
    {
        LevelManager.normalMode = true;
        LevelManager.level = 0;
        GameController.PlayButtonClip();

        // GetInt returns 0 for a missing key, so new players get the tutorial until the count
        // reaches 3.
        if (PlayerPrefs.GetInt("TutorialCount") < 3)
        {
            GameController.LoadScene(GameController.Scenes.Tutorial);
        }
        else
        {
            GameController.LoadScene(GameController.Scenes.Game);
        }
    }

    //Inicia uma nova partida no modo infinito, caso já tenha limpado o modo normal
    public void StartInfiniteMode()
    {
        LevelManager.normalMode = false;
        LevelManager.level = 0;
        GameController.PlayButtonClip();
        GameController.LoadScene(GameController.Scenes.Game);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        { 
            Application.Quit();
        }
    }

    public void Share()
    {
        GameController.Share();
    }

    //Chama o método estático LoadScene() do GameController, que seta a cena que será carregada para Ranking e chama a cena de loading
    public void GoToRanking()
    {
        Soundtrack.FadeOut(0.0075f);
        GameController.PlayButtonClip();
        GameController.LoadScene(GameController.Scenes.Ranking);
    }
}
