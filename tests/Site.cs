/*
 * Builds a private copy of example/ in a fresh temp folder and adds four variant pages made from
 * Default.aspx. It then starts example/serve on a loopback port and polls until a page containing
 * a form comes back. Get requests a path below Url with a chosen user agent. Dispose stops the
 * server and deletes the copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace DalsaBex.Tests
{
	// A copy of example/ with the tests' own pages, served by example/serve on a free loopback port.
	public class Site : IDisposable
	{
		public const string Browser = "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36";
		public readonly string Root = Path.Combine(Path.GetTempPath(), "dalsabex-" + Guid.NewGuid().ToString("N"));
		public readonly string Url;
		readonly HttpClient client = new HttpClient();
		readonly Process serve;

		public Site()
		{
			string example = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../example"));
			foreach (string file in Directory.GetFiles(example, "*", SearchOption.AllDirectories))
			{
				string copy = Root + file.Substring(example.Length);
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			string page = File.ReadAllText(Path.Combine(Root, "Default.aspx"));
			// Each variant inserts its change by Replace on text that Default.aspx contains. If
			// that text is missing, the page is written unchanged.
			File.WriteAllText(Path.Combine(Root, "MyLinks.aspx"), page.Replace("ListName=", "ShowMyLinksOnly=\"true\" ListName="));
			File.WriteAllText(Path.Combine(Root, "WrongKey.aspx"), page.Replace("ListName=", "LicenseKey=\"WRONG-LICENSE-KEY\" ListName="));
			File.WriteAllText(Path.Combine(Root, "Expired.aspx"), page.Replace("<body>", "<script runat=\"server\">void Page_Init(object sender, EventArgs e) { QuickLinks.InstallDate = new DateTime(2020, 1, 1); }</script><body>"));
			File.WriteAllText(Path.Combine(Root, "Disabled.aspx"), page.Replace("Title=\"Quick Links\"", "Title=\"Quick Links/disabled\""));
			// Port 0 lets the system choose a free port; it is released so that serve can bind it.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Url = "http://127.0.0.1:" + port + "/";
			serve = Process.Start("bash", new string[] { Path.Combine(Root, "serve"), Root, port.ToString() });
			// Polls every 500 ms. While the server is not yet listening, HttpRequestException is
			// swallowed, and after 90 seconds the fixture gives up.
			for (DateTime end = DateTime.Now.AddSeconds(90); ; Thread.Sleep(500))
			{
				try
				{
					if (Get("").Contains("<form"))
						break;
				}
				catch (HttpRequestException)
				{
				}
				if (DateTime.Now > end)
					throw new TimeoutException("example/serve does not answer at " + Url);
			}
		}

		public string Get(string path, string userAgent = Browser)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, Url + path);
			request.Headers.UserAgent.ParseAdd(userAgent);
			HttpResponseMessage response = client.Send(request);
			return new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
		}

		public void Dispose()
		{
			// Kill(true) ends the whole process tree, since bash starts the server as a child.
			serve.Kill(true);
			serve.WaitForExit();
			Directory.Delete(Root, true);
		}
	}
}
