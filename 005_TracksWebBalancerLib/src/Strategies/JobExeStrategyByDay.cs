/*
 * Splits a repository's work for one day into JobExecution ranges on a scale from 0 to 100.
 * CreateJobExeForDay covers the scale in slices of the repository's MaxIntervalSize.
 * CreateExtraJobExeForDay appends one more slice after the highest IntervalTo already recorded,
 * and SplitJobExe cuts a stored execution in two at a given point. The two create methods only
 * build objects and need Repository.RepositoryVersion loaded, plus JobExecutions for the extra
 * slice; saving their results is left to the caller, while SplitJobExe writes through the context
 * inside its own transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tracks.Web.Balancer.Lib.Models;

namespace Tracks.Web.Balancer.Lib.Strategies
{
    public class JobExeStrategyByDay
    {
        public List<JobExecution> CreateJobExeForDay(Repository repository, DateTime date)
        {
            var JobExeList = new List<JobExecution>();
            long intervalFrom = 0;
            // Each pass emits one slice that starts at intervalFrom. With MaxIntervalSize 30 the
            // slices are 0–30, 30–60, 60–90 and 90–100, because 90+30 is not below 101 and so is
            // clamped to 100.
            while (intervalFrom < 100)
            {
                var item = new JobExecution();
                item.ForDate = date;
                item.RepositoryId = repository.RepositoryId;
                item.JobExecutableId = repository.RepositoryVersion.JobExecutableId;
                item.IntervalFrom = intervalFrom;
                // The bound is 101 so that a slice ending exactly at 100 keeps its computed end.
                // With size 25 this gives four equal slices, and the loop stops at 100.
                if (intervalFrom + repository.MaxIntervalSize < 101)
                {
                    item.IntervalTo = intervalFrom + repository.MaxIntervalSize;
                }
                else
                {
                    item.IntervalTo = 100;
                }
                intervalFrom = intervalFrom + repository.MaxIntervalSize;
                JobExeList.Add(item);
            }
            return JobExeList;
        }

        public JobExecution CreateExtraJobExeForDay(Repository repository, DateTime date)
        {
            JobExecution newJob = new JobExecution();
            long maxIntervalUsed = 0;
            // Scans every execution of the repository, whatever its ForDate, for the highest
            // IntervalTo. With no executions the new slice starts at 0.
            foreach (var job in repository.JobExecutions)
            {
                if (job.IntervalTo > maxIntervalUsed)
                {
                    maxIntervalUsed = job.IntervalTo;
                }
            }
            newJob.ForDate = date;
            newJob.RepositoryId = repository.RepositoryId;
            newJob.JobExecutableId = repository.RepositoryVersion.JobExecutableId;
            newJob.IntervalFrom = maxIntervalUsed;
            // The end is not clamped to 100. With a highest end of 100 and MaxIntervalSize 30, the
            // new job covers 100–130.
            newJob.IntervalTo = maxIntervalUsed + repository.MaxIntervalSize;
            return newJob;
        }

        public void SplitJobExe(int oldJobExeId, int done, BalancerDbContext balancerDbContext)
        {
            using (var transaction = balancerDbContext.Database.BeginTransaction())
            {
                try
                {
                    var oldJobExe = balancerDbContext.JobExecution.SingleOrDefault(c => c.JobExecutionId == oldJobExeId);
                    var newJobExe = new JobExecution();
                    newJobExe.ForDate = oldJobExe.ForDate;
                    newJobExe.RepositoryId = oldJobExe.RepositoryId;
                    newJobExe.JobExecutableId = oldJobExe.JobExecutableId;
                    // The old execution keeps IntervalFrom to done, and the new one takes done to
                    // the old end. For example, 30–60 split at 45 gives 30–45 and 45–60. ClientId,
                    // StartedAt and FinishedAt are not copied, so the new execution starts without
                    // a client.
                    newJobExe.IntervalFrom = done;
                    newJobExe.IntervalTo = oldJobExe.IntervalTo;
                    oldJobExe.IntervalTo = done;
                    balancerDbContext.JobExecution.Add(newJobExe);
                    // A single SaveChanges writes both the changed end of the tracked old row and
                    // the new row, so the commit applies both together.
                    balancerDbContext.SaveChanges();
                    transaction.Commit();
                    return ;
                }
                catch (Exception)
                {
                    // Any failure, including an id that is not found, rolls back and is thrown
                    // on to the caller.
                    transaction.Rollback();
                    throw;
                }
            }


        }
    }
}
