/*
 * Declares objtraffic_cas, which only calls the objtraffic_dh constructor, and an empty class
 * u_dibal.
 */
using System.Windows.Forms;
using System.IO.Ports;
using System.Net.Sockets;
namespace Jalmevik.Forest.solriVia
{
    #region 凯士
    public class objtraffic_cas : objtraffic_dh
    {
        public objtraffic_cas()
            : base()
        {

        }
    }
    public class u_dibal
    {

    }
    #endregion
}
