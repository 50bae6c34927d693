/*
 * A uniquely named repository that belongs to one project and uses one repository version. That
 * version supplies the JobExecutableId copied into every job the strategy creates for the
 * repository.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Tracks.Web.Balancer.Lib.Models
{
    public class Repository
    {
        
        [Required]
        public int RepositoryId { get; set; }

       
        [Required]
        public int RepositoryVersionId { get; set; }
        public RepositoryVersion RepositoryVersion { get; set; }


        [StringLength(50), Required(AllowEmptyStrings = false)]
        public string Name { get; set; }

        [Required]
        public int IntervalStep { get; set; }

        /// <summary>
        /// JobExeStrategyByDay uses this as the width of each job's interval. For example, 40
        /// yields 0–40, 40–80 and 80–100.
        /// </summary>
        [Required]
        public int MaxIntervalSize { get; set; }

        [Required]
        public int ProjectId { get; set; }
        public Project Project{ get; set; }

        [InverseProperty("Repository")]
        public List<ConfigValue> ConfigValues{ get; set; }

        [InverseProperty("Repository")]
        public List<JobExecution> JobExecutions { get; set; }

    }
}
