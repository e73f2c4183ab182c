using System.Data;   //add library to allow dataset, datatable
using System.Data.SqlClient; // add library to allow sql functions
using Oracle.ManagedDataAccess;


namespace costbasis
{
    public partial class globalcostbasis : BLL.BllDisposable
    {

        /// <summary>
        /// Parameterless constructor does no setup; resource release comes from the BllDisposable
        /// base.
        /// </summary>
        public globalcostbasis()
        {

        }
    }
}
