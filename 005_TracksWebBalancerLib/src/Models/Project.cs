/*
 * Groups repositories under a unique name and a required ProjectState. Deleting a project deletes
 * its repositories, and a ProjectState cannot be deleted while projects use it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Tracks.Web.Balancer.Lib.Models
{
    public class Project
    {
        [Required]
        public int ProjectId { get; set; }

        [StringLength(50), Required(AllowEmptyStrings = false)]
        public string Name { get; set; }

        [Required]
        public int ProjectStateId { get; set; }
        public ProjectState ProjectState { get; set; }


        [InverseProperty("Project")]
        public List<Repository> Repositories { get; set; }
    }
}
