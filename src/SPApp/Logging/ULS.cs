/*
 * Routes messages at four levels to the SharePoint trace log, each mapped to a TraceSeverity:
 * Information to Verbose, Medium and High to their namesakes, and Error to Unexpected with the
 * exception's full ToString text.
 */
using System;
using Microsoft.SharePoint.Administration;

namespace DocumentConversion.SPApp.Logging
{
	/// <summary>
	/// Writes to the SharePoint trace log (ULS) through the diagnostics service.
	/// </summary>
	public static class ULS
	{
		public enum LogCategory
		{
			DocumentConversion
		}

		public static void Information(LogCategory category, string message)
		{
			Write(category, TraceSeverity.Verbose, message);
		}

		public static void Medium(LogCategory category, string message)
		{
			Write(category, TraceSeverity.Medium, message);
		}

		public static void High(LogCategory category, string message)
		{
			Write(category, TraceSeverity.High, message);
		}

		public static void Error(LogCategory category, Exception exception)
		{
			Write(category, TraceSeverity.Unexpected, exception.ToString());
		}

		private static void Write(LogCategory category, TraceSeverity severity, string message)
		{
			// Each call builds a new category named after the enum member. Passing the message as
			// data to a "{0}" format keeps braces in it from being read as placeholders.
			SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory(category.ToString(), TraceSeverity.Medium, EventSeverity.Information), severity, "{0}", message);
		}
	}
}
