/*
 * Converts the file behind a SharePoint list item, such as InfoPath form data, through a document
 * conversion service and stores the result in a document library. The workflow binds the list item
 * URL, target library URL, optional view name and output format through dependency properties.
 * ValidateArguments first confirms that the target library folder exists. ExecuteImpl then loads
 * the item, sends a request describing its file to the service client, and saves the returned
 * document under the item's name, passing the initiating user's token when one is available.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;

using DocumentConversion.Common;
using DocumentConversion.Common.Extensions;
using DocumentConversion.Common.Service;
using DocumentConversion.SPApp;

namespace DocumentConversion.Activities
{
    public class ConvertInfoPathFormToDocLib : ConversionActivityBase
    {
        #region Dependency Properties

        /// <summary>
        /// Bound to the running workflow's context; ExecuteImpl reads its InitiatorUser to pick the
        /// token used when saving.
        /// </summary>
        public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(WorkflowContext), typeof(ConvertInfoPathFormToDocLib));

		[ValidationOption(ValidationOption.Required)]
		[Browsable(true), Description("Current SharePoint Site"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public WorkflowContext __Context
		{
			get { return ((WorkflowContext)(GetValue(ConvertInfoPathFormToDocLib.__ContextProperty))); }
			set { SetValue(ConvertInfoPathFormToDocLib.__ContextProperty, value); }
		}

		public static readonly DependencyProperty ListItemUrlProperty = DependencyProperty.Register("ListItemUrl", typeof(string), typeof(ConvertInfoPathFormToDocLib));

		[ValidationOption(ValidationOption.Required)]
		[Browsable(true), Description(""), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string ListItemUrl
		{
			get { return (string)GetValue(ConvertInfoPathFormToDocLib.ListItemUrlProperty); }
			set { SetValue(ConvertInfoPathFormToDocLib.ListItemUrlProperty, value); }
		}

		public static readonly DependencyProperty DocLibUrlProperty = DependencyProperty.Register("DocLibUrl", typeof(string), typeof(ConvertInfoPathFormToDocLib));

        [ValidationOption(ValidationOption.Required)]
        [Browsable(true), Description(""), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string DocLibUrl
        {
			get { return ((string)(base.GetValue(ConvertInfoPathFormToDocLib.DocLibUrlProperty))); }
			set { base.SetValue(ConvertInfoPathFormToDocLib.DocLibUrlProperty, value); }
		}

		public static readonly DependencyProperty FormViewNameProperty = DependencyProperty.Register("FormViewName", typeof(string), typeof(ConvertInfoPathFormToDocLib));

        [ValidationOption(ValidationOption.Optional)]
        [Browsable(true), Description(""), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string FormViewName
        {
            get { return ((string)(GetValue(ConvertInfoPathFormToDocLib.FormViewNameProperty))); }
			set { SetValue(ConvertInfoPathFormToDocLib.FormViewNameProperty, value); }
        }

        /// <summary>
        /// Stored as an int and cast to Common.OutputFormat in ExecuteImpl, where the same value
        /// also becomes the extension of the saved file.
        /// </summary>
        public static readonly DependencyProperty OutputFormatProperty = DependencyProperty.Register("OutputFormat", typeof(int), typeof(ConvertInfoPathFormToDocLib));

        [ValidationOption(ValidationOption.Required)]
        [Browsable(true), Description(""), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int OutputFormat
        {
            get { return ((int)(GetValue(ConvertInfoPathFormToDocLib.OutputFormatProperty))); }
            set { SetValue(ConvertInfoPathFormToDocLib.OutputFormatProperty, value); }
        }
        #endregion

        protected override void ExecuteImpl()
        {
            // The site is opened from the list item URL because the item is looked up in this web;
            // SaveToDocumentLibrary opens its own site from DocLibUrl.
            SPSite site = new SPSite(ListItemUrl);
            SPWeb web = site.OpenWeb();
            site.Use(web, (s, w) =>
            {
                var item = GetListItem(w, ListItemUrl);
                // The item's attached file holds the form data, so an item without one cannot be
                // converted.
                var formDataFile = item.File;
                if (formDataFile == null)
                    throw new Exception("List item does not have InfoPath form data.");
                // EncodedAbsUrl gives the file's absolute URL, and the request descriptor's name,
                // extension, local path and URL are all derived from it.
                var formDataUri = new Uri((string)formDataFile.Item[SPBuiltInFieldId.EncodedAbsUrl]);

                var outputFormat = (Common.OutputFormat)this.OutputFormat;
                // Null or empty values and "default" in any letter case are screened out by the
                // Unless calls, and ValOrDefault supplies string.Empty. So "Default" and "" both
                // send an empty ExportViewName, while a name like "Print" is sent unchanged.
                var viewName = FormViewName.Unless(string.IsNullOrEmpty).Unless(x => x.Equals("default", StringComparison.OrdinalIgnoreCase))
                    .ValOrDefault(string.Empty);

				LogComment("Start converting {0}".F(item.DisplayName));
				LogComment("Converting xml file at: {0} for list item at: {1}".F(formDataUri, ListItemUrl));
				var client = new DocumentConversionServiceClient(site);

				var request = new ConvertRequestHeader
				{
					DocumentDescriptor = new DocumentDescriptor
					{
						OriginalFileName = Path.GetFileName(formDataUri.LocalPath),
						FileExtension = Path.GetExtension(formDataUri.LocalPath).Trim('.'),
						LocalPath = formDataUri.LocalPath,
						Url = formDataUri.AbsoluteUri
					},
					OutputFormat = outputFormat,
					Settings = new Dictionary<string, string> {{"ExportViewName", viewName}}
				};
				var response = client.Convert(request);

				// The base name falls back from DisplayName to item.Name, and then to a new GUID
				// string, whenever the previous one is empty. The output format enum text follows
				// the dot, so with an empty DisplayName and Name "Order" the file is "Order." plus
				// the format's text.
				string fileName = "{0}.{1}".F(item.DisplayName.Unless(string.IsNullOrEmpty)
					.Return(x => x, item.Name)
					.Unless(string.IsNullOrEmpty)
					.Return(x => x, Guid.NewGuid().ToString()), outputFormat);

				LogComment("Saving converted result. File: {0}".F(fileName));
				
				// Overwrite is true, so a later run replaces an earlier result of the same name.
				// When InitiatorUser is set, its token makes the save run as that user.
				SaveToDocumentLibrary(
					response.ConvertedDocument.ToMemoryStream(),
					DocLibUrl,
					fileName,
					true,
					__Context.InitiatorUser.With(x => x.UserToken));
			});
         }

        /// <summary>
        /// Runs through the base Execute before ExecuteImpl, so a missing or unreachable library
        /// stops the activity before the conversion service is called.
        /// </summary>
        protected override void ValidateArguments()
        {
            ListItemUrl.StringArgumentCheck("ListItemUrl");
            DocLibUrl.StringArgumentCheck("DocLibUrl");

            // Opens and disposes its own site and web only to check that DocLibUrl resolves to an
            // existing folder; SaveToDocumentLibrary repeats the check when it saves.
            using (var site = new SPSite(DocLibUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    SPFolder docLibFolder = web.GetFolder(DocLibUrl);

                    if (docLibFolder == null || !docLibFolder.Exists)
                        throw new Exception("Could not open document library: {0}".F(DocLibUrl));
                }
            }
        }
    }
}
