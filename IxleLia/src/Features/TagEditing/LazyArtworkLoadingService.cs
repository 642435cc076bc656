/*
 * Reads the artwork of tag editor rows on one background thread, one file after another, so the
 * grid stays responsive; each row gets its picture through OnPictureLoaded on the UI thread.
 */
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;

namespace IxleLia.Features.TagEditing
{
    public class LazyArtworkLoadingService
    {
        private readonly TaskFactory _taskFactory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(1));

        public void LoadArtwork(EditableTrackTagsModel model)
        {
            var fileName = model.OriginalFilename;
            _taskFactory.StartNew(() => model.LoadArtworkWorkerThread(fileName));
        }
    }
}
