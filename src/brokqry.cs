using BLL;

namespace brokerage
{
    public partial class brokqry:BllDisposable
    {
        /// <summary>
        /// Query text held in the library's resources.
        /// </summary>
        private static readonly System.Resources.ResourceManager goRes = new System.Resources.ResourceManager("brokerage.brokqry", typeof(brokqry).Assembly);

        /// <summary>
        /// Adds no setup of its own; only the base constructor runs.
        /// </summary>
        public brokqry()
        {
            
        }
    }
}
