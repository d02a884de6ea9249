// Stand-ins for two services of the SharePoint host. HistoryService is the workflow history: it
// prints each entry to standard output and keeps it. ConversionService stands in for the
// conversion server under <site url>/_vti_bin/ and for its InfoPath view renderer, which no package
// has: it answers with plain text computed from the form XML that the request names, the output
// format, the view asked for, then each field as "name: value".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;

namespace Stubs
{
	public class HistoryService : ISharePointService
	{
		public readonly List<(SPWorkflowHistoryEventType Type, string Description)> Entries = new List<(SPWorkflowHistoryEventType, string)>();

		public void LogToHistoryList(Guid workflowId, SPWorkflowHistoryEventType eventId, int userId, TimeSpan duration, string outcome, string description, string otherData)
		{
			Console.WriteLine("{0} {1}: {2}", eventId, outcome, description);
			Entries.Add((eventId, description));
		}
	}

	public sealed class ConversionService : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly SPSite site;

		public ConversionService(string siteUrl)
		{
			site = new SPSite(siteUrl);
			listener.Prefixes.Add(site.Url + "/_vti_bin/");
			listener.Start();
			Task.Run(async () => { for (;;) Answer(await listener.GetContextAsync()); });
		}

		private void Answer(HttpListenerContext context)
		{
			string text;
			try
			{
				var request = XElement.Load(context.Request.InputStream).Descendants().ToList();
				string Of(string name) => request.First(e => e.Name.LocalName == name).Value;
				var form = XElement.Load(site.PathOf(Of("Url")));
				var view = request.First(e => e.Name.LocalName == "Key" && e.Value == "ExportViewName").ElementsAfterSelf().First().Value;
				var rendering = new StringBuilder().AppendLine("Format: " + Of("OutputFormat")).AppendLine("View: " + view);
				foreach (var field in form.Descendants().Where(e => !e.HasElements))
					rendering.AppendLine(field.Name.LocalName + ": " + field.Value);
				text = rendering.ToString();
			}
			catch (Exception e)
			{
				context.Response.StatusCode = 500;
				text = e.Message;
			}
			var bytes = Encoding.UTF8.GetBytes(text);
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		public void Dispose() => listener.Close();
	}
}
