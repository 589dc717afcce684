namespace OneSignal
{
    /// <summary>
    /// Data sent with a push notification: why it was sent, plus what the app opens for it.
    /// </summary>
    public abstract class OneSignalAdditionalData
    {
        public NotificationReason reason { get; }

        protected OneSignalAdditionalData(NotificationReason reason)
        {
            this.reason = reason;
        }
    }
}
