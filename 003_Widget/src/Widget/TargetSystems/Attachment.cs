/*
 * Data holders for attachments listed from a target system and for documents fetched from it, each
 * response pairing a CALL_RESULT with an error message.
 */
using System;

using System.Collections.Generic;

using TordeNia.Common;



namespace TordeNia.Widget.TargetSystems
{
    public class Attachment
	{
		public Attachment(){}

		public string DocumentName { get; set; }
		public string FileName { get; set; }
		public string DocumentType { get; set; }
		public string FileSize { get; set; }
		public string MimeType { get; set; }

		public string DocumentUID { get; set; }
		public string Owner { get; set; }
		public DateTime DateWritten { get; set; }

		/// <summary>
		/// Falls back to DocumentName when FileName is null, empty or whitespace only; for example,
		/// FileName " " yields DocumentName.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if( string.IsNullOrWhiteSpace(FileName) )
				{
					return DocumentName;
				}

				return FileName;
			}
		}
	}

    public class GetAttachmentsResponse
	{
		public GetAttachmentsResponse(){}

		public CALL_RESULT callresult { get; set; }
		public string ErrorMessage{ get; set; }

		/// <summary>
		/// A public field rather than a property, left null until a caller assigns a list.
		/// </summary>
		public List< Attachment >		Attachments;
	}

    public class ResponseClass
	{
		public ResponseClass(){}
		public string DocumentFile { get; set; }

	}

    public class GetDocumentResponse
	{
		public GetDocumentResponse(){}


		public ResponseClass Response { get; set; }

		public CALL_RESULT CallResult { get; set; }
		public string ErrorMessage{ get; set; }
	}
}
