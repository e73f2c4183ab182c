/*
 * Declares one part of partial class portpos, derived from BLL.BllDisposable.
 */
using System.Xml.Serialization;
using BLL;

namespace portfolioposition
{
	public partial class portpos : BLL.BllDisposable
	{
		/// <summary>
		/// Empty constructor; the base parameterless constructor still runs first.
		/// </summary>
		public portpos()
		{

		}
	}
}
