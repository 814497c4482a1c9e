/*
 * Contracts for a port listener that starts and stops, and for recycling servers.
 */
namespace g
{
    public interface itcpslistenerforserver
    {
        void RecycleServer(object server);
    }

    public interface itcpslistener
    {
        bool IsExited { get; }
        void Start(int port);
        void Stop();
    }
}
