/*
 * Holds the rows a search results list shows, so the list's view model and its helpers share
 * one collection. One instance per page (lifetime scope).
 */
using IxleLia.Domain;
using IxleLia.Framework.Collections;

namespace IxleLia.Services
{
    public class QueuedFilesService
    {
        public BulkUpdateObservableCollection<QueuedFile> QueuedFiles { get; set; } = new BulkUpdateObservableCollection<QueuedFile>();
    }
}
