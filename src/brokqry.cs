using BLL;
using Model;
using Ixlenix;

namespace brokerage
{
    public partial class brokqry:BllDisposable
    {
        /// <summary>
        /// Adds no setup of its own; only the base constructor runs.
        /// </summary>
        public brokqry()
        {
            
        }
    }
}
