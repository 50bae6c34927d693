/*
 * Links a client to a repository type with a required LimitUntil time. Both foreign keys are
 * required, and both relationships follow EF Core conventions because the context does not
 * configure them.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Tracks.Web.Balancer.Lib.Models
{
    public class ClientRepoTypeLimit
    {
        [Required]
        public int ClientRepoTypeLimitId { get; set; }

        [Required]
        public int ClientId { get; set; }
        public Client Client { get; set; }

        [Required]
        public int RepositoryTypeId { get; set; }
        public RepositoryType RepositoryType { get; set; }

        [Required]
        public DateTime LimitUntil { get; set; }
    }
}
