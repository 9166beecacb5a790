/*
 * Models JSON payloads for message attachments: a response with a patient id and an attachment
 * array, each attachment holding a key, file name and signed URL under Newtonsoft.Json names. An
 * attachment derives its file extension from its name, and an exception type wraps an upload
 * failure with its cause.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;


namespace TordeNia.Widget.DataAccess.Messaging
{
    public class FileUploadException : Exception
    {
        public FileUploadException(string message, Exception ex) : base(message, ex)
        {
        }
    }

	public class Attachment
	{
		public Attachment()
		{
		}

		[JsonProperty("key")]
		public string Key { get; set; }

		[JsonProperty("fileName")]
		public string FileName { get; set; }

		[JsonProperty("signedUrl")]
		public string SignedUrl { get; set; }

		public string GetFileExtension()
        {
			try
			{
				// The extension keeps its dot, so "report.pdf" yields ".pdf"; a name without a dot
				// yields an empty string, and a null or invalid name throws and falls to the
				// catch.
				var fileInfo = new FileInfo(this.FileName);
				var extension = fileInfo.Extension;
				return !String.IsNullOrEmpty(extension) ? extension : string.Empty;
			}
			catch (Exception)
			{
				return string.Empty;
			}
        }
    }

	public class GetAttachmentUrlsResponse
	{
		public GetAttachmentUrlsResponse()
		{
		}

		[JsonProperty("patientId")]
		public string PatientId { get; set; }

		[JsonProperty("attachments")]
		public Attachment[] Attachments { get; set; }

	}
}
