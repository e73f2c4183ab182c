/*
 * Declares one part of a partial class deriving from BllDisposable.
 */
using BLL;


namespace globaltransaction
{
    public partial class globtran : BllDisposable
    {
        /// <summary>
        /// Empty parameterless constructor; the base constructor still runs first.
        /// </summary>
        public globtran()
        {

        }
    }
}
