using BLL;
using Oracle.ManagedDataAccess.Client;
using System.Net.Mail;
using Oracle.ManagedDataAccess.Types;
using static initconnect.My;
using Model;
using Model.ViewModel;

namespace Extra
{
    public partial class Extraqry : BllDisposable
    {
        /// <summary>
        /// Empty body; the implicit BllDisposable base constructor runs before it.
        /// </summary>
        public Extraqry()
        {
        }
    }
}
