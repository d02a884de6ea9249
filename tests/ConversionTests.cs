/*
 * xUnit tests that run the example host end to end against the stubs. Each test instance creates a
 * temporary folder as SHAREPOINT_ROOT, holding a form library with one valid and one broken form
 * plus an empty document library. The tests call Program.Run and then check the written file, the
 * history entries or web.config.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentConversion.Activities.Features.Activities;
using DocumentConversion.Common;
using DocumentConversion.Example;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Stubs;
using Xunit;

namespace DocumentConversion.Tests
{
	public class ConversionTests
	{
		private const string Site = "http://localhost:8431";
		/// <summary>
		/// The stub's PathOf unescapes %20, so this URL maps to the file "Forms/Expense 1.xml"
		/// written in the constructor.
		/// </summary>
		private const string Item = Site + "/Forms/Expense%201.xml";
		private const string Library = Site + "/Shared%20Documents";
		/// <summary>
		/// A fresh folder per test instance keeps the files of one test out of another.
		/// </summary>
		private readonly string root = Directory.CreateTempSubdirectory().FullName;
		private readonly HistoryService history = new HistoryService();

		public ConversionTests()
		{
			Environment.SetEnvironmentVariable("SHAREPOINT_ROOT", root);
			Directory.CreateDirectory(Path.Combine(root, "Shared Documents"));
			Directory.CreateDirectory(Path.Combine(root, "Forms"));
			File.WriteAllText(Path.Combine(root, "Forms", "Expense 1.xml"), "<my:myFields xmlns:my=\"urn:form\"><my:Name>Ann</my:Name><my:Amount>12</my:Amount></my:myFields>");
			// The root element is left unclosed, so the stubbed conversion service fails to load
			// the form and answers with status 500.
			File.WriteAllText(Path.Combine(root, "Forms", "Broken.xml"), "<myFields>");
		}

		private string Converted()
		{
			// The result is expected under the item's name with the pdf extension, since
			// OutputFormat 0 is pdf.
			return File.ReadAllText(Path.Combine(root, "Shared Documents", "Expense 1.pdf"));
		}

		[Fact]
		public void ConvertsTheFormIntoTheLibrary()
		{
			Assert.Equal(0, Program.Run(history, Item, Library, "0", "Summary"));
			// The expected text follows the stub service's rendering: format, view, then each leaf
			// element by local name, so the my: prefix is dropped.
			Assert.Equal("Format: pdf\nView: Summary\nName: Ann\nAmount: 12\n", Converted());
		}

		[Fact]
		public void DefaultOrEmptyViewAsksForNoViewAndAnotherRunOverwrites()
		{
			// Each pass first converts with view Summary, so the second run must overwrite that
			// file; the empty View line then shows that both "Default" and "" ask for no view.
			foreach (var view in new[] { "Default", "" })
			{
				Assert.Equal(0, Program.Run(history, Item, Library, "0", "Summary"));
				Assert.Equal(0, Program.Run(history, Item, Library, "0", view));
				Assert.StartsWith("Format: pdf\nView: \n", Converted());
			}
		}

		[Theory]
		[InlineData(Item, Site + "/Missing", "Could not open document library", false)]
		[InlineData(Site + "/Forms/None.xml", Library, "Can't find item by url", false)]
		[InlineData(Site + "/Forms", Library, "List item does not have InfoPath form data.", false)]
		[InlineData(Item, "", "DocLibUrl", false)]
		[InlineData(Site + "/Forms/Broken.xml", Library, "500", true)]
		public void FaultsWithAnErrorInTheHistory(string item, string library, string message, bool converting)
		{
			// With no fourth argument, FormViewName is null.
			Assert.Equal(1, Program.Run(history, item, library, "0"));
			Assert.Contains(history.Entries, e => e.Type == SPWorkflowHistoryEventType.WorkflowError && e.Description.Contains(message));
			// Only the Broken.xml case gets as far as calling the service; the other cases fail
			// earlier in the step and log no start message.
			Assert.Equal(converting, history.Entries.Any(e => e.Description.StartsWith("Start converting")));
			Assert.Empty(Directory.GetFiles(Path.Combine(root, "Shared Documents")));
		}

		[Fact]
		public void ActivationAuthorizesBothAssembliesOnce()
		{
			var site = new SPSite(Site);
			// Activates once under an SPWeb parent and once under the web application of the same
			// content folder; the assertion expects only one authorizedType entry per assembly.
			foreach (var parent in new object[] { site.OpenWeb(), site.WebApplication })
				new ActivitiesEventReceiver().FeatureActivated(new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = parent } });
			// Reads the Namespace and Assembly attributes of every authorizedType element, in
			// document order, for an ordered comparison.
			var entries = XDocument.Load(Path.Combine(root, "web.config")).Descendants("authorizedType")
				.Select(e => (string)e.Attribute("Namespace") + ", " + (string)e.Attribute("Assembly"));
			Assert.Equal(new[]
			{
				"DocumentConversion.Activities, " + typeof(ActivitiesEventReceiver).Assembly.FullName,
				"DocumentConversion.Common, " + typeof(OutputFormat).Assembly.FullName
			}, entries);
		}
	}
}
