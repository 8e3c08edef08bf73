using System.Collections;
using System.Data;
using System.Data.SqlClient;
using nortalix.webpage;
using Xunit;

// Runs against the SQL Server stand-in (stubs/sqlserver) that the README's test command starts.
public class SqlServerTests
{
	/// <summary>
	/// Rows are inserted one at a time with parameters, giving ids 1 to rows and titles 新闻1 and so
	/// on; 0 rows only creates the table.
	/// </summary>
	static void MakeTable(string name, int rows)
	{
		sqlpag.ExecuteUpdate("create table " + name + " (id int, title varchar(50))");
		for (int i = 1; i <= rows; i++)
			sqlpag.ExecuteUpdate("insert into " + name + " values (@id, @title)", CommandType.Text, new[] { sqlpag.MakeInParam("@id", i), sqlpag.MakeInParam("@title", "新闻" + i, 50) });
	}

	static string Ids(DataTable table)
	{
		string s = "";
		// Joins the ids in row order with single spaces, so a page can be checked as one string
		// such as "3 2".
		foreach (DataRow row in table.Rows) s += row["id"] + " ";
		return s.Trim();
	}

	[Fact]
	public void ExecuteUpdate_GivesRowsAffected()
	{
		MakeTable("upd", 0);
		Assert.Equal(2, sqlpag.ExecuteUpdate("insert into upd values (1, 'a'), (2, 'b')"));
		Assert.Equal(1, sqlpag.ExecuteUpdate("insert into upd values (@id, @title)", CommandType.Text, new[] { sqlpag.MakeInParam("@id", 3), sqlpag.MakeInParam("@title", "新闻", 50) }));
		Assert.Equal(3, sqlpag.ExecuteUpdate("update upd set title = title || 'x'"));
		Assert.Equal("新闻x", sqlpag.ExecuteRead("select title from upd where id = 3"));
	}

	[Fact]
	public void ExecuteRead_GivesTheFirstColumnOfTheFirstRow()
	{
		MakeTable("rd", 3);
		Assert.Equal("新闻2", sqlpag.ExecuteRead("select title, id from rd where id >= 2 order by id"));
		Assert.Null(sqlpag.ExecuteRead("select title from rd where id = 9"));
		Assert.Equal(3L, sqlpag.ExecuteRead("select id from rd where title = @title", new[] { sqlpag.MakeInParam("@title", "新闻3", 50) }));
	}

	[Fact]
	public void ExecuteSelect_FillsTheDataSet()
	{
		MakeTable("sel", 5);
		DataSet ds = new DataSet();
		Assert.Equal(2, sqlpag.ExecuteSelect(ref ds, "select id, title from sel where id < 3"));
		Assert.Equal("新闻2", ds.Tables[0].Rows[1]["title"]);
		Assert.Equal(1, sqlpag.ExecuteSelect(ref ds, "select id from sel where id = 5", "five"));
		Assert.Equal("5", Ids(ds.Tables["five"]));
		SqlParameter[] pars = {
			sqlpag.MakeInParam("@tblName", "sel", 255), sqlpag.MakeInParam("@strGetFields", "id,title", 1000),
			sqlpag.MakeInParam("@fldName", "id", 255), sqlpag.MakeInParam("@PageSize", 2), sqlpag.MakeInParam("@PageIndex", 2),
			sqlpag.MakeParam("@OrderType", SqlDbType.Bit, 0, ParameterDirection.Input, true), sqlpag.MakeInParam("@strWhere", "", 1500) };
		Assert.Equal(2, sqlpag.ExecuteSelect(ref ds, "Pagination", "page", CommandType.StoredProcedure, pars));
		Assert.Equal("3 2", Ids(ds.Tables["page"]));
	}

	[Fact]
	public void GetOptionsAndGetList_ListEveryRow()
	{
		MakeTable("opt", 2);
		Assert.Equal("<option value='1'>新闻1</option>\n<option value='2'>新闻2</option>\n", sqlpag.GetOptions("select id, title from opt order by id", "id", "title"));
		Hashtable list = sqlpag.GetList("select id, title from opt", "id", "title");
		Assert.Equal(2, list.Count);
		Assert.Equal("新闻2", list["2"]);
	}

	[Fact]
	public void Pag_CountsAllRowsAndFillsThePage()
	{
		MakeTable("pg", 7);
		DataSet ds = new DataSet();
		// The return value counts all matching rows, not just the page. With 7 rows at 3 a page,
		// page 2 gives 4 5 6 and descending page 3 gives 1; with id > 3 the count is 4 and the
		// page is 7 6 5.
		Assert.Equal(7, sqlpag.Pag(ref ds, "pg", "id,title", "id", 3, 2, false, ""));
		Assert.Equal("4 5 6", Ids(ds.Tables[0]));
		ds = new DataSet();
		Assert.Equal(7, sqlpag.Pag(ref ds, "pg", "id,title", "id", 3, 3, true, ""));
		Assert.Equal("1", Ids(ds.Tables[0]));
		ds = new DataSet();
		Assert.Equal(4, sqlpag.Pag(ref ds, "pg", "id,title", "id", 3, 1, true, "id > 3"));
		Assert.Equal("7 6 5", Ids(ds.Tables[0]));
	}

	[Fact]
	public void BadStatements_GiveMinusOneOrNullAndTheMessage()
	{
		DataSet ds = new DataSet();
		sqlpag.errormsg = null;
		Assert.Equal(-1, sqlpag.ExecuteUpdate("insert into nosuch values (1)"));
		Assert.Contains("no such table: nosuch", sqlpag.errormsg);
		sqlpag.errormsg = null;
		Assert.Null(sqlpag.ExecuteRead("select x from nosuch"));
		Assert.Contains("no such table: nosuch", sqlpag.errormsg);
		sqlpag.errormsg = null;
		Assert.Equal(-1, sqlpag.ExecuteSelect(ref ds, "select x from nosuch", "t"));
		Assert.Contains("no such table: nosuch", sqlpag.errormsg);
		sqlpag.errormsg = null;
		Assert.Equal(-1, sqlpag.Pag(ref ds, "nosuch", "id", "id", 3, 1, true, ""));
		Assert.Contains("no such table: nosuch", sqlpag.errormsg);
		sqlpag.errormsg = null;
		Assert.Equal("", sqlpag.GetOptions("select id from nosuch", "id", "id"));
		Assert.Contains("no such table: nosuch", sqlpag.errormsg);
	}
}
