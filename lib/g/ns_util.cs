using System.Net.Sockets;

namespace g
{
}
