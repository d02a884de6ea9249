using System;
using System.Workflow.ComponentModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WorkflowActions;
using DocumentConversion.Activities;
using DocumentConversion.Activities.Features.Activities;
using Stubs;

namespace DocumentConversion.Example
{
	/// <summary>
	/// The host's part, as SharePoint and a SharePoint Designer workflow do it: activates the
	/// feature, starts the conversion service, runs the step.
	/// Usage: ListItemUrl DocLibUrl OutputFormat [FormViewName]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			return Run(new HistoryService(), args);
		}

		public static int Run(HistoryService history, params string[] args)
		{
			var site = new SPSite(args[0]);
			new ActivitiesEventReceiver().FeatureActivated(new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = site.WebApplication } });
			using (new ConversionService(site.Url))
			{
				var step = new ConvertInfoPathFormToDocLib
				{
					Name = "ConvertInfoPathFormToDocLib",
					ListItemUrl = args[0],
					DocLibUrl = args[1],
					OutputFormat = int.Parse(args[2]),
					FormViewName = args.Length > 3 ? args[3] : null,
					__Context = new WorkflowContext { InitiatorUser = new SPUser { UserToken = new SPUserToken() } }
				};
				try
				{
					new ActivityExecutionContext(history).ExecuteActivity(step);
					return 0;
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("Workflow faulted: " + e.Message);
					return 1;
				}
			}
		}
	}
}
