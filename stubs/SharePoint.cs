// Stand-in for the SharePoint 2010 server object model (a host): the members these steps use.
// Content lives on disk below the folder that SHAREPOINT_ROOT names: a URL's path is a path below
// it, a folder is a library, a file is an item. One site collection and one web application per
// content folder, whose web.config is the file of that name in it. ULS goes to standard error.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
	public class SPSite : IDisposable
	{
		public SPSite(string requestUrl) : this(requestUrl, null) { }

		public SPSite(string requestUrl, SPUserToken userToken)
		{
			// The user token is ignored and Url keeps only the scheme, host and port, unlike
			// SharePoint, which opens the site as that token's user.
			Url = new Uri(requestUrl).GetLeftPart(UriPartial.Authority);
		}

		public string Url { get; }
		public SPWebApplication WebApplication => SPWebApplication.Of(PathOf("/"));
		public SPWeb OpenWeb() => new SPWeb { Site = this };
		public string MakeFullUrl(string strUrl) => new Uri(new Uri(Url), strUrl).AbsoluteUri;
		public void Dispose() { }

		internal string PathOf(string url)
		{
			var path = Uri.UnescapeDataString(new Uri(new Uri(Url), url).AbsolutePath).Trim('/');
			return Path.Combine(Environment.GetEnvironmentVariable("SHAREPOINT_ROOT") ?? "", path);
		}
	}

	public class SPWeb : IDisposable
	{
		public SPSite Site { get; internal set; }

		public SPListItem GetListItem(string strUrl)
		{
			var path = Site.PathOf(strUrl);
			return File.Exists(path) || Directory.Exists(path) ? new SPListItem(Site, strUrl) : null;
		}

		public SPFolder GetFolder(string strUrl) => new SPFolder(Site, strUrl);
		public void Dispose() { }
	}

	public class SPListItem
	{
		private readonly string url, path;

		internal SPListItem(SPSite site, string url)
		{
			this.url = site.MakeFullUrl(url);
			path = site.PathOf(url);
		}

		public SPFile File => System.IO.File.Exists(path) ? new SPFile { Item = this } : null;
		public string DisplayName => Path.GetFileNameWithoutExtension(path);
		public string Name => Path.GetFileName(path);
		public object this[Guid fieldId] => fieldId == SPBuiltInFieldId.EncodedAbsUrl ? url : null;
	}

	public class SPFile
	{
		public SPListItem Item { get; internal set; }
	}

	public class SPFolder
	{
		private readonly string path;

		internal SPFolder(SPSite site, string url)
		{
			path = site.PathOf(url);
			ServerRelativeUrl = new Uri(site.MakeFullUrl(url)).AbsolutePath;
			Files = new SPFileCollection { Site = site };
		}

		public bool Exists => Directory.Exists(path);
		public string ServerRelativeUrl { get; }
		public SPFileCollection Files { get; }
	}

	public class SPFileCollection
	{
		internal SPSite Site;

		public void Add(string urlOfFile, Stream file, bool overwrite)
		{
			var path = Site.PathOf(urlOfFile);
			if (!overwrite && File.Exists(path))
				throw new IOException("A file already exists at " + urlOfFile);
			using (var target = File.Create(path))
				file.CopyTo(target);
		}
	}

	public class SPUserToken { }

	public class SPUser
	{
		public SPUserToken UserToken { get; set; }
	}

	public static class SPBuiltInFieldId
	{
		/// <summary>
		/// A new Guid in each process, unlike SharePoint, whose built-in field IDs are fixed; only
		/// this stub's indexer recognises it.
		/// </summary>
		public static readonly Guid EncodedAbsUrl = Guid.NewGuid();
	}

	public abstract class SPFeatureReceiver
	{
		public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
	}

	public class SPFeatureReceiverProperties
	{
		public SPFeature Feature { get; set; }
	}

	public class SPFeature
	{
		public object Parent { get; set; }
	}
}

namespace Microsoft.SharePoint.Administration
{
	public class SPWebApplication
	{
		private static readonly Dictionary<string, SPWebApplication> all = new Dictionary<string, SPWebApplication>();
		internal string Folder;
		internal SPWebConfigModification[] Persisted = new SPWebConfigModification[0];

		internal static SPWebApplication Of(string folder)
		{
			if (!all.TryGetValue(folder, out var application))
				all[folder] = application = new SPWebApplication { Folder = folder };
			return application;
		}

		public Collection<SPWebConfigModification> WebConfigModifications { get; } = new Collection<SPWebConfigModification>();
		public SPWebService WebService => new SPWebService { Application = this };
		/// <summary>
		/// Only copies the list in memory, unlike SharePoint, which saves the web application to
		/// the configuration database.
		/// </summary>
		public void Update() { Persisted = WebConfigModifications.ToArray(); }
	}

	public class SPWebService
	{
		internal SPWebApplication Application;

		/// <summary>Writes each EnsureChildNode modification into web.config, once.</summary>
		public void ApplyWebConfigModifications()
		{
			// Handles only EnsureChildNode and writes one local web.config, unlike SharePoint,
			// which supports other modification types and applies them on every farm server.
			var file = Path.Combine(Application.Folder, "web.config");
			var config = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("configuration"));
			foreach (var modification in Application.Persisted)
			{
				XContainer node = config;
				foreach (var name in modification.Path.Split('/'))
				{
					var child = node.Element(name);
					if (child == null)
						node.Add(child = new XElement(name));
					node = child;
				}
				if (((XElement)node).XPathSelectElement(modification.Name) == null)
					node.Add(XElement.Parse(modification.Value));
			}
			config.Save(file);
		}
	}

	public class SPWebConfigModification
	{
		public enum SPWebConfigModificationType { EnsureChildNode }

		public string Name { get; set; }
		public string Owner { get; set; }
		public string Path { get; set; }
		public SPWebConfigModificationType Type { get; set; }
		public string Value { get; set; }
	}

	public enum TraceSeverity { Verbose, Medium, High, Unexpected }
	public enum EventSeverity { Information }

	public class SPDiagnosticsCategory
	{
		public SPDiagnosticsCategory(string name, TraceSeverity traceDefault, EventSeverity eventDefault)
		{
			Name = name;
		}

		public string Name { get; }
	}

	public class SPDiagnosticsService
	{
		public static SPDiagnosticsService Local { get; } = new SPDiagnosticsService();

		public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
		{
			Console.Error.WriteLine("{0} {1}: {2}", category.Name, severity, string.Format(output, data));
		}
	}
}

namespace Microsoft.SharePoint.Workflow
{
	public enum SPWorkflowHistoryEventType { WorkflowCompleted, WorkflowError, WorkflowComment }

	public interface ISharePointService
	{
		void LogToHistoryList(Guid workflowId, SPWorkflowHistoryEventType eventId, int userId, TimeSpan duration, string outcome, string description, string otherData);
	}
}

namespace Microsoft.SharePoint.WorkflowActions
{
	public class WorkflowContext
	{
		public SPUser InitiatorUser { get; set; }
	}
}
