// Stand-in for Unity's social API: the active platform, whose default refuses sign-in (there is
// no sign-in service here), with only the members that the game's scripts call.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IScore
    {
        long value { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
    }
}

namespace UnityEngine
{
    using SocialPlatforms;

    public static class Social
    {
        public static ISocialPlatform Active = new Local();

        public static ILocalUser localUser { get { return Active.localUser; } }

        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }

        /// <summary>The default platform: signs no one in, so it reports nothing.</summary>
        internal class Local : ISocialPlatform, ILocalUser
        {
            public ILocalUser localUser { get { return this; } }
            public bool authenticated { get { return false; } }
            public void Authenticate(Action<bool> callback) { callback(false); }
            public void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }
            public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
        }
    }
}
