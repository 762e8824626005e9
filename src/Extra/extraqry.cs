/*
 * Declares a partial class built on BllDisposable, with an empty constructor.
 */
using BLL;
using Oracle.ManagedDataAccess.Client;
using System.Net.Mail;

namespace Extra
{
    public partial class Extraqry : BllDisposable
    {
        /// <summary>
        /// Adds no setup; only the base parameterless constructor runs implicitly.
        /// </summary>
        public Extraqry()
        {
        }
    }
}
