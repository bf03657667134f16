using System;
using System.Linq;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Interfaces.UI;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// The stored record of a captured file
    /// </summary>
    public interface IFileLink : ISimpleFileLink, IBaseObj, IShellFile
    {
        /// <summary>
        /// Folder of the file
        /// </summary>
        string OriginalFileLocation { get; set; }

        /// <summary>
        /// Extension of the file
        /// </summary>
        string OriginalExtension { get; set; }

        /// <summary>
        /// Full path and name of the file
        /// </summary>
        string FileFullPathAndNameInUCase { get; set; }

        /// <summary>
        /// Hash of the contents of the file
        /// </summary>
        string FileHash { get; set; }

        /// <summary>
        /// Full path and name of the NTFS link to the file
        /// </summary>
        string NTFSLinkFullNameAndPath { get; set; }

        /// <summary>
        /// Size of the file in bytes
        /// </summary>
        long FileSize { get; set; }

        /// <summary>
        /// When the file was created
        /// </summary>
        DateTime FileCreatedDate { get; set; }

        /// <summary>
        /// When the file was last modified
        /// </summary>
        DateTime FileLastModifiedDate { get; set; }

        /// <summary>
        /// The extension tag of the file
        /// </summary>
        ITagText ITagForType { get; set; }

        /// <summary>
        /// The tags linked to the file
        /// </summary>
        IQueryable<IBaseTag> LinkedTags { get; }

        /// <summary>
        /// Unlink a tag from the file
        /// </summary>
        /// <param name="tag">The tag</param>
        void RemoveLinkedTag(IBaseTag tag);
    }
}
