using System;
using System.IO;

namespace Oblatix.ManicTime.Shared.Helpers
{
    public class TempFileHandler
    {
        /// <summary>
        /// A unique file name made from the given one, e.g. "a.db" gives "a_&lt;guid&gt;.db".
        /// </summary>
        public string GetTempFileName(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName) + "_" + Guid.NewGuid().ToString("N") + Path.GetExtension(fileName);
        }
    }
}
