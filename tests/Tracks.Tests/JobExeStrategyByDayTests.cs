/*
 * Checks that JobExeStrategyByDay cuts one day's range, 0 to 100, into job executions no longer
 * than MaxIntervalSize. Each of them must carry the repository id, the version's job executable
 * and the day.
 */
using System;
using System.Linq;
using Tracks.Web.Balancer.Lib.Models;
using Tracks.Web.Balancer.Lib.Strategies;
using Xunit;

namespace Tracks.Tests
{
    public class JobExeStrategyByDayTests
    {
        [Fact]
        public void CreateJobExeForDaySplitsZeroToHundredByMaxIntervalSize()
        {
            var repository = new Repository
            {
                RepositoryId = 7,
                MaxIntervalSize = 30,
                RepositoryVersion = new RepositoryVersion { JobExecutableId = 3 }
            };
            var day = new DateTime(2010, 1, 2);

            var jobExecutions = new JobExeStrategyByDay().CreateJobExeForDay(repository, day);

            Assert.Equal(new long[] { 0, 30, 60, 90 }, jobExecutions.Select(j => j.IntervalFrom));
            // With a size of 30, the last piece is the remainder, [90, 100).
            Assert.Equal(new long[] { 30, 60, 90, 100 }, jobExecutions.Select(j => j.IntervalTo));
            Assert.All(jobExecutions, j => Assert.True(j.RepositoryId == 7 && j.JobExecutableId == 3 && j.ForDate == day));
        }
    }
}
