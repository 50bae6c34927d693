/*
 * One unit of work for a repository on a given ForDate, covering the range from IntervalFrom to
 * IntervalTo that JobExeStrategyByDay computes, together with the executable it runs.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Tracks.Web.Balancer.Lib.Models
{
    public class JobExecution
    {
        [Required]
        public int JobExecutionId { get; set; }

        [Required]
        public int RepositoryId { get; set; }
        public Repository Repository { get; set; }

        /// <summary>
        /// Nullable, so an execution can exist without a client, and JobExeStrategyByDay never sets
        /// it.
        /// </summary>
        public int? ClientId { get; set; }
        public Client Client { get; set; }

        [Required]
        public int JobExecutableId { get; set; }
        public JobExecutable JobExecutable { get; set; }

        [Required]
        public long IntervalFrom { get; set; }

        [Required]
        public long IntervalTo { get; set; }

        /// <summary>
        /// Nullable so that an execution can be stored before it has started or finished. None of
        /// the strategy methods set these two times.
        /// </summary>
        public DateTime? StartedAt{ get; set; }

        public DateTime? FinishedAt { get; set; }

        [Required]
        public DateTime ForDate { get; set; }


    }
}
