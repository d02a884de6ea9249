using System.Collections.Generic;

namespace DocumentConversion.Common
{
	/// <summary>
	/// Formats the conversion service produces; each member is named as the file extension of its
	/// result.
	/// </summary>
	public enum OutputFormat
	{
		pdf = 0,
		xps = 1
	}

	public class DocumentDescriptor
	{
		public string OriginalFileName { get; set; }
		public string FileExtension { get; set; }
		public string LocalPath { get; set; }
		public string Url { get; set; }
	}

	public class ConvertRequestHeader
	{
		public DocumentDescriptor DocumentDescriptor { get; set; }
		public OutputFormat OutputFormat { get; set; }
		public Dictionary<string, string> Settings { get; set; }
	}

	public class ConvertResponse
	{
		public byte[] ConvertedDocument { get; set; }
	}
}
