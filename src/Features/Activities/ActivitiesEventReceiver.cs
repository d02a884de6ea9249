/*
 * Registers the conversion activity assemblies as authorized workflow types when the feature is
 * activated. FeatureActivated finds the web application from the feature's parent, queues one
 * web.config modification for each type's assembly, and applies them. NewAuthTypeMod builds each
 * entry.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using DocumentConversion.Common.Extensions;

namespace DocumentConversion.Activities.Features.Activities
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("5ce26679-c1df-4881-880d-111fdcfa8b41")]
	public class ActivitiesEventReceiver : SPFeatureReceiver
	{
		public override void FeatureActivated(SPFeatureReceiverProperties properties)
		{
		    var parent = properties.Feature.Parent;
		    // A web-scoped feature is resolved through its site collection; otherwise the parent
		    // itself is cast to the web application.
		    SPWebApplication webApplication = parent is SPWeb ? ((SPWeb)parent).Site.WebApplication : (SPWebApplication)parent;

		    webApplication.WebConfigModifications.Add(NewAuthTypeMod(typeof(ConversionActivityBase)));
            webApplication.WebConfigModifications.Add(NewAuthTypeMod(typeof(Common.OutputFormat)));

            // Update stores the modification list before ApplyWebConfigModifications writes it out
            // to the web.config files.
            webApplication.Update();
			webApplication.WebService.ApplyWebConfigModifications();
		}

		private SPWebConfigModification NewAuthTypeMod(Type anyType)
		{
			anyType.ArgumentNullCheck("anyType");

			var asmFullName = anyType.Assembly.FullName;
			// The Name is an XPath that matches the node by its Assembly attribute, which
			// EnsureChildNode uses to find an existing entry instead of adding a duplicate.
			// TypeName "*" authorizes every type in the given namespace.
			return new SPWebConfigModification
			{
				Name = "authorizedType[@Assembly='{0}']".F(asmFullName),
				Owner = "HarePoint.Activities",
				Path = "configuration/System.Workflow.ComponentModel.WorkflowCompiler/authorizedTypes",
				Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
				Value = "<authorizedType Assembly=\"{0}\" Namespace=\"{1}\" TypeName=\"*\" Authorized=\"True\" />".F(
					asmFullName, anyType.Namespace)
			};
		}
	}
}
