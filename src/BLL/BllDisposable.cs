using System;

namespace BLL
{
    /// <summary>
    /// Base of the query classes; holds nothing, so Dispose only suppresses finalization.
    /// </summary>
    public class BllDisposable : IDisposable
    {
        /// <summary>
        /// Releases the query object.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
