// Stand-in for the Unity engine's Social sign-in and for Google Play Games sign-in.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string id { get; }
        string userName { get; }
        void Authenticate(Action<bool> callback);
    }

    sealed class StandInLocalUser : ILocalUser
    {
        public bool authenticated { get; internal set; }
        public string id { get; internal set; } = "";
        /// <summary>
        /// The user name here is the id itself, whereas Unity's local user reports the platform's
        /// display name.
        /// </summary>
        public string userName => id;

        // Calls back at once: success with Social.standInUserId when one is set.
        public void Authenticate(Action<bool> callback)
        {
            authenticated = !string.IsNullOrEmpty(Social.standInUserId);
            id = authenticated ? Social.standInUserId : "";
            callback?.Invoke(authenticated);
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        // Host settings: the signed-in user's id and e-mail (null: sign-in fails / no e-mail).
        public static string standInUserId;
        public static string standInEmail;
        public static ILocalUser localUser { get; } = new StandInLocalUser();
    }
}

namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Only two codes exist here, while the Play Games plug-in's status enum has many more.
    /// </summary>
    public enum CommonStatusCodes { Success = 0, InternalError = 8 }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public bool IsAuthenticated() => UnityEngine.Social.localUser.authenticated;

        public void SignOut()
        {
            var u = (StandInLocalUser)UnityEngine.Social.localUser;
            u.authenticated = false;
            u.id = "";
        }

        public void GetUserEmail(Action<CommonStatusCodes, string> callback)
        {
            if (IsAuthenticated() && !string.IsNullOrEmpty(UnityEngine.Social.standInEmail))
                callback(CommonStatusCodes.Success, UnityEngine.Social.standInEmail);
            else
                callback(CommonStatusCodes.InternalError, null);
        }
    }
}
