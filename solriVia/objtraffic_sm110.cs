


/*
 * objtraffic_sm110 adds nothing to objtraffic_sm and behaves exactly like it.
 */
namespace Jalmevik.Forest.solriVia
{
    public class objtraffic_sm110 : objtraffic_sm
    {
    }
}
