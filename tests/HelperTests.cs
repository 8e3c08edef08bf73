/*
 * Checks sqlpag's static text, conversion, naming, permission and paging helpers by calling each
 * with fixed input and comparing the exact output, with no database or web request. A test that
 * expects a failure clears the static sqlpag.errormsg first, so a later check proves that call set
 * it. Other test classes write the same field, one reason the attribute below keeps tests from
 * running side by side.
 */
using System;
using System.Globalization;
using nortalix.webpage;
using Xunit;

// The tests share one SQL Server stand-in database and one ODBC file: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HelperTests
{
	[Fact]
	public void SqlFragments_SkipBlankNames()
	{
		Assert.Equal("@title", sqlpag.pMake("title"));
		// Names are trimmed and blank ones dropped: " id", "" and "title " give just two pairs,
		// joined by one comma.
		Assert.Equal("id=@id,title=@title", sqlpag.pMakeUpdate(new[] { " id", "", "title " }));
		Assert.Equal("@id,@title", sqlpag.pMakeInsert(new[] { "id", " ", "title" }, "@"));
	}

	[Fact]
	public void TripleDes_GivesTheTextBackAndRefusesNonBase64()
	{
		string key = "0123456789ABCDEFFEDCBA98765432100011223344556677";
		string secret = sqlpag.Encrypt3DES("user=7;pass=abc", key);
		Assert.NotEqual("user=7;pass=abc", secret);
		Assert.Equal("user=7;pass=abc", sqlpag.Decrypt3DES(secret, key));
		Assert.Equal("用户=张三", sqlpag.Decrypt3DES(sqlpag.Encrypt3DES("用户=张三", key), key));
		sqlpag.errormsg = null;
		// Input that is not Base64 gives an empty string instead of an exception, and errormsg,
		// cleared just before, must now hold the reason.
		Assert.Equal("", sqlpag.Decrypt3DES("not base64!", key));
		Assert.NotNull(sqlpag.errormsg);
	}

	[Fact]
	public void Trimming_CutsTextAndStripsHtml()
	{
		// Text is cut only when it is longer than the limit; the default suffix is one ellipsis
		// character, and a third argument replaces it.
		Assert.Equal("abc…", sqlpag.TrunString("abcdef", 3));
		Assert.Equal("abc", sqlpag.TrunString("abc", 3));
		Assert.Equal("ab..", sqlpag.TrunString("abcdef", 2, ".."));
		Assert.Equal("", sqlpag.TrunString(DBNull.Value, 3));
		Assert.Equal("", sqlpag.TrunString(DBNull.Value, 3, ".."));
		// All tags go, script and iframe content goes with them, spaces are removed ("a b" becomes
		// "ab"), and text inside other tags such as b is kept.
		Assert.Equal("ab正文c", sqlpag.htmlTrun("<p>a b</p><script>alert(1)</script><iframe src=x>in</iframe><img src=\"y.png\"><b>正文</b>c"));
		Assert.Equal("a文章bc", sqlpag.htmlTrun("<script>x()</script>a<a href=\"/n\">文章</a>b<a href=\"javascript:go()\">c</a><script>y()</script>"));
		Assert.Equal("", sqlpag.htmlTrun(DBNull.Value));
	}

	[Fact]
	public void EmptyValueDefaults()
	{
		foreach (object empty in new object[] { null, DBNull.Value, "" })
		{
			Assert.Equal("d", sqlpag.FToString(empty, "d"));
			Assert.Equal(7, sqlpag.FToInt(empty, 7));
			Assert.Equal(1.5, sqlpag.FToDouble(empty, 1.5));
			Assert.Equal(2.5m, sqlpag.FToDecimal(empty, 2.5m, 1));
		}
		Assert.Equal("x", sqlpag.FToString("x", "d"));
		Assert.Equal(42, sqlpag.FToInt("42", 7));
		Assert.Equal(7, sqlpag.FToInt("4x", 7));
		Assert.Equal(3.25, sqlpag.FToDouble("3.25", 1.5));
		Assert.Equal(1.5, sqlpag.FToDouble("bad", 1.5));
		// The last argument is the number of decimal places: 3.14159 with 2 becomes 3.14.
		Assert.Equal(3.14m, sqlpag.FToDecimal("3.14159", 0m, 2));
		Assert.Equal(2.5m, sqlpag.FToDecimal("bad", 2.5m, 2));
		Assert.Equal("2026-01-02", sqlpag.FDateToString(new DateTime(2026, 1, 2), "yyyy-MM-dd"));
		Assert.Equal(" ", sqlpag.FDateToString(DBNull.Value, "yyyy-MM-dd"));
	}

	[Fact]
	public void GetUrlItem_FindsTheKeyInTheQuery()
	{
		Assert.Equal("2", sqlpag.getURLItem("/list.aspx?k=1&page=2", "page"));
		Assert.Null(sqlpag.getURLItem("/list.aspx?k=1", "page"));
		Assert.Null(sqlpag.getURLItem("/list.aspx", "page"));
	}

	[Fact]
	public void GetRamCode_IsPrefixTimeRandomSuffix()
	{
		string code = sqlpag.GetRamCode("F", ".png");
		Assert.Matches("^F[0-9]{20}\\.png$", code);
		// The code is the prefix, 14 digits of local time, 6 random digits from 100000 to 999999,
		// then the extension, so characters 1 to 14 parse as the time and 15 to 20 as the number.
		DateTime time = DateTime.ParseExact(code.Substring(1, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
		Assert.InRange(time, DateTime.Now.AddMinutes(-1), DateTime.Now);
		Assert.InRange(int.Parse(code.Substring(15, 6)), 100000, 999999);
		// Two uploads saved one after the other get two names.
		for (int i = 0; i < 1000; i++)
			Assert.NotEqual(sqlpag.GetRamCode("F", ".png"), sqlpag.GetRamCode("F", ".png"));
	}

	[Fact]
	public void CheckGrant_GivesTheHighestLevelOfTheModule()
	{
		// Levels read off these cases: r is 1, rc is 2, rcf is 8 and @ is 9. An entry for another
		// module, such as user1c, counts for nothing, and a lone "@" gives 0 when no entry names
		// the module.
		Assert.Equal(9, sqlpag.CheckGrant("news1r;@", "news1"));
		Assert.Equal(1, sqlpag.CheckGrant("user1c;news1r", "news1"));
		Assert.Equal(2, sqlpag.CheckGrant("news1rc", "news1"));
		Assert.Equal(8, sqlpag.CheckGrant("news1rcf", "news1"));
		Assert.Equal(9, sqlpag.CheckGrant("news1@", "news1"));
		Assert.Equal(0, sqlpag.CheckGrant("user1rcf", "news1"));
		Assert.Equal(0, sqlpag.CheckGrant("@", "news"));
	}

	[Fact]
	public void GetOptionA_LeavesOutAnEmptyFirstItem()
	{
		// The option value is the array index, so skipping an empty first item still numbers "a"
		// as 1, while a one-item array keeps its item at 0.
		Assert.Equal("<option value='1'>a</option>\n<option value='2'>b</option>\n", sqlpag.GetOptionA(new[] { "", "a", "b" }));
		Assert.Equal("<option value='0'>z</option>\n", sqlpag.GetOptionA(new[] { "z" }));
	}

	[Fact]
	public void Test_GivesTheCodesBackwards()
	{
		// The character codes come in reverse order, joined by 'a': B is 66 and A is 65.
		Assert.Equal("66a65", sqlpag.test("AB"));
	}

	[Fact]
	public void PageFoot_FourArguments()
	{
		Assert.Equal("当前无数据记录", sqlpag.PageFoot(0, 1, 10, "k=1"));
		// 25 rows at 10 a page make 3 pages. On page 1 the previous marker is plain text, and each
		// link carries the page first, then the extra query.
		string first = sqlpag.PageFoot(25, 1, 10, "k=1");
		Assert.StartsWith("【上一页】&nbsp;<A href=\"?page=2&k=1\">【下一页】</A>", first);
		Assert.Contains("当前页码：1/3", first);
		string middle = sqlpag.PageFoot(25, 2, 10, "k=1");
		Assert.StartsWith("<A href=\"?page=1&k=1\">【上一页】</A>&nbsp;<A href=\"?page=3&k=1\">【下一页】</A>", middle);
		string last = sqlpag.PageFoot(25, 9, 10, "k=1");
		Assert.StartsWith("<A href=\"?page=2&k=1\">【上一页】</A>&nbsp;【下一页】&nbsp;", last);
		Assert.Contains("当前页码：3/3&nbsp;&nbsp;总数：25条", last);
	}

	[Fact]
	public void PageFoot_Styles()
	{
		Assert.Equal("", sqlpag.PageFoot(25, 2, 10, "k=1", 1));
		Assert.Equal(sqlpag.PageFoot(25, 2, 10, "k=1"), sqlpag.PageFoot(25, 2, 10, "k=1", 2));
		Assert.Equal("当前无数据记录", sqlpag.PageFoot(0, 1, 10, "k=1", 3));

		string few = sqlpag.PageFoot(25, 2, 10, "k=1", 3);
		Assert.Contains("<a href='?page=1&k=1'>1</a><span class=current>2</span><a href='?page=3&k=1'>3</a><a href='?page=3&k=1'>&gt;</a>", few);
		// With 10 pages, page 2 lists the pages up to 7, then "..." and the last page. On page 10
		// the list opens with 1, "..." and 4, so page 3 is left out.
		string early = sqlpag.PageFoot(100, 2, 10, "k=1", 3);
		Assert.Contains("<span class=current>2</span>", early);
		Assert.Contains("<a href='?page=7&k=1'>7</a>...<a href='?page=10&k=1'>10</a>", early);
		string last = sqlpag.PageFoot(100, 10, 10, "k=1", 3);
		Assert.Contains("&lt;</a><a href='?page=1&k=1'>1</a>...<a href='?page=4&k=1'>4</a>", last);
		Assert.DoesNotContain("<a href='?page=3&k=1'>3</a>", last);
		Assert.Contains("<span class=current>10</span><a href='?page=10&k=1'>&gt;</a>", last);

		string group = sqlpag.PageFoot(110, 10, 10, "k=1", 0);
		Assert.Contains("当前页：10/11", group);
		Assert.Contains("<a href=\"?page=1&k=1\">1</a>&nbsp;", group);
		Assert.Contains("<a href=\"?page=9&k=1\">9</a>&nbsp;10&nbsp;<a href=\"?page=11&k=1\">＞</a>", group);
		string second = sqlpag.PageFoot(110, 11, 10, "k=1", 0);
		Assert.Contains("＜</a>&nbsp;11&nbsp;<a", second);
	}
}
