/*
 * Holds one resource's metadata as an immutable value: name, download URI, local path, state, and
 * timestamps and sizes for both the server and the client. Each Set or Change method copies all
 * eight values into a new instance with one of them replaced and leaves the original unchanged.
 * Because the properties have private setters, callers must keep the returned copy, for example
 * `info = info.SetState(s)`.
 */
using System;

namespace QuameVio.ServerService
{
	public struct FileInfo
	{
		public FileInfo(string filename, string downloadUri, string localPath, FileStateEnum fileState,
		                DateTimeOffset lastModifiedOnServer, DateTimeOffset lastModifiedOnClient, long fileSizeOnServer, long fileSizeOnClient) : this()
		{
			Filename = filename;
			DownloadUri = downloadUri;
			LocalPath = localPath;
			FileState = fileState;
			LastModifiedOnServer = lastModifiedOnServer;
			LastModifiedOnClient = lastModifiedOnClient;
			FileSizeOnServer = fileSizeOnServer;
			FileSizeOnClient = fileSizeOnClient;
		}

		/// <summary>
		/// Only the name and state are set here: strings stay null, sizes are 0 and both timestamps
		/// are default(DateTimeOffset).
		/// </summary>
		public FileInfo(string filenameWithExtension, FileStateEnum fileState) : this()
		{
			Filename = filenameWithExtension;
			FileState = fileState;
		}

		public string Filename { get; private set; }
		public string DownloadUri { get; private set; }
		public string LocalPath { get; private set; }
		public FileStateEnum FileState { get; private set; }
		public DateTimeOffset LastModifiedOnServer { get; private set; }
		public DateTimeOffset LastModifiedOnClient { get; private set; }
		public long FileSizeOnServer { get; private set; }
		public long FileSizeOnClient { get; private set; }


		/// <summary>
		/// Each setter below goes through the full constructor, so adding a property means updating
		/// every one of them.
		/// </summary>
		public FileInfo SetDownloadUri(string downloadUri)
		{
			return new FileInfo(Filename, downloadUri, LocalPath, FileState, LastModifiedOnServer, LastModifiedOnClient, FileSizeOnServer, FileSizeOnClient);
		}

		public FileInfo SetServerModifiedTimestamp(DateTimeOffset newServerTimestamp)
		{
			return new FileInfo(Filename, DownloadUri, LocalPath, FileState, newServerTimestamp, LastModifiedOnClient, FileSizeOnServer, FileSizeOnClient);
		}

		public FileInfo SetState(FileStateEnum newState)
		{
			return new FileInfo(Filename, DownloadUri, LocalPath, newState, LastModifiedOnServer, LastModifiedOnClient, FileSizeOnServer, FileSizeOnClient);
		}

		public FileInfo SetLocalPath(string newLocalPath)
		{
			return new FileInfo(Filename, DownloadUri, newLocalPath, FileState, LastModifiedOnServer, LastModifiedOnClient, FileSizeOnServer, FileSizeOnClient);
		}

		/// <summary>
		/// Changes only the client size. FileSizeOnServer has no setter here and can only be set
		/// through the full constructor.
		/// </summary>
		public FileInfo ChangeClientFileSize(long newClientFileSize)
		{
			return new FileInfo(Filename, DownloadUri, LocalPath, FileState, LastModifiedOnServer, LastModifiedOnClient, FileSizeOnServer, newClientFileSize);
		}

		public FileInfo SetClientModified(DateTimeOffset newClientTimestamp)
		{
			return new FileInfo(Filename, DownloadUri, LocalPath, FileState, LastModifiedOnServer, newClientTimestamp, FileSizeOnServer, FileSizeOnClient);
		}
	}
}
