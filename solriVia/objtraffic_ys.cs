/*
 * Declares objtraffic_ys as objtraffic_dh with nothing added, so it behaves exactly like
 * objtraffic_dh.
 */
using Jalmevik.Data;

namespace Jalmevik.Forest.solriVia
{
    public class objtraffic_ys : objtraffic_dh
    {

    }
}
