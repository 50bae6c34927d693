/*
 * Holds one client row with a required name of up to 50 characters, its last IP of up to 20
 * characters and its last activity time. It also lists the job executions, crash reports and
 * repository-type limits that reference it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Tracks.Web.Balancer.Lib.Models
{
    public class Client
    {
        [Required]
        public int ClientId { get; set; }
        [StringLength(50), Required(AllowEmptyStrings = false)]
        public string Name { get; set; }
        [StringLength(20)]
        public string LastIP { get; set; }
        public DateTime LastActive { get; set; }

        /// <summary>
        /// InverseProperty pairs each list with the Client navigation on the other entity, so EF
        /// builds one relationship per pair rather than two.
        /// </summary>
        [InverseProperty("Client")]
        public List<JobExecution> JobExecutions { get; set; }

        [InverseProperty("Client")]
        public List<ClientCrash> ClientCrash { get; set; }

        [InverseProperty("Client")]
        public List<ClientRepoTypeLimit> ClientRepoTypeLimits { get; set; }
    }
}
