/*
 * objtraffic_sm120 adds nothing to objtraffic_sm and behaves exactly like it.
 */
using Jalmevik.Data;

namespace Jalmevik.Forest.solriVia
{
    public class objtraffic_sm120 : objtraffic_sm
    {
    }
}
