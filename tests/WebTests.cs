/*
 * Runs sqlpag's upload, session and cookie helpers inside a real ASP.NET application. MakeSite
 * builds a temporary site whose bin folder holds this assembly and sqlpag's, and
 * CreateApplicationHost starts an app domain there and returns a WebHost proxy. Each test calls
 * host.Run with a job name, which wraps a multipart POST in an HttpContext with an empty session,
 * calls the matching helper and returns its result with the captured response.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using nortalix.webpage;
using Xunit;

// A POST with one uploaded file (form field "f") and a Cookie header, as the browser sends it.
public class PostRequest : SimpleWorkerRequest
{
	/// <summary>
	/// Collects every response header and body chunk as text, so tests can look for messages and
	/// Set-Cookie lines.
	/// </summary>
	public readonly StringBuilder Response = new StringBuilder();
	readonly byte[] body;
	readonly string cookie;

	public PostRequest(string fileName, byte[] file, string cookie) : base("page.aspx", "", new StringWriter())
	{
		this.cookie = cookie;
		MemoryStream m = new MemoryStream();
		// The boundary XyZ here must match the one in the Content-Type header below, and the
		// closing --XyZ-- ends the form.
		byte[] head = Encoding.UTF8.GetBytes("--XyZ\r\nContent-Disposition: form-data; name=\"f\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
		byte[] tail = Encoding.UTF8.GetBytes("\r\n--XyZ--\r\n");
		m.Write(head, 0, head.Length); m.Write(file, 0, file.Length); m.Write(tail, 0, tail.Length);
		body = m.ToArray();
	}
	public override string GetHttpVerbName() { return "POST"; }
	public override string GetKnownRequestHeader(int index)
	{
		if (index == HeaderContentType) return "multipart/form-data; boundary=XyZ";
		if (index == HeaderContentLength) return body.Length.ToString();
		if (index == HeaderCookie) return cookie;
		return base.GetKnownRequestHeader(index);
	}
	public override byte[] GetPreloadedEntityBody() { return body; }
	public override bool IsEntireEntityBodyIsPreloaded() { return true; }
	public override void SendUnknownResponseHeader(string name, string value) { Response.Append(name + ": " + value + "\n"); }
	public override void SendKnownResponseHeader(int index, string value) { Response.Append(GetKnownResponseHeaderName(index) + ": " + value + "\n"); }
	public override void SendResponseFromMemory(byte[] data, int length) { Response.Append(Encoding.UTF8.GetString(data, 0, length)); }
}

// Lives in the ASP.NET app domain: makes the page's HttpContext, with a session as pages have, and calls the job.
public class WebHost : MarshalByRefObject
{
	public string[] Run(string job, string fileName, byte[] file, string cookie, string sessionValue)
	{
		PostRequest request = new PostRequest(fileName, file, cookie);
		HttpContext context = new HttpContext(request);
		// Setting Current lets code that reads HttpContext.Current see this request; the helpers
		// called below are given no context.
		HttpContext.Current = context;
		// Each Run gets a new, empty session, so a value set here never carries over to the next
		// call.
		SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
			new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
		if (sessionValue != null) context.Session["uid"] = sessionValue;
		string result = null;
		if (job == "SavePostFile") result = sqlpag.SavePostFile("/up", "F", "f");
		if (job == "SavePostFileMon") result = sqlpag.SavePostFileMon("/up", "F", "f");
		if (job == "SaveThumFile") result = sqlpag.SaveThumFile("/up", "T", "f", 20);
		if (job == "CheckLogin") result = sqlpag.CheckLogin("uid").ToString();
		if (job == "CheckCookie") result = sqlpag.CheckCookie("user", "id").ToString();
		if (job == "getCookie") result = sqlpag.getCookie("user", "id");
		if (job == "setCookie") result = sqlpag.setCookie("user", "id", "7").ToString();
		// Flushing pushes the headers and buffered body through PostRequest, so its Response text
		// is complete before it is returned.
		context.Response.Flush();
		return new[] { result, request.Response.ToString() };
	}
}

public class WebTests
{
	/// <summary>
	/// site must stay above host: static fields are initialized in text order, and host needs the
	/// folder already made.
	/// </summary>
	static readonly string site = MakeSite();
	static readonly WebHost host = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", site);
	static readonly byte[] text = Encoding.ASCII.GetBytes("hello");

	static string MakeSite()
	{
		string dir = Path.Combine(Path.GetTempPath(), "nortalix-site-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(dir, "bin"));
		Directory.CreateDirectory(Path.Combine(dir, "up"));
		// The new app domain loads WebHost and sqlpag from the site's bin folder, so both
		// assemblies are copied there.
		foreach (Assembly a in new[] { typeof(WebHost).Assembly, typeof(sqlpag).Assembly })
			File.Copy(a.Location, Path.Combine(dir, "bin", Path.GetFileName(a.Location)));
		return dir;
	}

	static int Saved() { return Directory.GetFiles(site + "/up", "*", SearchOption.AllDirectories).Length; }

	// The upload is saved at the URI returned; a script upload gives null and saves nothing.
	static void SavesAndRefusesScripts(string job, string uriPattern, params string[] scriptNames)
	{
		string uri = host.Run(job, "a.txt", text, null, null)[0];
		Assert.Matches(uriPattern, uri);
		// The returned URI is relative to the site root, so appending it to the folder path finds
		// the file.
		Assert.Equal("hello", File.ReadAllText(site + uri));
		int saved = Saved();
		foreach (string scriptName in scriptNames)
			Assert.Null(host.Run(job, scriptName, text, null, null)[0]);
		// An unchanged file count shows that the refused script uploads wrote nothing, not even
		// under another name.
		Assert.Equal(saved, Saved());
	}

	[Fact]
	public void SavePostFile_SavesUnderARandomNameAndRefusesScripts()
	{
		SavesAndRefusesScripts("SavePostFile", "^/up/F[0-9]{20}\\.txt$", "x.aspx", "x.html");
	}

	[Fact]
	public void SavePostFileMon_SavesIntoTheMonthFolder()
	{
		SavesAndRefusesScripts("SavePostFileMon", "^/up/" + DateTime.Now.ToString("yyyyMM") + "/F[0-9]{20}\\.txt$", "x.ASPX");
	}

	[Fact]
	public void SaveThumFile_SavesAJpegOfTheWidth()
	{
		MemoryStream png = new MemoryStream();
		using (Bitmap b = new Bitmap(40, 30)) b.Save(png, ImageFormat.Png);
		string uri = host.Run("SaveThumFile", "a.png", png.ToArray(), null, null)[0];
		using (Image thumb = Image.FromFile(site + uri))
		{
			Assert.Equal(ImageFormat.Jpeg, thumb.RawFormat);
			// A 40 by 30 image scaled to width 20 keeps its 4:3 shape, so the thumbnail is 20 by
			// 15, and it is a JPEG though the upload was a PNG.
			Assert.Equal(new Size(20, 15), thumb.Size);
		}
	}

	[Fact]
	public void CheckLogin_NeedsTheSessionValue()
	{
		string[] with = host.Run("CheckLogin", "a.txt", text, null, "admin");
		Assert.Equal("True", with[0]);
		Assert.DoesNotContain("你尚未登录", with[1]);
		string[] without = host.Run("CheckLogin", "a.txt", text, null, null);
		Assert.Equal("False", without[0]);
		Assert.Contains("你尚未登录或会话已超时，请重新登录！", without[1]);
	}

	[Fact]
	public void CheckCookie_NeedsTheCookie()
	{
		// The header "user=id=7" is a cookie named user holding the subkey id with value 7; a
		// cookie under another name does not count.
		Assert.Equal("True", host.Run("CheckCookie", "a.txt", text, "user=id=7", null)[0]);
		string[] without = host.Run("CheckCookie", "a.txt", text, "other=id=7", null);
		Assert.Equal("False", without[0]);
		Assert.Contains("你尚未登录或会话已超时，请登录！", without[1]);
	}

	[Fact]
	public void GetCookieAndSetCookie()
	{
		Assert.Equal("7", host.Run("getCookie", "a.txt", text, "user=id=7&name=q", null)[0]);
		Assert.Null(host.Run("getCookie", "a.txt", text, "user=name=q", null)[0]);
		string[] set = host.Run("setCookie", "a.txt", text, null, null);
		Assert.Equal("True", set[0]);
		Assert.Contains("Set-Cookie: user=7&id=7; path=/", set[1]);
	}
}
