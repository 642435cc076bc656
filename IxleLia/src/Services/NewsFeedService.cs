/*
 * Tracks the news feed for this install. The feed URL is built from two fixed channels plus a
 * private channel, which is looked up with the saved VIP code. The service also keeps an
 * unread-item count that the UI can bind to. Construction connects once and subscribes to license
 * status changes, and each change triggers a reconnect. A successful connection sets the private
 * channel, refreshes the count, and enables a one-minute timer that refreshes it again. With no
 * VIP code the timer is disabled. Network and server errors are traced and otherwise ignored.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Threading;
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Infrastructure;
using IxleLia.Online;
using Settings = IxleLia.Properties.Settings;

namespace IxleLia.Services
{
    public class NewsFeedService : NotifyingObject, IService, INewsFeedService
    {
        // Same value used for all installs, whether VIP or not.
        const string NewsFeedTheme = "LANRAVAN";

        private readonly NewsfeedClient _client;
        private readonly Messenger _messenger;

        private string _privateChannel = null;
        private int _unreadNewsItemsCount = 0;
        /// <summary>
        /// A DispatcherTimer starts disabled, so no polling happens until ConnectToNewsChannel has
        /// found the private channel.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };

        public NewsFeedService(NewsfeedClient client, Messenger messenger)
        {
            _client = client;
            _messenger = messenger;

            _dispatcherTimer.Tick += (object e, EventArgs sender) =>
            {
                RefreshUnreadCount();
            };

            Start();
        }

        public void Start()
        {
            // Any license status change, whatever its value, triggers a reconnect, so the private
            // channel and the timer follow the current VIP code.
            _messenger.Messages<LicenseStatusChanged>().Subscribe(m =>
            {
                ConnectToNewsChannel();
            });
            ConnectToNewsChannel();
        }

        public int UnreadNewsItemsCount
        {
            get { return _unreadNewsItemsCount; }
            private set
            {
                _unreadNewsItemsCount = value;
                RaisePropertyChanged(nameof(UnreadNewsItemsCount));
            }
        }

        /// <summary>
        /// Recomputed on every read from the current channel list. ConnectToNewsChannel raises its
        /// change notification once the private channel is known.
        /// </summary>
        public string NewsFeedUrl => _client.GetNewsFeedUrl(GetChannels(), NewsFeedTheme);

        /// <summary>
        /// This is async void, so callers do not wait and lookup failures are caught below.
        /// Clearing the VIP code stops the timer but keeps any private channel found earlier.
        /// </summary>
        private async void ConnectToNewsChannel()
        {
            if (Settings.Default.VIPCode.IsNullOrEmpty())
            {
                _dispatcherTimer.IsEnabled = false;
                return;
            }

            try
            {
                _privateChannel = await _client.GetPrivateChannelByVip(Settings.Default.VIPCode);
                RaisePropertyChanged(nameof(NewsFeedUrl));
                RefreshUnreadCount();
                _dispatcherTimer.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // We can't currently connect, or the server's answer is unusable... for now just
                // ignore and check again next time.
                Tracing.TraceHandledError(ex);
            }
        }

        private IReadOnlyList<string> GetChannels()
        {
            // Main and IxleLia are always included. The private channel is appended only after a
            // successful lookup, which gives three channels once connected.
            var channels = new List<string> { "Main", "IxleLia" };

            if (!string.IsNullOrEmpty(_privateChannel))
            {
                channels.Add(_privateChannel);
            }

            return channels;
        }

        /// <summary>
        /// Fire-and-forget. When the request fails, the count keeps its last value.
        /// </summary>
        private async void RefreshUnreadCount()
        {
            try
            {
                UnreadNewsItemsCount = await _client.GetUnreadCount(GetChannels());
            }
            catch (Exception ex)
            {
                // We can't currently connect, or the server's answer is unusable... for now just
                // ignore and check again next time.
                Tracing.TraceHandledError(ex);
            }
        }
    }
}
