/*
 * Holds a parameterless callback and runs it from the finalizer, once the garbage collector
 * reclaims the object.
 */
namespace Json
{
    public class xcleaner
    {
        public delegate void cleaner_delegate();

        public static xcleaner memo(cleaner_delegate d)
        {
            return new xcleaner(d);
        }

        cleaner_delegate _d;
        protected xcleaner(cleaner_delegate d)
        {
            _d = d;
        }

        ~xcleaner()
        {
            _d();
        }
    }
}
