/*
 * Implements the app interface by forwarding each call to the static ActApp API. Every native
 * ActAppInfo that comes back is wrapped in a NativeActAppInfo before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiveSyncNET;

namespace ElraLor.LiveSync.PluginBase.LiveSync
{
    public partial class NativeActApp : IActApp
    {
        public bool RegisterApp(ActAppType type, ActAppVariant variant, ActAppRole role, Version version)
        {
            return ActApp.RegisterApp(type, variant, role, version);
        }

        public int BroadcastAppNotify(Notification notification, ulong notificationData)
        {
            return ActApp.BroadcastAppNotify(notification, notificationData);
        }

        public long SendAppMessage(ulong appHwnd, string message)
        {
            return ActApp.SendAppMessage(appHwnd, message);
        }

        public List<IActAppInfo> GetActiveApps(Func<IActAppInfo, bool> predicate)
        {
            // A null predicate is passed through as null. Otherwise Matches adapts the managed
            // predicate to the native by-reference callback.
            return ActApp
                .GetActiveApps(predicate == null ? null : Matches)
                .Select(Wrap)
                .ToList();

            // Wraps each candidate before testing it, so the predicate only ever sees the
            // interface type. Each test allocates a new wrapper.
            bool Matches(ref ActAppInfo info)
            {
                return predicate(Wrap(info));
            }
        }

        public IActAppInfo GetNewestActiveLumion()
        {
            var lumion = ActApp.GetNewestActiveLumion();
            // The native result is wrapped as it is, with no check for whether an app was found.
            return Wrap(lumion);
        }

        public IActAppInfo GetNewestInstalledLumion()
        {
            var lumion = ActApp.GetNewestInstalledLumion();
            return Wrap(lumion);
        }

        /// <summary>
        /// This is the single point where native structs become IActAppInfo instances.
        /// </summary>
        private static IActAppInfo Wrap(ActAppInfo info)
        {
            return new NativeActAppInfo(info);
        }
    }

    public partial class NativeActAppInfo : IActAppInfo
    {
    }
}
