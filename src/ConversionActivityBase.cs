/*
 * Provides a shared base for workflow activities that convert documents. Execute stores the
 * runtime context, runs the subclass's argument check and then its work, and reports any exception
 * before rethrowing it. Helpers look up a list item by URL and write a stream as a file into a
 * document library folder. The logging helpers write to the ULS log and, when the runtime offers
 * the SharePoint service, to the workflow history list. They read ExecutionContext, so they only
 * work while Execute is running.
 */
using System;
using System.Workflow.ComponentModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using DocumentConversion.Common.Extensions;
using DocumentConversion.SPApp.Logging;

namespace DocumentConversion.Activities
{
	public abstract class ConversionActivityBase : Activity
	{
		/// <summary>
		/// Set only for the duration of one Execute call and kept out of serialization, because the
		/// context belongs to a single execution, not to the persisted activity.
		/// </summary>
		[NonSerialized]
		protected ActivityExecutionContext ExecutionContext;

		protected abstract void ExecuteImpl();
		/// <summary>
		/// Called before ExecuteImpl, so throwing here stops the activity before the start is
		/// logged or any work is done.
		/// </summary>
		protected abstract void ValidateArguments();

		protected ConversionActivityBase() { }
		protected ConversionActivityBase(string name) : base(name){}

		protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
		{
			try
			{
				// Stored first because ValidateArguments, ExecuteImpl and every Log helper read it
				// through GetService.
				ExecutionContext = executionContext;
				ValidateArguments();
				ULS.Medium(ULS.LogCategory.DocumentConversion, "Start execute workflow action: {0}".F(Name));
				ExecuteImpl();
			}
			catch (Exception exception)
			{
				// The catch runs before the finally block, so ExecutionContext is still set when
				// LogException writes to the history list. Rethrowing then lets the runtime fault
				// the activity.
				LogException(exception);
				throw;
			}

			finally
			{
				ExecutionContext = null;
			}

			// Reaching this point means the work finished synchronously, so the activity closes
			// without waiting for any event.
			return ActivityExecutionStatus.Closed;
		}

		protected SPListItem GetListItem(SPWeb web, string listItemUrl)
		{
			web.ArgumentNullCheck("web");
			listItemUrl.StringArgumentCheck("listItemUrl");
			SPListItem listItem;
			try
			{
				listItem = web.GetListItem(listItemUrl);
			}
			catch
			{
				// Records the failing URL before rethrowing, so the history list shows which
				// lookup broke.
				LogError("Unable get item by url '{0}'".F(listItemUrl));
				throw;
			}

			// A null result is turned into an exception, so callers of this helper never receive
			// null.
			if (listItem == null)
				throw new Exception("Can't find item by url '{0}'".F(listItemUrl));

			return listItem;
		}


		protected void SaveToDocumentLibrary(System.IO.Stream documentStream, string libraryUrl,
			string documentName, bool overwrite, SPUserToken userToken)
		{
			documentStream.ArgumentNullCheck("documentStream");
			libraryUrl.StringArgumentCheck("libraryUrl");
			documentName.StringArgumentCheck("documentName");

			// Opens the site under the given user token when the With call yields a site; when it
			// yields null, the ?? falls back to a site opened without a token.
			var site = userToken.
				With(x => new SPSite(libraryUrl, x)) ??
				new SPSite(libraryUrl);

			var web = site.OpenWeb();
			site.Use(web, (s, w) =>
			{
				var docLibFolder = w.GetFolder(libraryUrl);

				if (docLibFolder == null || !docLibFolder.Exists)
					throw new Exception("Could not open document library: {0}".F(libraryUrl));

				// Trims a trailing slash from the folder's server-relative URL before joining, so
				// '/sites/a/Docs/' and 'x.pdf' give '/sites/a/Docs/x.pdf'. MakeFullUrl then makes
				// that URL absolute.
				var fileUrl = site.MakeFullUrl("{0}/{1}".F(docLibFolder.ServerRelativeUrl.TrimEnd('/'), documentName));

				docLibFolder.Files.Add(fileUrl, documentStream, overwrite);
				LogComment("File saved to: {0}".F(fileUrl));
				return fileUrl;
			});
		}


		/// <summary>
		/// Unlike the other log helpers, a null argument is ignored here instead of causing an
		/// ArgumentNullException.
		/// </summary>
		protected void LogException(Exception e)
		{
			if (e == null)
				return;

			ULS.Error(ULS.LogCategory.DocumentConversion, e);
			// The history entry carries the full text from ToString, including the stack trace.
			var sharePointService = (ISharePointService)ExecutionContext.GetService(typeof(ISharePointService));
			if (sharePointService != null)
				sharePointService.LogToHistoryList(WorkflowInstanceId, SPWorkflowHistoryEventType.WorkflowError, 0, TimeSpan.MinValue, GetType().Name, e.ToString(), "");
		}

		/// <summary>
		/// The three message helpers differ only in ULS level and history event type: LogResult
		/// uses WorkflowCompleted, LogError uses WorkflowError and LogComment uses WorkflowComment.
		/// </summary>
		protected void LogResult(string str)
		{
			if (str == null) throw new ArgumentNullException("str");
			ULS.Information(ULS.LogCategory.DocumentConversion, str);
			var sharePointService = (ISharePointService)ExecutionContext.GetService(typeof(ISharePointService));
			if (sharePointService != null)
				sharePointService.LogToHistoryList(WorkflowInstanceId, SPWorkflowHistoryEventType.WorkflowCompleted, 0, TimeSpan.MinValue, GetType().Name, str, "");
		}

		protected void LogError(string str)
		{
			if (str == null) throw new ArgumentNullException("str");
			ULS.High(ULS.LogCategory.DocumentConversion, str);
			var sharePointService = (ISharePointService)ExecutionContext.GetService(typeof(ISharePointService));
			if (sharePointService != null)
				sharePointService.LogToHistoryList(WorkflowInstanceId, SPWorkflowHistoryEventType.WorkflowError, 0, TimeSpan.MinValue, GetType().Name, str, "");
		}

		protected void LogComment(string str)
		{
			if (str == null) throw new ArgumentNullException("str");
			ULS.Information(ULS.LogCategory.DocumentConversion, str);
			var sharePointService = (ISharePointService)ExecutionContext.GetService(typeof(ISharePointService));
			if (sharePointService != null)
				sharePointService.LogToHistoryList(WorkflowInstanceId, SPWorkflowHistoryEventType.WorkflowComment, 0, TimeSpan.MinValue, GetType().Name, str, "");
		}
	}
}
