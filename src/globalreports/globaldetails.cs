/*
 * Part of partial class globaldetails, deriving from BllDisposable, with an empty constructor.
 */
using BLL;

namespace globalreports {
    public partial class globaldetails : BllDisposable
    {
        public globaldetails()
        {
        }
    }
}
