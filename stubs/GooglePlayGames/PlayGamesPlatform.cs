// Stand-in for the Google Play Games sign-in and leaderboard service, which these machines lack.
// Sign-in succeeds only when the environment variable PLAY_GAMES_USER names an account; each
// account's best score per leaderboard is kept in PlayGamesScores.txt in the working folder.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        const string file = "PlayGamesScores.txt";

        public static PlayGamesPlatform Instance = new PlayGamesPlatform();

        string user;

        /// <summary>Makes this the platform that Social uses.</summary>
        public static void Activate() { Social.Active = Instance; }

        public ILocalUser localUser { get { return this; } }
        public bool authenticated { get { return user != null; } }

        public void Authenticate(Action<bool> callback)
        {
            user = Environment.GetEnvironmentVariable("PLAY_GAMES_USER");
            if (user == "") user = null;
            Console.WriteLine(authenticated ? "[play games] signed in as " + user : "[play games] sign-in refused");
            callback(authenticated);
        }

        public string GetUserId() { return user; }

        /// <summary>Keeps the account's best score on the board.</summary>
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Console.WriteLine("[play games] score " + score + " reported to " + board);
            string[][] rows = Rows();
            if (score > (Best(rows, board) ?? -1))
                File.WriteAllLines(file, rows.Where(r => r[0] != user || r[1] != board).Select(r => string.Join("\t", r)).Append(user + "\t" + board + "\t" + score));
            callback?.Invoke(true);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Console.WriteLine("[play games] achievement " + achievementID + " " + progress + "%");
            callback?.Invoke(true);
        }

        /// <summary>
        /// Answers with the account's score on the board; a board with no scores does not load, and
        /// one without the account's score loads with no player score.
        /// </summary>
        public void LoadScores(string board, LeaderboardStart start, int rowCount, LeaderboardCollection collection, LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback)
        {
            string[][] rows = Rows();
            long? best = Best(rows, board);
            callback(new LeaderboardScoreData
            {
                Status = rows.Any(r => r[1] == board) ? ResponseStatus.Success : ResponseStatus.InternalError,
                PlayerScore = best.HasValue ? new Score { value = best.Value } : null
            });
        }

        string[][] Rows() { return File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('\t')).Where(r => r.Length == 3).ToArray() : new string[0][]; }

        long? Best(string[][] rows, string board) { return rows.Where(r => r[0] == user && r[1] == board).Select(r => (long?)long.Parse(r[2])).FirstOrDefault(); }

        class Score : IScore
        {
            public long value { get; set; }
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum LeaderboardStart { PlayerCentered }
    public enum LeaderboardCollection { Public }
    public enum LeaderboardTimeSpan { AllTime }
    public enum ResponseStatus { Success, SuccessWithStale, InternalError }

    public class LeaderboardScoreData
    {
        public ResponseStatus Status;
        public IScore PlayerScore;
    }
}
