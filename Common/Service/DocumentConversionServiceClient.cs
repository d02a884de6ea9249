/*
 * Serializes a conversion request with DataContractSerializer, posts it to the site's _vti_bin
 * conversion endpoint and returns the reply body as the converted document. The URL is fixed at
 * construction, and each call blocks on its own HttpClient.
 */
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization;
using Microsoft.SharePoint;

namespace DocumentConversion.Common.Service
{
	/// <summary>
	/// Client of the conversion service that the site hosts under _vti_bin. A failing answer
	/// throws.
	/// </summary>
	public class DocumentConversionServiceClient
	{
		private readonly string serviceUrl;

		public DocumentConversionServiceClient(SPSite site)
		{
			serviceUrl = site.Url + "/_vti_bin/DocumentConversion/Convert";
		}

		public ConvertResponse Convert(ConvertRequestHeader request)
		{
			var body = new MemoryStream();
			new DataContractSerializer(typeof(ConvertRequestHeader)).WriteObject(body, request);
			using (var http = new HttpClient())
			{
				// A non-success status throws HttpRequestException here, so an error reply never
				// becomes document bytes.
				var answer = http.PostAsync(serviceUrl, new ByteArrayContent(body.ToArray())).Result.EnsureSuccessStatusCode();
				return new ConvertResponse { ConvertedDocument = answer.Content.ReadAsByteArrayAsync().Result };
			}
		}
	}
}
