/*
 * Runs the daemon's GetActualDll against the live balancer and checks what it leaves behind: the
 * unpacked Job.dll and version file, the download zip being removed, and the done and
 * actualDllFile fields. Each test adds a new repository version, so earlier runs' folders are not
 * in its way.
 */
using System;
using System.IO;
using Tracks.Web.Balancer.Lib.Models;
using TracksDeamon.SendService;
using Xunit;

namespace Tracks.Tests
{
    /// <summary>
    /// GetActualDll against the running balancer. Run from the test output folder, it keeps the
    /// packages in "JobExecutables\" two folders above it.
    /// </summary>
    [Collection("TracksWeb")]
    public class GetActualDllTests
    {
        private readonly TracksWebFixture web;

        public GetActualDllTests(TracksWebFixture web)
        {
            this.web = web;
        }

        [Fact]
        public void AFirstRunDownloadsAndUnpacksThePackageAndASecondRunFindsIt()
        {
            RepositoryVersion version = web.AddRepositoryVersion();
            string package = web.AddPackage(version);
            string versionFile = version.JobExecutable.JobExecutableVersion + ".vers";
            // The package is expected to unpack into a folder named after the repository type.
            string unpacked = Path.Combine(new DirectoryInfo(Directory.GetCurrentDirectory()).Parent.Parent.FullName, "JobExecutables\\", version.RepositoryType.Name);

            var first = new GetActualDll(version.RepositoryType.Name, versionFile, web.BaseUrl);

            Assert.True(first.done);
            Assert.True(File.Exists(Path.Combine(unpacked, "Job.dll")));
            Assert.True(File.Exists(Path.Combine(unpacked, versionFile)));
            // The downloaded zip is kept beside that folder and is removed once it has been
            // unpacked.
            Assert.False(File.Exists(unpacked + ".zip"));

            // With the server's package deleted, the second run can succeed only by finding the
            // version file already unpacked on disk.
            File.Delete(package);
            var second = new GetActualDll(version.RepositoryType.Name, versionFile, web.BaseUrl);

            Assert.True(second.done);
            Assert.Equal(Path.Combine(unpacked, "Job.dll"), second.actualDllFile);
        }

        [Fact]
        public void APartialZipFromAFailedDownloadIsReplacedAndACorruptPackageLeavesDoneFalse()
        {
            RepositoryVersion version = web.AddRepositoryVersion();
            web.AddPackage(version);
            RepositoryVersion broken = web.AddRepositoryVersion();
            File.WriteAllText(web.AddPackage(broken), "not a zip");
            string unpacked = Path.Combine(new DirectoryInfo(Directory.GetCurrentDirectory()).Parent.Parent.FullName, "JobExecutables\\", version.RepositoryType.Name);
            Directory.CreateDirectory(unpacked);
            // This stands for a leftover zip from an interrupted download. The run has to replace
            // it and still unpack the real package.
            File.WriteAllText(unpacked + ".zip", "partial");

            Assert.True(new GetActualDll(version.RepositoryType.Name, "v.vers", web.BaseUrl).done);
            Assert.True(File.Exists(Path.Combine(unpacked, "Job.dll")));
            // A package that is not a zip fails to unpack, and the run reports this with done
            // false instead of throwing.
            Assert.False(new GetActualDll(broken.RepositoryType.Name, "v.vers", web.BaseUrl).done);
        }

        [Fact]
        public void AnUnknownRepositoryTypeLeavesDoneFalse()
        {
            // The Guid suffix gives a type name that no repository type has. The download finds
            // nothing, done stays false and actualDllFile stays null.
            var getActualDll = new GetActualDll("unknown" + Guid.NewGuid().ToString("N"), "v1.vers", web.BaseUrl);

            Assert.False(getActualDll.done);
            Assert.Null(getActualDll.actualDllFile);
        }
    }
}
