using Microsoft.VisualBasic;
using System;
using System.Data;
using System.Reflection;

namespace globalreports
{
	public partial class globaldetails : BLL.BllDisposable
	{
		/// <summary>
		/// Decodes encodedText by its first character, which sets the table offset. Returns null on
		/// any failure, including empty input, after logging and closing an open gcConn.
		/// </summary>
		private string DecodeCode(string encodedText, int mode, Ldcommon.ldclasslibrary library)
		{
			try
			{
				string text = null;
				string text2 = null;
				string left = null;
				int num = 0;
				int num2 = 0;
				int num3 = 0;
				string right = null;
				int num4 = 0;
				string text3 = null;
				text2 = ResourceStrings.StringTable.GetString(731796);
				left = ResourceStrings.StringTable.GetString(731915);
				// 1-based position of the first character in the table, or 0 if it is absent.
				num = Strings.InStr(text2, encodedText.Substring(0, 1), CompareMethod.Binary);
				// Doubling lets the 59-character window below start anywhere and wrap past the
				// table's end. With no match the doubled table is used unrotated.
				text2 += text2;
				if (num > 0)
				{
					text2 = text2.Substring(num - 1, 59);
				}
				text = "";
				num2 = Strings.Len(encodedText) - 1;
				// Index 1 onward: the first character is only the offset key and is never decoded
				// itself.
				num3 = 1;
				while (num3 <= num2)
				{
					right = Strings.UCase(encodedText.Substring(num3, 1));
					// A character's position in left picks the same position in the rotated table.
					// For example, with offset 3 and position 2, the output is the table's 4th
					// character.
					num4 = Strings.InStr(left, right, CompareMethod.Binary);
					if (num4 != 0)
					{
						text3 = text2.Substring(num4 - 1, 1);
					}
					else
					{
						// Characters not in left pass through, already upper-cased.
						text3 = right;
					}
					text += text3;
					num3++;
				}
				if (Strings.Trim(text) == ResourceStrings.StringTable.GetString(732034) || Strings.Trim(text) == ResourceStrings.StringTable.GetString(732053) || Strings.Trim(text) == ResourceStrings.StringTable.GetString(732068) || Strings.Trim(text) == ResourceStrings.StringTable.GetString(732083))
				{
					// Matching is on the trimmed text, so the stored replacement also drops the
					// surrounding spaces.
					string trimmed = text.Trim();
					if (trimmed == ResourceStrings.StringTable.GetString(732034))
					{
						text = ResourceStrings.StringTable.GetString(732104);
					}
					else if (trimmed == ResourceStrings.StringTable.GetString(732053))
					{
						text = ResourceStrings.StringTable.GetString(732125);
					}
					else if (trimmed == ResourceStrings.StringTable.GetString(732068))
					{
						text = ResourceStrings.StringTable.GetString(732146);
					}
					else if (trimmed == ResourceStrings.StringTable.GetString(732083))
					{
						text = ResourceStrings.StringTable.GetString(732167);
					}
					else
					{
						text = (text ?? "");
					}
				}
				string text4 = text;
				string result =  text4;
				return result;
			}
			catch (Exception ex)
			{
				int num = 0;
				// num stays 0 unless the pattern occurs past the start of the stack trace.
				if (global::System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, ResourceStrings.StringTable.GetString(108029)))
				{
					if (global::System.Text.RegularExpressions.Regex.Match(ex.StackTrace, ResourceStrings.StringTable.GetString(108029)).Index > 0)
					{
						num = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(ResourceStrings.StringTable.GetString(108040), 0) + 6));
					}
				}
				library.gcErrormessage = ResourceStrings.StringTable.GetString(108053) + ex.Message + Environment.NewLine + ResourceStrings.StringTable.GetString(108100) + MethodBase.GetCurrentMethod().Name + ResourceStrings.StringTable.GetString(108119) + num;
				if (library.gcConn.State == ConnectionState.Open)
				{
					library.gcConn.Close();
				}
				library.WriteToErrorLog(ResourceStrings.StringTable.GetString(732188), ex.StackTrace, library.gcErrormessage, library.gcFirmnumber, library.gcUserid + library.gcLoginipaddress, "");
				string result =  null;
				return result;
			}
		}

		/// <summary>
		/// Same decoding as DecodeCode with its own tables. It returns the result in proper case
		/// instead of swapping codes.
		/// </summary>
		private string DecodeName(string encodedText, int mode, Ldcommon.ldclasslibrary library)
		{
			try
			{
				string text = null;
				string text2 = null;
				string left = null;
				int num = 0;
				int num2 = 0;
				int num3 = 0;
				string right = null;
				int num4 = 0;
				string text3 = null;
				text2 = ResourceStrings.StringTable.GetString(732227);
				left = ResourceStrings.StringTable.GetString(732346);
				num = Strings.InStr(text2, encodedText.Substring(0, 1), CompareMethod.Binary);
				text2 += text2;
				if (num > 0)
				{
					text2 = text2.Substring(num - 1, 59);
				}
				text = "";
				num2 = Strings.Len(encodedText) - 1;
				num3 = 1;
				while (num3 <= num2)
				{
					right = Strings.UCase(encodedText.Substring(num3, 1));
					num4 = Strings.InStr(left, right, CompareMethod.Binary);
					if (num4 != 0)
					{
						text3 = text2.Substring(num4 - 1, 1);
					}
					else
					{
						text3 = right;
					}
					text += text3;
					num3++;
				}
				text = Strings.StrConv(text, VbStrConv.ProperCase, 0);
				return text;
			}
			catch (Exception ex)
			{
				int num = 0;
				if (global::System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, ResourceStrings.StringTable.GetString(108029)))
				{
					if (Conversion.Val(global::System.Text.RegularExpressions.Regex.Match(ex.StackTrace, ResourceStrings.StringTable.GetString(108029)).Index) > 0.0)
					{
						num = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(ResourceStrings.StringTable.GetString(108040), 0) + 6));
					}
				}
				library.gcErrormessage = ResourceStrings.StringTable.GetString(108053) + ex.Message + Environment.NewLine + ResourceStrings.StringTable.GetString(108100) + MethodBase.GetCurrentMethod().Name + ResourceStrings.StringTable.GetString(108119) + num;
				if (library.gcConn.State == ConnectionState.Open)
				{
					library.gcConn.Close();
				}
				library.WriteToErrorLog(ResourceStrings.StringTable.GetString(732465) + MethodBase.GetCurrentMethod().Name, ex.StackTrace, library.gcErrormessage, library.gcFirmnumber, library.gcUserid + library.gcLoginipaddress, "");
				string result = null;
				return result;
			}
		}
	}
}
