/*
 * Holds an exclusive lock as an open file beside the executable, with its extension changed to
 * .lck. TryAcquire opens the file with no sharing, so any other open of it fails. release closes
 * the stream, and DeleteOnClose then removes the file; the finalizer releases a lock still held.
 */
using System.IO;

namespace Json
{
    public class xlocker
    {
        public xlocker()
        {
            _path = Path.ChangeExtension(Helper.executable_path, ".lck");
        }

        ~xlocker()
        {
            release();
        }


        private string _path;
        private FileStream _fs = null;

        /// <summary>
        /// 尝试锁住
        /// </summary>
        /// <returns>true if locked, otherwise false</returns>
        public bool TryAcquire()
        {
            // An instance already holding the lock returns false rather than acquiring it again.
            if (_fs != null)
                return false;

            try
            {
                _fs = new FileStream(_path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.DeleteOnClose);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <returns>true if released, otherwise false</returns>
        public bool release()
        {
            if (_fs == null)
                return false;

            _fs.Close();
            _fs = null;
            return true;
        }
    }
}
