// Stand-in for the ViDiGo server: prints each request that arrives and answers 200 OK, until stopped.
using System;
using System.IO;
using System.Net;

namespace ViDiGoServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://localhost:51963/");
			listener.Start();
			Console.WriteLine($"ViDiGo server listening on {string.Join(" ", listener.Prefixes)}");

			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
					Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath}{Environment.NewLine}{reader.ReadToEnd()}");
				context.Response.Close();
			}
		}
	}
}
