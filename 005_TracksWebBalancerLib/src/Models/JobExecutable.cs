/*
 * Describes an executable by its path and version string, with optional instructions of up to 500
 * characters. Executables form a tree through AncestorId: a null AncestorId marks a root, and
 * Descendants lists the executables that name this one as their ancestor.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Tracks.Web.Balancer.Lib.Models
{
    public class JobExecutable
    {
        [Required]
        public int JobExecutableId { get; set; }
        
        [StringLength(500), Required(AllowEmptyStrings = false)]
        public string JobExecutablePath { get; set; }

        [StringLength(50), Required(AllowEmptyStrings = false)]
        public string JobExecutableVersion { get; set; }


        /// <summary>
        /// Nullable, so EF treats this link as optional. An executable that still has descendants
        /// cannot be deleted.
        /// </summary>
        public int? AncestorId { get; set; }
        public JobExecutable Ancestor { get; set; }


        [StringLength(500)]
        public string Instructions { get; set; }


        [InverseProperty("Ancestor")]
        public List<JobExecutable> Descendants { get; set; }

        [InverseProperty("JobExecutable")]
        public List<RepositoryVersion> RepositoryVersions { get; set; }
    }
}
