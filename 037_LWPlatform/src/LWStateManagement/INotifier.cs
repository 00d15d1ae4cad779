/*
 * Contract for sending a typed notification to a named target.
 */
namespace LWStateManagement
{
    public interface INotifier
    {
        void Notify(string notificationType, string notificationTarget);
    }
}
