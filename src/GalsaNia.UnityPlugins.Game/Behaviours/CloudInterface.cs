/*
 * Defines the data passed around for cloud-stored documents and an abstract MonoBehaviour that
 * concrete cloud back ends derive from. The abstract class exposes file, directory and version
 * operations, each returning an ICloudDocumentOperation rather than a direct result. It also
 * offers a way to convert an untyped result into CloudDocumentVersions and a hook for external
 * change notifications.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	/// <summary>
	/// Pairs a document path with the kind of change reported for it.
	/// </summary>
	public class CloudDocumentExternalChange
	{
		public string path;
		public CloudDocumentChangeType change;

		public CloudDocumentExternalChange(string path, CloudDocumentChangeType change)
		{
			this.path = path;
			this.change = change;
		}
	}
	
	public class CloudDocumentVersionMetadata
	{
        /// <summary>
        /// Value that FilePickVersion takes to select this version.
        /// </summary>
        public byte[]   uniqueIdentifier;
        public DateTime modificationDate;
        public bool     isCurrent;

		public CloudDocumentVersionMetadata(byte[] uniqueIdentifier, DateTime modificationDate, bool isCurrent)
		{
			this.uniqueIdentifier = uniqueIdentifier;
            this.modificationDate = modificationDate;
			this.isCurrent = isCurrent;
    		}
	}
	
	public class CloudDocumentVersions
	{
		/// <summary>
		/// Passed to FilePickVersion together with the chosen version's identifier.
		/// </summary>
		public string versionsHash;
		public CloudDocumentVersionMetadata[] versionsMetadata;
		
		public CloudDocumentVersions(string versionsHash, CloudDocumentVersionMetadata[] versionsMetadata)
		{
			this.versionsHash = versionsHash;
			this.versionsMetadata = versionsMetadata;
		}
	}
	
	public abstract class AbstractCloudInterface : MonoBehaviour
	{
		/// <summary>
		/// Delegate field; it stays null until something assigns it.
		/// </summary>
		public CloudDocumentExternalChangesCallbackFunction ExternalChanges;

        public abstract void Init();

		/// <summary>
		/// Each call returns an operation object; how and when its result becomes available depends
		/// on the derived class.
		/// </summary>
		public abstract ICloudDocumentOperation FileExists(string path);
		public abstract ICloudDocumentOperation FileDelete(string path);
		public abstract ICloudDocumentOperation FileWriteAllBytes(string path, byte[] bytes);
		public abstract ICloudDocumentOperation FileReadAllBytes(string path);
		public abstract ICloudDocumentOperation DirectoryCreate(string path);
		public abstract ICloudDocumentOperation DirectoryExists(string path);
		public abstract ICloudDocumentOperation DirectoryGetFiles(string path);
		public abstract ICloudDocumentOperation FileHasConflictVersions(string path);
		public abstract ICloudDocumentOperation FileFetchAllVersions(string path);
		public abstract ICloudDocumentOperation FilePickVersion(string path, byte[] uniqueIdentifier, string versionsHash);
		
		/// <summary>
		/// Builds the version list types above from an untyped result object.
		/// </summary>
		public abstract CloudDocumentVersions ConvertToDocumentVersions(object result);

        public abstract bool CloudAvailable();
	}
}
