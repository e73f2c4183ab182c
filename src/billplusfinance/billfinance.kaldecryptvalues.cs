/*
 * Translates a sentence by substituting characters. Its first character picks a rotation of a
 * target table, and each later character, uppercased, is looked up in a source table and replaced
 * by the character at the same position in the rotated target. The first character is not copied
 * to the output, and the result is converted to proper case. Both tables and the error texts come
 * from StringTable by fixed offsets. On any exception, the method builds an error message with a
 * line number, closes the connection held by cl if it is open, writes to the error log, and
 * returns null.
 */
using System;
using System.Linq;
using System.Text;

using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using System.Data;
using System.Text.RegularExpressions;
using BLL;
using Microsoft.VisualBasic;

using ResourceStrings;

namespace billplusfinance
{
    public partial class billfinance : BllDisposable
    {
        /// <summary>
        /// An empty or null sentence makes Substring or Len throw, so the method ends in the catch
        /// block and returns null.
        /// </summary>
        private string kaldecryptvalues(string sentence, int firm_number, ldclasslibrary cl)
        {
            try
            {
                //   Locals
                string newsentence = null;
                string sourceTable = null;
                string targetTable = null;
                int location = 0;
                int number = 0;
                int index = 0;
                string compare = null;

                int find_ext = 0;
                string ext = null;

                //   Target character table
                targetTable = StringTable.GetString(732227);

                //   Source character table
                sourceTable = StringTable.GetString(732346);

                //   Position of the first character in the target table
                location = Strings.InStr(targetTable, sentence.Substring(0, 1), CompareMethod.Binary);

                // Doubling the table lets the 59-character window taken below run past the table's
                // end and continue from its start.
                targetTable = targetTable + targetTable;

                //   If found, rotate the target table to start at that position
                if (location > 0)
                {
                    // InStr is 1-based, hence location - 1. When the first character is not found,
                    // location is 0 and the doubled table is used without rotation.
                    targetTable = targetTable.Substring(location - 1, 59);
                }

                newsentence = "";

                //   Index of the last character
                number = Strings.Len(sentence) - 1;

                //   Loop for each character in string after the first
                for (index = 1; index <= number; index++)
                {
                    //   Find the uppercased character in the source table
                    compare = Strings.UCase(sentence.Substring(index, 1));
                    // The comparison is binary and therefore case-sensitive, which is why the
                    // character is uppercased first. The 1-based match position selects the same
                    // position in the rotated target.
                    find_ext = Strings.InStr(sourceTable, compare, CompareMethod.Binary);

                    //   If there is no match, keep the character as it is
                    if (find_ext != 0)
                    {
                        ext = targetTable.Substring(find_ext - 1, 1);
                    }
                    else
                    {
                        // An unmatched character is kept in its uppercased form until the
                        // proper-case step.
                        ext = compare;
                    }

                    newsentence = newsentence + ext;
                }

                //   Apply proper case
                newsentence = Strings.StrConv(newsentence, VbStrConv.ProperCase, 0);

                //   Return the result
                return newsentence;
            }
            catch (Exception e)
            {
                int linenum = 0;
                // linenum stays 0 unless the stack trace matches this pattern at a position past
                // its start. In that case the number is parsed from the text starting six
                // characters after a second marker.
                if (Regex.IsMatch(e.StackTrace, StringTable.GetString(108029)))
                {
                    if (Regex.Match(e.StackTrace, StringTable.GetString(108029)).Index > 0)
                    {
                        linenum = Convert.ToInt32(e.StackTrace.Substring(e.StackTrace.IndexOf(StringTable.GetString(108040), StringComparison.CurrentCulture) + 6));
                    }
                }
                cl.gcErrormessage =
                StringTable.GetString(108053) + e.Message + Environment.NewLine +
                StringTable.GetString(108100) + MethodBase.GetCurrentMethod().Name + StringTable.GetString(108119) + linenum.ToString();

                // Closes the connection held by cl if it is open, so it is left closed after a
                // failure.
                if (cl.gcConn.State == ConnectionState.Open) { cl.gcConn.Close(); }

                // The log entry combines the method name, the stack trace, the built message, the
                // firm number from cl, and the user id joined directly with the login IP address.
                cl.WriteToErrorLog(StringTable.GetString(732465) + MethodBase.GetCurrentMethod().Name, e.StackTrace, cl.gcErrormessage, cl.gcFirmnumber, cl.gcUserid + cl.gcLoginipaddress, "");
                return null;
            }
        }
    }
}
