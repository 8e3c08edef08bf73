<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="nortalix.webpage" %>
<script runat="server">
	// The rows of news.sql, three a page, newest first.
	DataSet recSet = new DataSet();
	int recCount, page;
	void Page_Load(object sender, EventArgs e)
	{
		page = sqlpag.FToInt(Request.QueryString["page"], 1);
		recCount = sqlpag.Pag(ref recSet, "news", "id,title", "id", 3, page, true, "");
	}
</script>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>新闻</title></head><body>
<% if (recCount < 0) { %><p><%= Server.HtmlEncode(sqlpag.errormsg) %></p><% } else { %>
<table>
<% foreach (DataRow row in recSet.Tables[0].Rows) { %>
<tr><td><%= row["id"] %></td><td><%= Server.HtmlEncode(row["title"].ToString()) %></td></tr>
<% } %>
</table>
<%= sqlpag.PageFoot(recCount, page, 3, "", 0) %>
<% } %>
</body></html>
