/*
 * Names the kinds of events a push notification is sent for.
 */
namespace OneSignal
{
    public enum NotificationReason
    {
        TicketAllocationChange,
        ContentAdd,
        StateChange,
        AppointmentChange,
        Desktop
    }
}
