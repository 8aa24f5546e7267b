/*
 * Holds the static state that all CrossPromo methods share: the default list server, the requested
 * and used language, the folder for banner files, the applied list version, the options and
 * singleton, the loading state and the two events.
 */
using System;
using UnityEngine;
 
namespace CrossPromo
{
    public partial class CrossPromo
    {
        #region Definition
        //should never change!
        static string serverURL = "https://appmanager.promo-apps.example/crosspromotions/";
        //language
        static string languageRequested = string.Empty;
        static string languageUsed = string.Empty;
        //file
        static string savePathRaw = string.Empty;
        //internal
        static long dataVersion = 0;
        //singleton
        static Options options = null;
        static CrossPromo instance = null;
 
        /// <summary>
        /// Unlike the other fields, this counter belongs to the instance; Update advances it.
        /// </summary>
        float refreshCounter = 0;

        //status
        enum LoadingState {
            init,
            loadingServerList,
            loadingBanner,
            upToDate,
        };
        /// <summary>
        /// Update starts a refresh only in upToDate, so a refresh does not begin while a load is
        /// running.
        /// </summary>
        static LoadingState state = LoadingState.init;
        #endregion
 
        #region Action
        /// <summary>
        /// Both events start as empty delegates, so they can be invoked without subscribers.
        /// </summary>
        public static Action onButtonClick = delegate { };
        public static Action<int> onNewBannerCountChanged = delegate { };
        #endregion
    }
}
