using System;

namespace BLL
{
    /// <summary>
    /// The base of every report class. A report holds nothing to release itself: it releases the
    /// session's connection and adapter at the end of each report method.
    /// </summary>
    public class BllDisposable : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
