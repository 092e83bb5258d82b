/*
 * Tests merging a resumed download, how ProductContainer records download outcomes, and
 * WebClientEx.GetFileSize against a LocalServer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Installers.Ultimate.Containers;
using GrapeCity.Installers.Ultimate.Operations;
using PrinoNex;
using Xunit;

namespace Installer.Tests
{
    public class DownloadTests
    {
        [Fact]
        public void MergeFiles_AppendsTheResumedPartDeletesItAndRaisesFilesMerged()
        {
            // A unique temp folder, deleted with its contents in finally even when an assertion
            // fails.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                var org = Path.Combine(dir, "X.msi");
                var resume = org + ".resume";
                File.WriteAllBytes(org, new byte[] { 1, 2, 3 });
                // Three bytes followed by two must merge into five bytes in that order.
                File.WriteAllBytes(resume, new byte[] { 4, 5 });
                var raised = false;
                var merger = new FileMerger();
                merger.FilesMerged += delegate (object sender, EventArgs e) { raised = true; };

                merger.MergeFiles(org, resume);

                Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(org));
                Assert.False(File.Exists(resume));
                Assert.True(raised);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ErrorDownloaded_KeepsACancelledDownloadQueuedAndDropsAFailedOne()
        {
            var paused = new ProductContainer { Downloading = true };
            // Although error is true, cancellation wins: Downloading stays true, Pause is set and
            // the error flag is cleared.
            paused.ErrorDownloaded(error: true, cancelled: true);
            Assert.True(paused.Downloading);
            Assert.True(paused.Pause);
            Assert.False(paused.DownLoadError);

            var failed = new ProductContainer { Downloading = true };
            // Not cancelled, so the download is finished and the error is kept.
            failed.ErrorDownloaded(error: true, cancelled: false);
            Assert.False(failed.Downloading);
            Assert.True(failed.DownLoadError);
        }

        [Fact]
        public void GetFileSize_ReadsTheHeadAnswerAndGivesZeroForAMissingFile()
        {
            // The path key needs its leading slash because LocalServer matches Url.AbsolutePath.
            var files = new Dictionary<string, byte[]> { { "/X.msi", new byte[12345] } };
            using (var server = new LocalServer(files))
            {
                Assert.Equal(12345, WebClientEx.GetFileSize(server.BaseUrl + "X.msi"));
                // The server answers 404 for an unknown path, and GetFileSize gives 0 for it.
                Assert.Equal(0, WebClientEx.GetFileSize(server.BaseUrl + "Missing.msi"));
            }
        }
    }
}
