/*
 * Two private helpers of globaldetails turn an encoded string back into readable text, using
 * character tables fetched by number from ResourceStrings.StringTable. Each helper treats the
 * first input character as a key that rotates the output table. It then maps every later character
 * through a source table into the rotated one. DecodeCode then swaps four particular results for
 * paired strings, while DecodeName converts its result to proper case. On any exception both
 * record an error on the supplied library, close its open connection, write the error log and
 * return null instead of throwing.
 */
using Microsoft.VisualBasic;
using System;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;

namespace globalreports
{
	public partial class globaldetails : BLL.BllDisposable
	{
		/// <summary>
		/// Returns the decoded text, or null on failure, for example when an empty encodedText
		/// makes Substring(0, 1) throw; the mode argument is not read.
		/// </summary>
		private string DecodeCode(string encodedText, int mode, Ldcommon.ldclasslibrary library)
		{
			try
			{
				string decoded = null;
				string targetTable = null;
				string sourceTable = null;
				int offset = 0;
				int lastIndex = 0;
				int index = 0;
				string character = null;
				int position = 0;
				string mapped = null;
				targetTable = ResourceStrings.StringTable.GetString(731796);
				sourceTable = ResourceStrings.StringTable.GetString(731915);
				// InStr is 1-based, so offset is the key's position in targetTable, or 0 when the
				// key is absent, in which case the table stays doubled and unrotated.
				offset = Strings.InStr(targetTable, encodedText.Substring(0, 1), CompareMethod.Binary);
				// Doubling the table lets the 59-character window run past the original end;
				// offset 5 gives a window starting at the original 5th character.
				targetTable += targetTable;
				if (offset > 0)
				{
					targetTable = targetTable.Substring(offset - 1, 59);
				}
				decoded = "";
				lastIndex = Strings.Len(encodedText) - 1;
				// Starting at 1 skips the key character, so the output is one character shorter
				// than the input.
				index = 1;
				while (index <= lastIndex)
				{
					character = Strings.UCase(encodedText.Substring(index, 1));
					// A character's position in sourceTable picks the same position in the rotated table.
					// For example, with offset 3 and position 2, the output is the table's 4th
					// character.
					position = Strings.InStr(sourceTable, character, CompareMethod.Binary);
					if (position != 0)
					{
						mapped = targetTable.Substring(position - 1, 1);
					}
					else
					{
						// Characters not in sourceTable pass through, already upper-cased.
						mapped = character;
					}
					decoded += mapped;
					index++;
				}
				// Only a trimmed result equal to one of four resource strings is replaced by its
				// paired string; any other result is returned untrimmed.
				if (Strings.Trim(decoded) == ResourceStrings.StringTable.GetString(732034) || Strings.Trim(decoded) == ResourceStrings.StringTable.GetString(732053) || Strings.Trim(decoded) == ResourceStrings.StringTable.GetString(732068) || Strings.Trim(decoded) == ResourceStrings.StringTable.GetString(732083))
				{
					string trimmed = decoded.Trim();
					if (trimmed == ResourceStrings.StringTable.GetString(732034))
					{
						decoded = ResourceStrings.StringTable.GetString(732104);
					}
					else if (trimmed == ResourceStrings.StringTable.GetString(732053))
					{
						decoded = ResourceStrings.StringTable.GetString(732125);
					}
					else if (trimmed == ResourceStrings.StringTable.GetString(732068))
					{
						decoded = ResourceStrings.StringTable.GetString(732146);
					}
					else if (trimmed == ResourceStrings.StringTable.GetString(732083))
					{
						decoded = ResourceStrings.StringTable.GetString(732167);
					}
					else
					{
						decoded = (decoded ?? "");
					}
				}
				return decoded;
			}
			catch (Exception ex)
			{
				int lineNumber = 0;
				// lineNumber stays 0 unless the pattern occurs past the start of the stack trace.
				if (Regex.IsMatch(ex.StackTrace, ResourceStrings.StringTable.GetString(108029)))
				{
					if (Regex.Match(ex.StackTrace, ResourceStrings.StringTable.GetString(108029)).Index > 0)
					{
						// The number is read from the stack trace text beginning six characters
						// after the marker string.
						lineNumber = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(ResourceStrings.StringTable.GetString(108040), 0) + 6));
					}
				}
				library.gcErrormessage = ResourceStrings.StringTable.GetString(108053) + ex.Message + Environment.NewLine + ResourceStrings.StringTable.GetString(108100) + MethodBase.GetCurrentMethod().Name + ResourceStrings.StringTable.GetString(108119) + lineNumber;
				// Only an open connection is closed; a connection in any other state is left as it
				// is.
				if (library.gcConn.State == ConnectionState.Open)
				{
					library.gcConn.Close();
				}
				library.WriteToErrorLog(ResourceStrings.StringTable.GetString(732188), ex.StackTrace, library.gcErrormessage, library.gcFirmnumber, library.gcUserid + library.gcLoginipaddress, "");
				return null;
			}
		}

		/// <summary>
		/// Decodes the same way as DecodeCode but with its own pair of tables, and applies
		/// proper-case conversion instead of the four-value replacement; returns null on failure.
		/// </summary>
		private string DecodeName(string encodedText, int mode, Ldcommon.ldclasslibrary library)
		{
			try
			{
				string decoded = null;
				string targetTable = null;
				string sourceTable = null;
				int offset = 0;
				int lastIndex = 0;
				int index = 0;
				string character = null;
				int position = 0;
				string mapped = null;
				targetTable = ResourceStrings.StringTable.GetString(732227);
				sourceTable = ResourceStrings.StringTable.GetString(732346);
				offset = Strings.InStr(targetTable, encodedText.Substring(0, 1), CompareMethod.Binary);
				targetTable += targetTable;
				if (offset > 0)
				{
					targetTable = targetTable.Substring(offset - 1, 59);
				}
				decoded = "";
				lastIndex = Strings.Len(encodedText) - 1;
				index = 1;
				while (index <= lastIndex)
				{
					character = Strings.UCase(encodedText.Substring(index, 1));
					position = Strings.InStr(sourceTable, character, CompareMethod.Binary);
					if (position != 0)
					{
						mapped = targetTable.Substring(position - 1, 1);
					}
					else
					{
						mapped = character;
					}
					decoded += mapped;
					index++;
				}
				// ProperCase upper-cases the first letter of each word and lower-cases the rest,
				// so a decoded "ABC DEF" becomes "Abc Def".
				decoded = Strings.StrConv(decoded, VbStrConv.ProperCase, 0);
				return decoded;
			}
			catch (Exception ex)
			{
				int lineNumber = 0;
				if (Regex.IsMatch(ex.StackTrace, ResourceStrings.StringTable.GetString(108029)))
				{
					if (Regex.Match(ex.StackTrace, ResourceStrings.StringTable.GetString(108029)).Index > 0)
					{
						lineNumber = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(ResourceStrings.StringTable.GetString(108040), 0) + 6));
					}
				}
				library.gcErrormessage = ResourceStrings.StringTable.GetString(108053) + ex.Message + Environment.NewLine + ResourceStrings.StringTable.GetString(108100) + MethodBase.GetCurrentMethod().Name + ResourceStrings.StringTable.GetString(108119) + lineNumber;
				if (library.gcConn.State == ConnectionState.Open)
				{
					library.gcConn.Close();
				}
				// Unlike DecodeCode, the log source here appends the method name to the resource
				// string.
				library.WriteToErrorLog(ResourceStrings.StringTable.GetString(732465) + MethodBase.GetCurrentMethod().Name, ex.StackTrace, library.gcErrormessage, library.gcFirmnumber, library.gcUserid + library.gcLoginipaddress, "");
				return null;
			}
		}
	}
}
