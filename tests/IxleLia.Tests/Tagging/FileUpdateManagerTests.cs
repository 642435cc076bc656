/*
 * Tests how FileUpdateManager runs a file-writing action. An IOException, when retry is allowed,
 * leaves the operation pending until RetryPendingOperations runs it successfully. Any other
 * exception, or an IOException without retry, marks the operation as Error. FileUpdateBeginning is
 * raised before the action runs.
 */
using System;
using System.IO;
using IxleLia.Services;
using Xunit;

namespace IxleLia.Tests.Tagging
{
    public class FileUpdateManagerTests
    {
        [Fact]
        public void An_update_that_fails_because_the_file_is_in_use_is_kept_pending_and_succeeds_on_retry()
        {
            var manager = new FileUpdateManager();
            // This flag decides whether the action throws as if the file were locked.
            var inUse = true;
            var writes = 0;

            var operation = manager.DoFileUpdate(() =>
            {
                if (inUse)
                    throw new IOException("The file is in use.");
                writes++;
            }, "song.mp3", true);

            Assert.Equal(FileUpdateStatus.Pending, operation.Status);
            Assert.Single(manager.GetPendingOperationsSnapshot());
            // RetryPendingOperations returns how many operations are still pending: 1 while the
            // file is in use, 0 once the write goes through.
            Assert.Equal(1, manager.RetryPendingOperations());

            inUse = false;
            Assert.Equal(0, manager.RetryPendingOperations());
            Assert.Equal(FileUpdateStatus.Completed, operation.Status);
            // Only the successful attempt increments the count, so the action ran to the end
            // exactly once.
            Assert.Equal(1, writes);
            Assert.Empty(manager.GetPendingOperationsSnapshot());
        }

        [Fact]
        public void An_update_that_may_not_wait_or_fails_otherwise_is_an_error()
        {
            var manager = new FileUpdateManager();

            // Passing false for the third argument forbids waiting, so even an IOException becomes
            // an error.
            var noRetry = manager.DoFileUpdate(() => throw new IOException("in use"), "a.mp3", false);
            // A non-IO exception is an error even when retry is allowed, and Error keeps the
            // exception that was thrown.
            var broken = manager.DoFileUpdate(() => throw new InvalidOperationException("corrupt"), "b.mp3", true);

            Assert.Equal(FileUpdateStatus.Error, noRetry.Status);
            Assert.Equal(FileUpdateStatus.Error, broken.Status);
            Assert.Equal("corrupt", broken.Error.Message);
            Assert.Empty(manager.GetPendingOperationsSnapshot());
        }

        [Fact]
        public void Listeners_hear_of_the_file_before_it_is_changed()
        {
            var manager = new FileUpdateManager();
            string released = null;
            manager.FileUpdateBeginning += (s, e) => released = e.File;

            string releasedBeforeTheChange = null;

            // The action copies what the handler recorded, so it sees the file name only if the
            // event was raised before the action ran.
            var operation = manager.DoFileUpdate(() => releasedBeforeTheChange = released, "song.mp3", true);

            Assert.Equal("song.mp3", releasedBeforeTheChange);
            Assert.Equal(FileUpdateStatus.Completed, operation.Status);
        }
    }
}
