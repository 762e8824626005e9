using System.Resources;

namespace brokerage
{
    /// <summary>
    /// Lookup of the report strings held in the library's resources.
    /// </summary>
    public static class mpr
    {
        private static readonly ResourceManager moResource = new ResourceManager("brokerage.mpr", typeof(mpr).Assembly);

        /// <summary>
        /// Returns resource string number tnNumber.
        /// </summary>
        public static string resmes(int tnNumber)
        {
            return moResource.GetString(tnNumber.ToString());
        }
    }
}
