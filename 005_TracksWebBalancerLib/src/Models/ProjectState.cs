/*
 * Names a state a project can be in. Projects lists the projects in this state, and the state
 * cannot be deleted while any remain.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Tracks.Web.Balancer.Lib.Models
{
    public class ProjectState
    {
        [Required]
        public int ProjectStateId { get; set; }


        [StringLength(50), Required(AllowEmptyStrings = false)]
        public string Name { get; set; }

        [InverseProperty("ProjectState")]
        public List<Project>Projects{ get; set; }
    }
}
