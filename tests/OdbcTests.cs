/*
 * Checks ODBCpag against a SQLite file reached through ODBC. ExecuteUpdate returns the rows
 * changed, ExecuteRead the first column of the first row or null, and ExecuteSelect the row count
 * of the table it fills. Each test uses table names no other test uses, since all the tests share
 * one file.
 */
using System.Data;
using nortalix.webpage;
using Xunit;

// Runs on Debian's SQLite ODBC driver, on the fresh file that the README's test command names in ODBCConn.
public class OdbcTests
{
	[Fact]
	public void ExecuteUpdate_GivesRowsAffected()
	{
		// A statement that changes no rows returns 0, which is told apart from the -1 of a
		// failure.
		Assert.Equal(0, ODBCpag.ExecuteUpdate("create table oupd (id int, name varchar(20))"));
		Assert.Equal(2, ODBCpag.ExecuteUpdate("insert into oupd values (1, '甲'), (2, '乙')"));
		Assert.Equal(2, ODBCpag.ExecuteUpdate("update oupd set name = name || 'x'"));
	}

	[Fact]
	public void ExecuteReadAndExecuteSelect_ReadTheRows()
	{
		ODBCpag.ExecuteUpdate("create table ord (id int, name varchar(20))");
		ODBCpag.ExecuteUpdate("insert into ord values (1, '甲'), (2, '乙')");
		Assert.Equal("乙", ODBCpag.ExecuteRead("select name, id from ord order by id desc"));
		Assert.Null(ODBCpag.ExecuteRead("select name from ord where id = 9"));
		DataSet ds = new DataSet();
		Assert.Equal(2, ODBCpag.ExecuteSelect(ref ds, "select * from ord order by id", "ord"));
		Assert.Equal("甲", ds.Tables["ord"].Rows[0]["name"]);
	}

	[Fact]
	public void FailingStatements_SetErrNoAndErrMessage()
	{
		DataSet ds = new DataSet();
		ODBCpag.errMessage = null;
		Assert.Equal(-1, ODBCpag.ExecuteUpdate("insert into nosuch values (1)"));
		// Each call sets its own errNo: -7 for ExecuteUpdate, -5 for ExecuteRead and -6 for
		// ExecuteSelect, so the code names the failing call.
		Assert.Equal(-7, ODBCpag.errNo);
		Assert.Contains("no such table: nosuch", ODBCpag.errMessage);
		ODBCpag.errMessage = null;
		Assert.Null(ODBCpag.ExecuteRead("select x from nosuch"));
		Assert.Equal(-5, ODBCpag.errNo);
		Assert.Contains("no such table: nosuch", ODBCpag.errMessage);
		ODBCpag.errMessage = null;
		Assert.Equal(-1, ODBCpag.ExecuteSelect(ref ds, "select x from nosuch", "t"));
		Assert.Equal(-6, ODBCpag.errNo);
		Assert.Contains("no such table: nosuch", ODBCpag.errMessage);
	}
}
