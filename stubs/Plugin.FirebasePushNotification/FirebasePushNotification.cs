// Stand-in for the Plugin.FirebasePushNotification package (not served here): only the members the app calls.
// There is no push service here. Registering makes this installation's token (kept in
// <LocalApplicationData>/TorreLor/push-token.txt, so it stays the same across runs), and the text host
// delivers a tapped notification through RaiseNotificationOpened (its `push key=value ...` command).
using System;
using System.Collections.Generic;
using System.IO;

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static FirebasePushNotificationImplementation Current { get; } = new FirebasePushNotificationImplementation();
    }

    public sealed class FirebasePushNotificationImplementation
    {
        readonly object gate = new object();

        internal FirebasePushNotificationImplementation()
        {
        }

        static string TokenPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TorreLor", "push-token.txt");

        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;

        /// <summary>This installation's token; null until RegisterForPushNotifications has made one.</summary>
        public string Token
        {
            get
            {
                lock (gate)
                {
                    return File.Exists(TokenPath) ? File.ReadAllText(TokenPath).Trim() : null;
                }
            }
        }

        /// <summary>Makes and keeps a token on first registration, raising OnTokenRefresh with it.</summary>
        public void RegisterForPushNotifications()
        {
            string newToken = null;

            lock (gate)
            {
                if (!File.Exists(TokenPath))
                {
                    newToken = Guid.NewGuid().ToString("N");
                    Directory.CreateDirectory(Path.GetDirectoryName(TokenPath));
                    File.WriteAllText(TokenPath, newToken);
                }
            }

            if (newToken != null)
                OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(newToken));
        }

        /// <summary>No push service sends to topics here, so there is nothing to subscribe to.</summary>
        public void Subscribe(string topic)
        {
            if (string.IsNullOrEmpty(topic))
                throw new ArgumentException("A topic name is required.", nameof(topic));
        }

        /// <summary>
        /// The text host's entry point: a person tapped a notification carrying this data. Raises
        /// OnNotificationOpened on the calling thread.
        /// </summary>
        public void RaiseNotificationOpened(IDictionary<string, object> data)
        {
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data ?? new Dictionary<string, object>()));
        }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }
}
