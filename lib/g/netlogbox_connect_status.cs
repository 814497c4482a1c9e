/*
 * Four connection states, including the transitional connecting and disconnecting.
 */
namespace g
{
    public enum netlogbox_connect_status
    {
        disconnected, connecting, connected, disconnecting,
    }
}
