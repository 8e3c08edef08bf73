/*
 * Static helpers for an ASP.NET site: building SQL parameter lists, 3DES string encryption,
 * null-tolerant conversion of database values, HTML stripping and truncation, saving uploaded
 * files under generated names, permission and login checks, SQL Server data access, and paging
 * links. Each data-access method reads the "dbConn" app setting, opens its own SqlConnection and
 * closes it in a finally block. On failure those methods return a sentinel (-1, null, an empty
 * string or an empty Hashtable) and store the exception message in errormsg instead of throwing.
 * Pag returns the total row count that PageFoot needs to work out the page count and render links.
 * The upload, cookie and login helpers read HttpContext.Current, so they work only inside a
 * request.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Data;
using System.Drawing;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Collections;
using System.Configuration;
using System.Text.RegularExpressions;

namespace nortalix.webpage
{
	public class sqlpag
	{
		public static int errorno;
		/// <summary>
		/// ThreadStatic applies only to errormsg, so each thread sees its own message. No method
		/// clears it on success, so a value can be left over from an earlier failure on the same
		/// thread; read it only after a method has returned its failure sentinel.
		/// </summary>
		[ThreadStatic]
		public static string errormsg;
		public sqlpag()
		{ }
		public static string pMake(string fieldName)
		{
			// Prefixes the SQL Server parameter marker, e.g. "name" becomes "@name".
			return "@" + fieldName;
		}
		public static string pMakeUpdate(string[] fields)
		{
			string fList = "";
			for (int i = 0; i < fields.Length; i++)
			{
				if (fields[i].Trim().Length > 0)
					fList += fields[i].Trim() + "=@" + fields[i].Trim() + ",";
			}
			// Drops the trailing comma; the length check keeps Substring from getting -1 when
			// every entry was blank.
			if (fList.Length > 0)
				fList = fList.Substring(0, fList.Length - 1);

			return fList;
		}
		public static string pMakeInsert(string[] fields, string p)
		{
			string fList = "";
			for (int i = 0; i < fields.Length; i++)
			{
				if (fields[i].Trim().Length > 0)
					fList += p + fields[i].Trim() + ",";
			}
			if (fList.Length > 0) fList = fList.Substring(0, fList.Length - 1);

			return fList;
		}
		/// <summary>
		/// 3DES加密，采用ECB模式，返回Base64编码
		/// </summary>
		/// <param name="a_strString">明文字符串</param>
		/// <param name="a_strKey">16进制密钥</param>
		public static string Encrypt3DES(string a_strString, string a_strKey)
		{
			// The key comes from hex text, so 3DES needs 32 or 48 hex characters (16 or 24 bytes);
			// other lengths make the Key setter throw. Nothing here catches exceptions, unlike in
			// Decrypt3DES.
			TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
			DES.Key = hexTobytes(a_strKey);
			// ECB with PKCS7 gives the same ciphertext for the same plaintext and key on every
			// call; Decrypt3DES must use identical mode, padding and UTF-8 so that the text
			// round-trips.
			DES.Mode = CipherMode.ECB;
			DES.Padding = PaddingMode.PKCS7;
			ICryptoTransform DESEncrypt = DES.CreateEncryptor();
			byte[] Buffer = Encoding.UTF8.GetBytes(a_strString);
			return Convert.ToBase64String(DESEncrypt.TransformFinalBlock(Buffer, 0, Buffer.Length));
		}
		/// <summary>
		///  3DES解密，采用ECB模式，输入为Base64编码
		/// </summary>
		/// <param name="a_strString">Base64字符串</param>
		/// <param name="a_strKey">16进制密钥</param>
		public static string Decrypt3DES(string a_strString, string a_strKey)
		{
			TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
			DES.Key = hexTobytes(a_strKey);
			DES.Mode = CipherMode.ECB;
			DES.Padding = PaddingMode.PKCS7;
			ICryptoTransform DESDecrypt = DES.CreateDecryptor();
			// Returns "" when the Base64 is malformed or the key does not match (padding check
			// fails), with the reason in errormsg. A key of bad length or bad hex fails earlier,
			// outside the try, and throws to the caller.
			string result = "";
			try
			{
				byte[] Buffer = Convert.FromBase64String(a_strString);
				result = Encoding.UTF8.GetString(DESDecrypt.TransformFinalBlock(Buffer, 0, Buffer.Length));
			}
			catch(Exception e)
			{
				errormsg = e.Message;
			}
			return result;
		}
		/// <summary>
		/// 16进制字符串转byte数组
		/// </summary>
		public static byte[] hexTobytes(string hexs)
		{
			// Reads two hex digits per byte, e.g. "0A1F" gives {0x0A, 0x1F}. An odd-length string
			// makes the last Substring throw ArgumentOutOfRangeException, and a non-hex digit
			// makes Convert.ToByte throw FormatException.
			byte[] bytes = new byte[hexs.Length / 2];
			for (int i = 0; i < hexs.Length; i += 2)
			{
				bytes[i / 2] = Convert.ToByte(hexs.Substring(i, 2), 16);
			}
			return bytes;
		}
		/// <summary>
		/// Null and DBNull give ""; text longer than tLength is cut and gets an ellipsis, so
		/// "abcdef" with 3 gives "abc…", one character longer than tLength.
		/// </summary>
		public static string TrunString(object srcContent, int tLength)
		{
			if (DBNull.Value.Equals(srcContent) || srcContent == null) return "";
			string dStr = srcContent.ToString();
			if (dStr.Length > tLength) dStr = dStr.Substring(0, tLength) + "…";

			return dStr;
		}
		/// <summary>
		/// Same as the overload above, but the caller supplies the suffix, e.g. "abcdef", 3, "..."
		/// gives "abc...".
		/// </summary>
		public static string TrunString(object srcContent, int tLength, string defStr)
		{
			if (DBNull.Value.Equals(srcContent) || srcContent == null) return "";
			string dStr = srcContent.ToString();
			if (dStr.Length > tLength) dStr = dStr.Substring(0, tLength) + defStr;

			return dStr;
		}
		/// <summary>
		/// 内容过滤：去掉<script>，<iframe>，<frameset>及其内容，去掉所有标签和空格
		/// </summary>
		public static string htmlTrun(object srcContent)
		{
			// Reduces stored HTML to plain text for list previews; null and DBNull give "".
			if (DBNull.Value.Equals(srcContent) || srcContent == null) return "";
			string dStr = srcContent.ToString();

			// The lazy [\s\S]+? stops at the first closing tag, so two script blocks are removed
			// one by one together with the text between their tags, not merged into one match.
			Regex _r1 = new Regex("<script[\\s\\S]+?</script *>", RegexOptions.IgnoreCase);
			Regex _r2 = new Regex(" href *= *[^>]*script *:", RegexOptions.IgnoreCase);
			Regex _r3 = new Regex(" no\\w*=", RegexOptions.IgnoreCase);
			Regex _r4 = new Regex("<iframe[\\s\\S]+?</iframe *>", RegexOptions.IgnoreCase);
			Regex _r5 = new Regex("<frameset[\\s\\S]+?</frameset *>", RegexOptions.IgnoreCase);
			Regex _r6 = new Regex("\\<img[^\\>]+\\>", RegexOptions.IgnoreCase);
			Regex _r7 = new Regex("</p>", RegexOptions.IgnoreCase);
			Regex _r8 = new Regex("<p>", RegexOptions.IgnoreCase);
			Regex _r9 = new Regex("<[^>]*>", RegexOptions.IgnoreCase);

			// The order matters: script, iframe and frameset blocks go with their inner text
			// before _r9 strips the remaining tags; run after _r9, their contents would be left
			// behind as plain text.
			dStr = _r1.Replace(dStr, "");
			dStr = _r2.Replace(dStr, "");
			// Renames any attribute whose name starts with "no" and follows a space, e.g. "
			// nowrap=" becomes " _disibledevent=", before _r9 removes the whole tag anyway.
			dStr = _r3.Replace(dStr, " _disibledevent=");
			dStr = _r4.Replace(dStr, "");
			dStr = _r5.Replace(dStr, "");
			dStr = _r6.Replace(dStr, "");
			dStr = _r7.Replace(dStr, "");
			dStr = _r8.Replace(dStr, "");
			dStr = _r9.Replace(dStr, "");

			// Removes every ASCII space from the text left over, so "hello world" becomes
			// "helloworld"; other whitespace such as tabs and newlines stays.
			dStr = dStr.Replace(" ", "");
			dStr = dStr.Replace("</strong>", "");
			dStr = dStr.Replace("<strong>", "");

			return dStr;
		}
		/// <summary>
		/// String内容 空值修正
		/// </summary>
		public static string FToString(object srcContent, string defaultValue)
		{
			string res = null;
			// An empty string also falls back, so "" with default "-" gives "-", just like DBNull.
			if (srcContent == DBNull.Value || srcContent == null || srcContent.ToString() == "")
				res = defaultValue;
			else
				res = srcContent.ToString();

			return res;
		}
		/// <summary>
		/// int内容 空值修正
		/// </summary>
		public static int FToInt(object srcContent, int defaultValue)
		{
			int res = -1;
			// Null, DBNull and "" give the default, and so does any conversion error. A string
			// such as "3.5" throws FormatException and gives the default, while a double 2.5
			// converts with round-to-even to 2, and an out-of-range value such as 3000000000
			// overflows and gives the default.
			if (srcContent == DBNull.Value || srcContent == null || srcContent.ToString() == "")
				res = defaultValue;
			else
			{
				try
				{
					res = Convert.ToInt32(srcContent);
				}
				catch
				{
					res = defaultValue;
				}
			}
			return res;
		}
		/// <summary>
		/// double 内容 空值修正
		/// </summary>
		public static double FToDouble(object srcContent, double defaultValue)
		{
			double res = 0;
			if (srcContent == DBNull.Value || srcContent == null || srcContent.ToString() == "")
				res = defaultValue;
			else
			{
				try
				{
					// Strings are parsed with the current culture, so "1,5" may read as 1.5 or 15
					// depending on the server's regional settings; unparsable text gives the
					// default.
					res = Convert.ToDouble(srcContent);
				}
				catch
				{
					res = defaultValue;
				}
			}
			return res;
		}
		/// <summary>
		/// decimal 内容 空值修正
		/// </summary>
		/// <param name="precision">小数位数</param>
		public static decimal FToDecimal(object srcContent, decimal defaultValue, int precision)
		{
			decimal res = (decimal)0.0;
			if (srcContent == DBNull.Value || srcContent == null || srcContent.ToString() == "")
				res = defaultValue;
			else
			{
				try
				{
					res = Convert.ToDecimal(srcContent);
					// decimal.Round uses round-to-even, so 2.345 with precision 2 gives 2.34 and
					// 2.355 gives 2.36. A precision outside 0 to 28 throws, is caught, and gives
					// the default.
					res = decimal.Round(res, precision);
				}
				catch
				{
					res = defaultValue;
				}
			}
			return res;
		}
		/// <summary>
		/// DateTime 内容 空值修正
		/// </summary>
		public static string FDateToString(object srcContent, string Format)
		{
			string res = null;
			// Null and DBNull give a single space, not "". Any other value must be a boxed
			// DateTime, and anything else throws InvalidCastException to the caller.
			if (srcContent == DBNull.Value || srcContent == null)
				res = " ";
			else
				res = ((DateTime)srcContent).ToString(Format);

			return res;
		}
		/// <summary>
		/// 获取URL中某个参数的值
		/// </summary>
		public static string getURLItem(string url, string key)
		{
			string val = null;
			// Only the text between the first and second '?' is searched, e.g. "a.aspx?id=5&x=1"
			// with key "id" gives "5". Matching is case-sensitive and values are not URL-decoded.
			// A pair with an extra '=' splits into three parts and is skipped, and a fragment
			// stays attached ("id=5#top" gives "5#top"). A missing key gives null.
			string[] ar1 = url.Split('?');
			if (ar1.Length > 1)
			{
				foreach (string item in ar1[1].Split('&'))
				{
					string[] ar2 = item.Split('=');
					if (ar2.Length == 2 && ar2[0] == key)
					{
						val = ar2[1];
						break;
					}
				}
			}

			return val;
		}
		public static string GetRamCode(string FString, string LString)
		{
			// Get some stuff to ramdomize with
			long lngRamTick1;
			DateTime dt = DateTime.Now;
			lngRamTick1 = DateTime.Now.Ticks;
			// The seed mixes the low and high halves of the tick count with a Guid hash, so Random
			// instances created in the same tick still get different seeds.
			Random objRamNum = new Random(((int)(lngRamTick1 & 0xffffffffL) | (int)(lngRamTick1 >> 32)) ^ Guid.NewGuid().GetHashCode());
			// The middle part is a 14-digit local timestamp followed by a 6-digit number from
			// 100000 to 999998, because the upper bound of Next is exclusive. Callers pass a name
			// prefix as FString and a file extension as LString.
			string RndNum = dt.ToString("yyyyMMddHHmmss") + objRamNum.Next(100000, 999999).ToString();
			return FString + RndNum + LString;
		}
		private static bool IsScriptExt(string ExtFile)
		{
			// Blocks uploads whose extension the server could run or render as markup. Matching
			// ignores case and uses the whole extension after trailing dots and spaces are
			// trimmed, so ".ASPX. " counts as ".aspx". A null extension becomes "", which matches
			// nothing and gives false.
			string FEnds = ".asp|.aspx|.asa|.asax|.ascx|.asmx|.ashx|.axd|.config|.cshtml|.vbhtml|.svc|.cer|.cdx|.rem|.soap|.shtml|.shtm|.stm|.htm|.html|.xhtml|.xht|.svg|.svgz|.xml|.xsl|.xslt";
			string e = (ExtFile == null) ? "" : ExtFile.TrimEnd('.', ' ');
			foreach (string s in FEnds.Split('|'))
			{
				if (string.Compare(e, s, true) == 0) return true;
			}
			return false;
		}
		/// <summary>
		/// Returns null when the form field is absent, the file is empty or its extension is
		/// blocked; otherwise it returns the virtual path URIFloder + "/" + generated name, and the
		/// client's extension is kept. The target folder must already exist, since the exception
		/// from SaveAs is not caught here.
		/// </summary>
		public static string SavePostFile(string URIFloder, string FString, string FieldName)
		{
			string FPath = null, FURI = null;
			if (HttpContext.Current.Request.Files[FieldName] != null && HttpContext.Current.Request.Files[FieldName].ContentLength > 0)
			{
				string ExtFile = Path.GetExtension(HttpContext.Current.Request.Files[FieldName].FileName);
				if (IsScriptExt(ExtFile)) return null;
				FPath = GetRamCode(FString, ExtFile);
				FURI = URIFloder + "/" + FPath;
				// MapPath turns the virtual folder into the physical directory where the file is
				// written; the returned FURI keeps the virtual form for use in links.
				FPath = Path.Combine(HttpContext.Current.Server.MapPath(URIFloder), FPath);
				HttpContext.Current.Request.Files[FieldName].SaveAs(FPath);
			}
			return FURI;
		}
		public static string SaveThumFile(string URIFloder, string FString, string FieldName, int iWidth)
		{
			string FPath = null, FURI = null;
			if (HttpContext.Current.Request.Files[FieldName] != null && HttpContext.Current.Request.Files[FieldName].ContentLength > 0)
			{
				string ExtFile = Path.GetExtension(HttpContext.Current.Request.Files[FieldName].FileName);
				if (IsScriptExt(ExtFile)) return null;
				FPath = GetRamCode(FString, ExtFile);
				FURI = URIFloder + "/" + FPath;
				FPath = Path.Combine(HttpContext.Current.Server.MapPath(URIFloder), FPath);
				// Decodes the upload as an image; data that is not an image makes FromStream throw
				// to the caller, and nothing is written.
				System.Drawing.Image simg = System.Drawing.Image.FromStream(HttpContext.Current.Request.Files[FieldName].InputStream);
				// Height keeps the aspect ratio, e.g. 800x600 scaled to width 200 gives 200.0 /
				// 800 * 600 = 150. The double division comes first, because integer division would
				// give 0 for any image wider than iWidth.
				int tHeight = (int)((double)iWidth / simg.Width * simg.Height);
				System.Drawing.Image timg = simg.GetThumbnailImage(iWidth, tHeight, null, System.IntPtr.Zero);
				simg.Dispose();
				// The file is always encoded as JPEG, even when the name kept from the upload ends
				// in .png or .gif.
				timg.Save(FPath, System.Drawing.Imaging.ImageFormat.Jpeg);
				timg.Dispose();
			}

			return FURI;
		}
		public static string SavePostFileMon(string URIFloder, string FString, string FieldName)
		{
			string FPath = null, FURI = null;
			if (HttpContext.Current.Request.Files[FieldName] != null && HttpContext.Current.Request.Files[FieldName].ContentLength > 0)
			{
				string ExtFile = Path.GetExtension(HttpContext.Current.Request.Files[FieldName].FileName);
				if (IsScriptExt(ExtFile)) return null;
				// Groups uploads in a per-month subfolder named yyyyMM, created on first use; that
				// subfolder is part of both the physical path and the returned URI.
				string MonName = System.DateTime.Now.ToString("yyyyMM");
				string MonFloder = Path.Combine(HttpContext.Current.Server.MapPath(URIFloder), MonName);
				if (Directory.Exists(MonFloder) == false) Directory.CreateDirectory(MonFloder);

				FPath = GetRamCode(FString, ExtFile);
				FPath = MonName + "/" + FPath;
				FURI = URIFloder + "/" + FPath;
				FPath = Path.Combine(HttpContext.Current.Server.MapPath(URIFloder), FPath);
				HttpContext.Current.Request.Files[FieldName].SaveAs(FPath);
			}
			return FURI;
		}
		/// <summary>
		/// grant is a ';'-separated list of entries. A lone "@" entry grants level 9 and stops the
		/// scan. An entry that starts with modid adds a level for each letter it holds (r=1, c=2,
		/// f=8, @=9), and the highest level wins. A modid shorter than 5 characters gives 0.
		/// Example: grant "01001r;01001rc" with modid "01001" gives 2. The check is a prefix match,
		/// so "010012r" also counts for "01001".
		/// </summary>
		public static int CheckGrant(string grant, string modid)
		{
			int res = 0;
			if (modid.Length < 5) return res;
			string[] rtypes = grant.Split(';');
			for (int i = 0; i < rtypes.Length; i++)
			{
				if (rtypes[i] == "@")
				{
					res = 9; break;
				}
				else if (rtypes[i].Length >= modid.Length && rtypes[i].Substring(0, modid.Length) == modid)
				{
					// Each res < n guard only raises the level, so a later entry with a lower
					// letter cannot reduce one granted earlier.
					if (rtypes[i].IndexOf('r') >= 0 && res < 1) res = 1;   //读
                    if (rtypes[i].IndexOf('c') >= 0 && res < 2) res = 2;   //写
                    if (rtypes[i].IndexOf('f') >= 0 && res < 8) res = 8;   //终审
                    if (rtypes[i].IndexOf('@') >= 0 && res < 9) res = 9;   //全部
                }
			}
			return res;
		}
		/// <summary>
		/// When the session key is missing, the method writes a notice page whose script sends the
		/// window, or its parent frame, to "/" after 2 seconds. Response.End then stops the
		/// request, so the page's own code after this call does not run.
		/// </summary>
		public static bool CheckLogin(string fName)
		{
			if (HttpContext.Current.Session[fName] == null)
			{
				string refurl = "<html><body><h1><font color=red>你尚未登录或会话已超时，请重新登录！</font></h1> ";
				refurl += "<script language=javascript>if(parent!=null) setTimeout('parent.navigate(\"/\")',2000); else setTimeout('navigate(\"/\")',2000);</script></body><html>";
				HttpContext.Current.Response.Write(refurl);
				HttpContext.Current.Response.End();
				return false;
			}
			return true;
		}
		/// <summary>
		/// Same flow as CheckLogin, keyed on a cookie that must hold subkey fSub instead of on
		/// session state.
		/// </summary>
		public static bool CheckCookie(string fName, string fSub)
		{
			bool b = false;
			HttpCookie Hc = HttpContext.Current.Request.Cookies[fName];
			if (Hc != null && Hc.Values[fSub] != null) b = true;

			if (!b)
			{
				string refurl = "<html><body><h1><font color=red>你尚未登录或会话已超时，请登录！</font></h1></body><html>";
				refurl += "<script language=javascript>if(parent!=null) setTimeout('parent.navigate(\"/\")',2000); else setTimeout('navigate(\"/\")',2000);</script></body><html>";
				HttpContext.Current.Response.Write(refurl);
				HttpContext.Current.Response.End();
			}
			return b;
		}
		public static string getCookie(string fName, string fSub)
		{
			string fVal = null;
			HttpCookie Hc = HttpContext.Current.Request.Cookies[fName];
			// Gives null when either the cookie or its subkey is absent.
			if (Hc != null && Hc.Values[fSub] != null) fVal = Hc.Values[fSub].ToString();
			return fVal;
		}
		public static bool setCookie(string fName, string fSub, string fVal)
		{
			// The cookie has no expiry set, so the browser keeps it only for the browser session;
			// the method returns true whenever it returns.
			HttpCookie Hc = new HttpCookie(fName);
			Hc.Value = fVal;
			Hc[fSub] = fVal;
			HttpContext.Current.Response.Cookies.Add(Hc);
			return true;
		}
		/// <summary>
		/// Works in two steps on one connection. A COUNT over tblName filtered by strWhere gives
		/// the total, and the stored procedure "Pagination", called with the same arguments, fills
		/// recSet with one page of rows. It returns the total, or -1 on a missing setting or any
		/// error. An empty strWhere leaves out the WHERE clause, but a null one still appends "
		/// where ", so the query fails and gives -1.
		/// </summary>
		public static int Pag(ref DataSet recSet, string tblName, string strGetFields, string fldName, int PageSize, int PageIndex, bool OrderType, string strWhere)
		{
			int rCount = -1;
			SqlConnection mConn = new SqlConnection();
			if (ConfigurationManager.AppSettings["dbConn"] != null)
				mConn.ConnectionString = ConfigurationManager.AppSettings["dbConn"].ToString();
			else
				return rCount;

			SqlCommand mCmd = new SqlCommand();
			mCmd.Connection = mConn;
            if (strWhere != "")
                mCmd.CommandText = "select count(" + fldName + ") as rCount from " + tblName + " where " + strWhere;
            else
                mCmd.CommandText = "select count(" + fldName + ") as rCount from " + tblName;
            try
			{
				mConn.Open();
				SqlDataReader mRea = mCmd.ExecuteReader();
				// COUNT(fldName) counts only rows where that column is not NULL, so fldName should
				// be a non-null column such as the key.
				if (mRea.Read()) rCount = Convert.ToInt32(mRea["rCount"]);
				// The reader must be closed before the same command and connection run the
				// procedure; an open reader would make the next execution throw.
				mRea.Close();
                // The same SqlCommand is reused, so its connection is kept and only the type, text
                // and parameters change for the paging call.
                mCmd.CommandType = CommandType.StoredProcedure;
                mCmd.CommandText = "Pagination";
                SqlDataAdapter mAdapter = new SqlDataAdapter(mCmd);
                mAdapter.SelectCommand.Parameters.Add("@tblName", SqlDbType.VarChar, 255).Value = tblName;
                mAdapter.SelectCommand.Parameters.Add("@strGetFields", SqlDbType.VarChar, 1000).Value = strGetFields;
                mAdapter.SelectCommand.Parameters.Add("@fldName", SqlDbType.VarChar, 255).Value = fldName;
                mAdapter.SelectCommand.Parameters.Add("@PageSize", SqlDbType.Int, 4).Value = PageSize;
                mAdapter.SelectCommand.Parameters.Add("@PageIndex", SqlDbType.Int, 4).Value = PageIndex;
                mAdapter.SelectCommand.Parameters.Add("@OrderType", SqlDbType.Bit).Value = OrderType;
                mAdapter.SelectCommand.Parameters.Add("@strWhere", SqlDbType.VarChar, 1500).Value = strWhere;
                // Fill leaves an already open connection open, so the finally block is what closes
                // it.
                mAdapter.Fill(recSet);


            }
			catch (Exception e)
			{
				// If the count succeeded but the paging call failed, the method still gives -1, so
				// callers cannot use a partial result.
				rCount = -1; errormsg = e.Message;
			}
			finally
			{
				mConn.Close();
			}

			return rCount;
		}
		/// <summary>
		/// Total pages are rounded up, e.g. 45 records at 10 per page gives 4 + 1 = 5. curPage is
		/// then clamped to 1..5, so 0 becomes 1 and 9 becomes 5. Each link is "?page=N&amp;"
		/// followed by sWhere, which carries the rest of the page's query string as given. A
		/// pageSize of 0 throws DivideByZeroException.
		/// </summary>
		public static string PageFoot(int recCount, int curPage, int pageSize, string sWhere)
		{
            string str = "";
			if (recCount == 0) return "当前无数据记录";
			int pageCount = recCount / pageSize;
			if (recCount % pageSize != 0) pageCount++;
			if (curPage < 1) curPage = 1;
			if (curPage > pageCount) curPage = pageCount;

			if (curPage == 1) str += "【上一页】&nbsp;";
			else str += "<A href=\"?page=" + (curPage - 1).ToString() + "&" + sWhere + "\">【上一页】</A>&nbsp;";
			if (curPage == pageCount) str += "【下一页】&nbsp;";
			else str += "<A href=\"?page=" + (curPage + 1).ToString() + "&" + sWhere + "\">【下一页】</A>&nbsp;";
			// Pressing Enter in this box goes to the typed page number, if it parses as an
			// integer; no clamping happens here, so the target page must clamp it itself.
			str += "<input type=\"text\" size=\"3\" name=\"page\" value=\"\" onkeydown=\"if(event.keyCode==13){if(!isNaN(parseInt(this.value))) window.navigate('?page='+this.value+'&" + sWhere + "'); }\" class=\"input1\">";
			str += "&nbsp;&nbsp;当前页码：" + curPage.ToString() + "/" + pageCount.ToString() + "&nbsp;&nbsp;总数：" + recCount.ToString() + "条&nbsp;";
			return str;
		}
		/// <summary>
		/// nShow picks the style: 1 gives "", 2 gives the plain style above, 3 a numbered window of
		/// up to 7 pages, and any other value a table with blocks of 10. With recCount 0 the page
		/// count is 0 and the clamping sets curPage to 0, but the early return below gives the "no
		/// records" text before that value is used.
		/// </summary>
		public static string PageFoot(int recCount, int curPage, int pageSize, string sWhere, int nShow)
		{
            string str = "";
			int pageCount = recCount / pageSize;
			if (recCount % pageSize != 0) pageCount++;
			if (curPage < 1) curPage = 1;
			if (curPage > pageCount) curPage = pageCount;
			if (recCount == 0) return "当前无数据记录";
			switch (nShow)
			{
				case 1:
					break;
				case 2:
					str = PageFoot(recCount, curPage, pageSize, sWhere);
					break;
				case 3:
					int pUpper, pNext, beginP, endP, cID;
					// The previous and next arrows are clamped, so on the first page the previous
					// arrow points to page 1, and on the last page the next arrow points to the
					// last page.
					pUpper = (curPage <= 1) ? 1 : curPage - 1;
					pNext = (curPage >= pageCount) ? pageCount : curPage + 1;
					str += "<link media=all href=\"css\\cssPage.css\" type=text/css rel=stylesheet>";
					str += "<div class=quotes>";
					str += "<a href='?page=" + pUpper.ToString() + "&" + sWhere + "'> &lt;</a>";
					// With seven pages or fewer, every page number is shown.
					if (pageCount <= 7)
					{
						for (cID = 1; cID <= pageCount; cID++)
						{
							if (cID == curPage) str += "<span class=current>" + cID.ToString() + "</span>";
							else str += "<a href='?page=" + cID.ToString() + "&" + sWhere + "'>" + cID.ToString() + "</a>";
						}
					}
					else if (curPage < pageCount / 2)
					{
						// In the first half, the window starts three before the current page. With
						// 20 pages and curPage 6 it shows 3 to 9 and then "...20"; the half is
						// integer division, so 20 / 2 = 10.
						if (curPage <= 3) beginP = 1;
						else beginP = curPage - 3;
						for (cID = beginP; cID < (beginP + 7); cID++)
						{
							if (cID > pageCount) break;
							if (cID == curPage) str += "<span class=current>" + cID.ToString() + "</span>";
							else str += "<a href='?page=" + cID.ToString() + "&" + sWhere + "'>" + cID.ToString() + "</a>";
						}
						str += "...<a href='?page=" + pageCount.ToString() + "&" + sWhere + "'>" + pageCount.ToString() + "</a>";
					}
					else
					{
						// In the second half, the window starts at the current page but never
						// later than pageCount - 6. With 20 pages, curPage 16 shows 14 to 20, and
						// curPage 12 shows 12 to 18, each after a leading "1...".
						if (curPage >= pageCount - 6) beginP = pageCount - 6;
						else beginP = curPage;
						str += "<a href='?page=1&" + sWhere + "'>1</a>...";
						for (cID = beginP; cID < (beginP + 7); cID++)
						{
							if (cID > pageCount) break;
							if (cID == curPage) str += "<span class=current>" + cID.ToString() + "</span>";
							else str += "<a href='?page=" + cID.ToString() + "&" + sWhere + "'>" + cID.ToString() + "</a>";
						}
					}
					str += "<a href='?page=" + pNext.ToString() + "&" + sWhere + "'>&gt;</a>";
					str += "</div>";
					break;
                default:
					str += "<table width='100%' class='footCss'><tr><td width='30%'>共有" + recCount.ToString() + "条 每页" + pageSize.ToString() + "条　当前页：" + curPage.ToString() + "/" + pageCount.ToString() + "</td><td align='right'>";
					str += "<a href=\"?page=1&" + sWhere + "\">《</a>&nbsp;";
					str += "<a href=\"?page=" + (curPage - 1).ToString() + "&" + sWhere + "\">＜</a>&nbsp;";
					// Pages are shown in blocks of ten that hold curPage, e.g. curPage 23 gives
					// tID 20 and links 21 to 30, cut off at pageCount. The current page is plain
					// text, not a link.
					int tID = ((curPage - 1) / 10) * 10;
					for (int i = 1; i <= 10; i++)
					{
						if (tID + i > pageCount) break;
						if (curPage == tID + i) str += (tID + i) + "&nbsp;";
						else str += "<a href=\"?page=" + (tID + i) + "&" + sWhere + "\">" + (tID + i) + "</a>&nbsp;";
					}
					str += "<a href=\"?page=" + (curPage + 1).ToString() + "&" + sWhere + "\">＞</a>&nbsp;";
					str += "<a href=\"?page=" + pageCount.ToString() + "&" + sWhere + "\">》</a>&nbsp;";
					str += "</td></tr></table>";
					break;
            }
			return str;
		}
		/// <summary>
		/// 参数 List 转成 option
		/// </summary>
		public static string GetOptionA(string[] sList)
		{
			// Option values are the array indexes. An empty first element is skipped, so index 0
			// can act as an unused slot, e.g. {"", "A", "B"} gives options with values 1 and 2.
			string str = "";
			for (int i = 0; i < sList.Length; i++)
			{
				if (i != 0 || sList[i].Length > 0)
					str += "<option value='" + i.ToString() + "'>" + sList[i] + "</option>\n";
			}
			return str;
		}
		/// <summary>
		/// Runs strSQL as given and emits one option per row, with column valID as the value and
		/// column txtID as the text. On an error mid-read, it returns the options built so far and
		/// sets errormsg; a missing setting gives "".
		/// </summary>
		public static string GetOptions(string strSQL, string valID, string txtID)
		{
			string s;

			s = "";
			SqlConnection mConn = new SqlConnection();
			SqlCommand mCmd = new SqlCommand();
			SqlDataReader mRea = null;
			if (ConfigurationManager.AppSettings["dbConn"] != null)
				mConn.ConnectionString = ConfigurationManager.AppSettings["dbConn"].ToString();
			else
				return s;

			mCmd.Connection = mConn;
			mCmd.CommandText = strSQL;
			try
			{
				mConn.Open();
				mRea = mCmd.ExecuteReader();
				while (mRea.Read())
				{
					s += "<option value='" + mRea[valID].ToString() + "'>" + mRea[txtID].ToString() + "</option>\n";
				}
				mRea.Close();
			}
			catch (Exception e)
			{
				errormsg = e.Message;
			}
			finally
			{
				mConn.Close();
			}

			return s;
		}
		/// <summary>
		/// Maps the string form of valID to the txtID text. A repeated key keeps the text from the
		/// later row, and Hashtable keeps no row order, so callers that need the query's order
		/// should use GetOptions.
		/// </summary>
		public static Hashtable GetList(string strSQL, string valID, string txtID)
		{
			Hashtable s = new Hashtable();
			SqlConnection mConn = new SqlConnection();
			SqlCommand mCmd = new SqlCommand();
			SqlDataReader mRea = null;
			if (ConfigurationManager.AppSettings["dbConn"] != null)
				mConn.ConnectionString = ConfigurationManager.AppSettings["dbConn"].ToString();
			else
				return s;

			mCmd.Connection = mConn;
			mCmd.CommandText = strSQL;
			try
			{
				mConn.Open();
				mRea = mCmd.ExecuteReader();
				while (mRea.Read())
				{
					s[mRea[valID].ToString()] = mRea[txtID].ToString();
				}
				mRea.Close();
			}
			catch (Exception e)
			{
				errormsg = e.Message;
			}
			finally
			{
				mConn.Close();
			}

			return s;
		}
		/// <summary>
		/// Gives the first column of the first row, or null for no rows, a missing setting or an
		/// error. A SQL NULL comes back as DBNull.Value, not null, which the F* converters above
		/// accept.
		/// </summary>
		public static object ExecuteRead(string strSQL)
		{
			object s = null;

			SqlConnection mConn = new SqlConnection();
			SqlCommand mCmd = new SqlCommand();
			SqlDataReader mRea = null;
			if (ConfigurationManager.AppSettings["dbConn"] != null)
				mConn.ConnectionString = ConfigurationManager.AppSettings["dbConn"].ToString();
			else
				return s;

			mCmd.Connection = mConn;
			mCmd.CommandText = strSQL;
			try
			{
				mConn.Open();
				mRea = mCmd.ExecuteReader();
				if (mRea.Read()) s = mRea[0];
				mRea.Close();
			}
			catch (Exception e)
			{
				errormsg = e.Message;
			}
			finally
			{
				mConn.Close();
			}
			return s;
		}
		public static object ExecuteRead(string strSQL, SqlParameter[] sqlParameters)
		{
			object s = null;

			SqlConnection mConn = new SqlConnection();
			SqlCommand mCmd = new SqlCommand();
			SqlDataReader mRea = null;
			if (ConfigurationManager.AppSettings["dbConn"] != null)
				mConn.ConnectionString = ConfigurationManager.AppSettings["dbConn"].ToString();
			else
				return s;

			mCmd.Connection = mConn;
			mCmd.CommandText = strSQL;
			// Attaches the caller's SqlParameter objects themselves, not copies.
			AttachParameters(mCmd, sqlParameters);
			try
			{
				mConn.Open();
				mRea = mCmd.ExecuteReader();
				if (mRea.Read()) s = mRea[0];
				mRea.Close();
				// A SqlParameter can belong to only one command's collection, so clearing it here
				// lets the caller reuse the same parameter objects on another command.
				mCmd.Parameters.Clear();
			}
			catch (Exception e)
			{
				errormsg = e.Message;
			}
			finally
			{
				mConn.Close();
			}
			return s;
		}
		/// <summary>
		/// recSet must not be null. Rows go into the DataSet's default table, but the count is
		/// taken from Tables[0], which is that table only if recSet was empty before.
		/// </summary>
		public static int ExecuteSelect(ref DataSet recSet, string strSQL)
		{
			int s = -1;
			SqlConnection mConn = new SqlConnection();
			SqlDataAdapter mAdapter = new SqlDataAdapter();
			if (ConfigurationManager.AppSettings["dbConn"] != null)
				mConn.ConnectionString = ConfigurationManager.AppSettings["dbConn"].ToString();
			else
				return s;

			mAdapter.SelectCommand = new SqlCommand(strSQL, mConn);
			try
			{
				mConn.Open();
				mAdapter.Fill(recSet);
				s = recSet.Tables[0].Rows.Count;
			}
			catch (Exception e)
			{
				errormsg = e.Message;
			}
			finally
			{
				mConn.Close();
			}
			return s;
		}
		/// <summary>
		/// Filling into a named table allows several result sets in one DataSet; if tName already
		/// exists, rows are added to it and the count covers the whole table.
		/// </summary>
		public static int ExecuteSelect(ref DataSet recSet, string strSQL, string tName)
		{
			int s = -1;
			SqlConnection mConn = new SqlConnection();
			SqlDataAdapter mAdapter = new SqlDataAdapter();
			if (ConfigurationManager.AppSettings["dbConn"] != null)
				mConn.ConnectionString = ConfigurationManager.AppSettings["dbConn"].ToString();
			else
				return s;

			mAdapter.SelectCommand = new SqlCommand(strSQL, mConn);
			try
			{
				mConn.Open();
				mAdapter.Fill(recSet, tName);
				s = recSet.Tables[tName].Rows.Count;
			}
			catch (Exception e)
			{
				errormsg = e.Message;
			}
			finally
			{
				mConn.Close();
			}
			return s;
		}
		/// <summary>
		/// commandType lets strSQL name a stored procedure; parameters are attached before the try,
		/// so a null array throws to the caller instead of setting errormsg.
		/// </summary>
		public static int ExecuteSelect(ref DataSet recSet, string strSQL, string tName, CommandType commandType, SqlParameter[] sqlParameters)
		{
			int s = -1;
			SqlConnection mConn = new SqlConnection();
			SqlDataAdapter mAdapter = new SqlDataAdapter();
			if (ConfigurationManager.AppSettings["dbConn"] != null)
				mConn.ConnectionString = ConfigurationManager.AppSettings["dbConn"].ToString();
			else
				return s;

			mAdapter.SelectCommand = new SqlCommand(strSQL, mConn);
			mAdapter.SelectCommand.CommandType = commandType;
			AttachParameters(mAdapter.SelectCommand, sqlParameters);
			try
			{
				mConn.Open();
				mAdapter.Fill(recSet, tName);
				s = recSet.Tables[tName].Rows.Count;
				mAdapter.SelectCommand.Parameters.Clear();
			}
			catch (Exception e)
			{
				errormsg = e.Message;
			}
			finally
			{
				mConn.Close();
			}
			return s;
		}

		/// <summary>
		/// Gives the affected-row count from ExecuteNonQuery, or -1 on error. SQL Server also
		/// reports -1 for statements such as DDL or under SET NOCOUNT ON, so -1 alone does not mean
		/// failure; check errormsg as well.
		/// </summary>
		public static int ExecuteUpdate(string strSQL)
		{
			int s = -1;
			SqlConnection mConn = new SqlConnection();
			if (ConfigurationManager.AppSettings["dbConn"] != null)
				mConn.ConnectionString = ConfigurationManager.AppSettings["dbConn"].ToString();
			else
				return s;

			SqlCommand mCmd = new SqlCommand();
			mCmd.Connection = mConn;
			mCmd.CommandText = strSQL;
			try
			{
				mConn.Open();
				s = mCmd.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				errormsg = e.Message;
			}
			finally
			{
				mConn.Close();
			}
			return s;
		}
		public static int ExecuteUpdate(string strSQL, CommandType commandType, SqlParameter[] sqlParameters)
		{
			int s = -1;
			SqlConnection mConn = new SqlConnection();
			if (ConfigurationManager.AppSettings["dbConn"] != null)
				mConn.ConnectionString = ConfigurationManager.AppSettings["dbConn"].ToString();
			else
				return s;

			SqlCommand mCmd = new SqlCommand();
			mCmd.Connection = mConn;
			mCmd.CommandText = strSQL;
			mCmd.CommandType = commandType;
			AttachParameters(mCmd, sqlParameters);
			try
			{
				mConn.Open();
				s = mCmd.ExecuteNonQuery();
				// Detaches the caller's parameters after a successful run, so that the same
				// objects can be attached to a later command.
				mCmd.Parameters.Clear();
			}
			catch (Exception e)
			{
				errormsg = e.Message;
			}
			finally
			{
				mConn.Close();
			}

			return s;
		}

		private static void AttachParameters(SqlCommand command, SqlParameter[] commandParameters)
		{
			// Add the input parameter and set its properties.
			foreach (SqlParameter parameter in commandParameters)
			{
				// Check for derived output value with no value assigned
				if ((parameter.Direction == ParameterDirection.InputOutput) && (parameter.Value == null))
				{
					// An InputOutput parameter with a null Value is sent as DBNull.Value, so the
					// procedure receives SQL NULL instead of the parameter being rejected for
					// having no value.
					parameter.Value = DBNull.Value;
				}

				command.Parameters.Add(parameter);
			}
		}
		public static SqlParameter MakeParam(string ParamName, SqlDbType DbType, Int32 Size, ParameterDirection Direction, object Value)
		{
			SqlParameter param;
			// A Size of 0 or less leaves the size to the provider, which is how the int overload
			// below passes -1.
			if (Size > 0)
				param = new SqlParameter(ParamName, DbType, Size);
			else
				param = new SqlParameter(ParamName, DbType);
			param.Direction = Direction;
			// An Output parameter with a null Value keeps its Value unset, since the procedure
			// fills it; any other combination copies Value in.
			if (!(Direction == ParameterDirection.Output && Value == null))
				param.Value = Value;

			return param;
		}
		/// <summary>
		/// Make input param
		/// </summary>
		/// <returns>New parameter</returns>
		public static SqlParameter MakeInParam(string ParamName, string Value, Int32 Size)
		{
			// Wraps a string as a VarChar input parameter of the given length.
			return MakeParam(ParamName, SqlDbType.VarChar, Size, ParameterDirection.Input, Value);
		}
		/// <summary>
		/// Make input param
		/// </summary>
		/// <returns>New parameter</returns>
		public static SqlParameter MakeInParam(string ParamName, int Value)
		{
			// Wraps an int as an Int input parameter; -1 means no explicit size.
			return MakeParam(ParamName, SqlDbType.Int, -1, ParameterDirection.Input, Value);
		}
		public static string test(string inVal)
		{
			// Walks inVal from its last character to its first and writes each ASCII code, joined
			// by "a", e.g. "AB" gives "66a65". ASCIIEncoding turns a non-ASCII character into '?',
			// which is 63, and an empty input gives "".
			string codes = "";
			int code = 0;
			System.Text.ASCIIEncoding ascii = new ASCIIEncoding();
			for (int i = inVal.Length - 1; i >= 0; i--)
			{
				code = ascii.GetBytes(inVal.Substring(i, 1))[0];
				codes += code.ToString();
				if (i != 0) codes += "a";
			}
			return codes;
		}
	}
}
