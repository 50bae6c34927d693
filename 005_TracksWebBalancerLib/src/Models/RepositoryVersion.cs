/*
 * Ties a uniquely named version to a repository type and to the JobExecutable that repositories on
 * this version run. Deleting a version deletes its ConfigItems, but the delete is refused while
 * any Repository still uses it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Tracks.Web.Balancer.Lib.Models
{
    public class RepositoryVersion
    {
        [Required]
        public int RepositoryVersionId { get; set; }

        
        [StringLength(50), Required(AllowEmptyStrings = false)]
        public string Name { get; set; }


        [Required]
        public int RepositoryTypeId { get; set; }
        public RepositoryType RepositoryType { get; set; }


        /// <summary>
        /// Copied into each JobExecution that the strategy creates for a repository on this
        /// version.
        /// </summary>
        [Required]
        public int JobExecutableId { get; set; }
        public JobExecutable JobExecutable { get; set; }


        [InverseProperty("RepositoryVersion")]
        public List<ConfigItem> ConfigItems { get; set; }


        [InverseProperty("RepositoryVersion")]
        public List<Repository> Repositories { get; set; }

    }
}
