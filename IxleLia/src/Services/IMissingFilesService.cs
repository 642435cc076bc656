using IxleLia.Domain;
using IxleLia.Framework;
using IxleLia.Framework.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Threading.Tasks;

namespace IxleLia.Services
{
	public interface IMissingFilesService
	{
		/// <summary>
		/// A bulk-update collection, so a batch of changes can be applied together.
		/// </summary>
		BulkUpdateObservableCollection<MissingFile> MissingFiles { get; }

		void LogMissingFiles(IList<MissingFile> missingFiles);
		void ResolveByDeleting(IEnumerable<MissingFile> selectedItems);
		void ResolveBySpecifyingFile(MissingFile file, string newPath);
		/// <summary>
		/// Returns an int count from the folder-based resolve.
		/// </summary>
		Task<int> ResolveBySpecifyingNewFolder(IEnumerable<MissingFile> files, string newFolder);
	}
}
