// Stand-in for the ids that the Google Play Games setup generates: the one leaderboard that the
// game names, under the id that LevelManager.Victory reports to.
public static class GPGSIds
{
    public const string leaderboard_infinite_mode_rankings = "LEADERBOARD_ID";
}
