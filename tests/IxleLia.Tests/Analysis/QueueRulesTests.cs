/*
 * Tests AnalysisQueueService's bookkeeping through QueueProbe, which calls the protected counting
 * and error steps directly. The tests check the queued and analysed counts and the
 * QueueLengthChanged events. They also check the ErrorType, Status and ErrorText set for each kind
 * of exception and the ErrorDetected events. Finally, they check how AnalysisQueueErrorHandler
 * shows an error panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxleLia.Audio;
using IxleLia.Domain;
using IxleLia.Framework;
using IxleLia.Online;
using IxleLia.Services;
using IxleLia.UI.GlobalEventHandlers;
using IxleLia.UI.ViewModels;
using Xunit;

namespace IxleLia.Tests.Analysis
{
    /// <summary>
    /// The analysis queue's own rules. Its workers need the audio analyser and the running App,
    /// which Mono cannot load, so the probe takes the steps EnqueueFileProcessing and ProcessFile
    /// take.
    /// </summary>
    public class QueueRulesTests
    {
        [Fact]
        public void Each_file_is_counted_once_until_it_is_done_or_cancelled()
        {
            var queue = new QueueProbe();
            var lengthChanges = 0;
            queue.QueueLengthChanged += (s, e) => lengthChanges++;
            var done = new QueuedFile("/music/a.wav") { Status = QueuedFileStatus.Queued };
            var cancelled = new QueuedFile("/music/b.wav") { Status = QueuedFileStatus.Queued };
            queue.Files.Add(done);
            queue.Files.Add(cancelled);

            queue.Enqueue(done);
            // Enqueuing the same file twice counts it once, so two files give a count of 2.
            queue.Enqueue(done);
            queue.Enqueue(cancelled);
            Assert.Equal(2, queue.QueuedFileCount);

            queue.Finish(done);
            Assert.Equal(1, queue.QueuedFileCount);
            Assert.Equal(1, queue.AnalyzedFileCount);

            // Cancelling sets the file's token, removes it from Files and takes it off the count.
            queue.CancelAnalysis(new List<QueuedFile> { cancelled });
            Assert.True(cancelled.CancellationToken.IsCancellationRequested);
            Assert.DoesNotContain(cancelled, queue.Files);
            Assert.Equal(0, queue.QueuedFileCount);

            // The cancelled file's worker still ends with its own count-off.
            queue.Finish(cancelled);
            // The later Finish for the cancelled file must not count it off a second time, so the
            // count stays at 0.
            Assert.Equal(0, queue.QueuedFileCount);
            // The four events match the four times the count changed: the first enqueue of each
            // file, the finish, and the cancel.
            Assert.Equal(4, lengthChanges);
        }

        [Fact]
        public void A_failure_is_marked_with_the_error_type_of_its_exception()
        {
            var queue = new QueueProbe();
            var errors = 0;
            queue.ErrorDetected += (s, e) => errors++;

            Assert.Equal(AnalysisErrorType.DamagedFile, queue.FailWith(new DamagedFileException()).ErrorType);
            // A missing file is an IO error too, and an invalid licence a key detection error too.
            Assert.Equal(AnalysisErrorType.FileNotFound, queue.FailWith(new FileNotFoundException("File Not Found")).ErrorType);
            Assert.Equal(AnalysisErrorType.InvalidLicense, queue.FailWith(new InvalidLicenseException("The VIP code you entered is no longer valid.")).ErrorType);
            Assert.Equal(AnalysisErrorType.ConnectionFailure, queue.FailWith(new KeyDetectionException("no server", null)).ErrorType);
            Assert.Equal(AnalysisErrorType.FileTooLong, queue.FailWith(new FileTooLongException()).ErrorType);
            // The worker hands on a refusal still wrapped by the task that waited for it.
            var refused = queue.FailWith(new AggregateException(new InvalidLicenseException("The VIP code you entered is no longer valid.")));
            Assert.Equal(AnalysisErrorType.InvalidLicense, refused.ErrorType);
            Assert.Equal("The VIP code you entered is no longer valid.", refused.ErrorText);

            // An exception of no known kind gives Unknown, and its message becomes ErrorText.
            var failed = queue.FailWith(new InvalidOperationException("odd"));
            Assert.Equal(AnalysisErrorType.Unknown, failed.ErrorType);
            Assert.Equal(QueuedFileStatus.Error, failed.Status);
            Assert.Equal("odd", failed.ErrorText);
            // One ErrorDetected event for each of the seven failures.
            Assert.Equal(7, errors);
        }

        [Fact]
        public void An_invalid_licence_shows_the_analysis_error_panel_once()
        {
            var queue = new QueueProbe();
            var panels = new NotificationPanelService();
            // Start subscribes the handler to the queue; the factory builds the panel view model
            // for a given error type.
            new AnalysisQueueErrorHandler(queue, panels, type => new AnalysisErrorPanelViewModel(type, queue)).Start();

            var damaged = new QueuedFile("/music/damaged.wav");
            queue.Files.Add(damaged);
            queue.Fail(damaged, new DamagedFileException());
            // A damaged file is not an error type that brings up the panel.
            Assert.False(panels.IsVisible);

            var refused = new QueuedFile("/music/refused.wav");
            queue.Files.Add(refused);
            queue.Fail(refused, new InvalidLicenseException("The VIP code you entered is no longer valid."));
            var panel = Assert.IsType<AnalysisErrorPanelViewModel>(panels.ViewModel);
            Assert.Equal(AnalysisErrorType.InvalidLicense, panel.ErrorType);

            queue.Fail(new QueuedFile("/music/other.wav"), new IOException("locked"));
            // A later error leaves the panel already shown in place.
            Assert.Same(panel, panels.ViewModel);
        }

        private class QueueProbe : AnalysisQueueService
        {
            /// <summary>
            /// Only the Messenger is supplied; the steps these tests run need none of the other
            /// services.
            /// </summary>
            public QueueProbe() : base(null, null, null, null, null, new Messenger(), null, null, null, null, null)
            {
            }

            public void Enqueue(QueuedFile file) => IncrementQueuedFileCount(file);

            public void Finish(QueuedFile file)
            {
                DecrementQueuedFileCount(file);
                IncrementAnalyzedFileCount();
            }

            public void Fail(QueuedFile file, Exception exception) => UpdateItemWithError(file, exception);

            public QueuedFile FailWith(Exception exception)
            {
                // A fresh file not added to Files, returned so its ErrorType, Status and ErrorText
                // can be checked.
                var file = new QueuedFile("/music/failed.wav");
                UpdateItemWithError(file, exception);
                return file;
            }
        }
    }
}
