/*
 * Declares the callback signatures that report the outcome of binary operations: deletion,
 * download task creation, cancellation, pausing, completion and file path lookup. Each callback
 * gets a success flag and an error dictionary, and most of them also get the blob id.
 */
using System;
using System.Collections.Generic;

namespace BinaryDataManager.Manager
{
	public class BinaryDataHandler
	{
		// atomic Operation completion callbacks that developers are required to implement in their code

		public delegate void onBinaryDeleteComplete(bool success,
													Dictionary<string,object> outputContext,Dictionary<string,object> errorContext);

		public delegate void onCreateTask(string blobID,bool success, Dictionary<string,object> error);


		public delegate void onDownloadCancelled(string blobId,bool success, Dictionary<string,object> error);


		/// <summary>
		/// Passes the local file path together with the blob id when a download finishes.
		/// </summary>
		public delegate void onDownloadComplete(string blobID, bool success,
												String filePath, Dictionary<string,object> error);


		public delegate void onDownloadPaused(string blobId,bool success, Dictionary<string,object> output, Dictionary<string,object> error);


		public delegate void onFilePathReceived(bool success,
												string filePath, Dictionary<string,object> error);


	}
}
