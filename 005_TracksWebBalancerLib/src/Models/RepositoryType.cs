/*
 * Names a kind of repository together with a Strategy string, both up to 50 characters. Its
 * versions and client limits point back to it, and a type that still has versions cannot be
 * deleted.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Tracks.Web.Balancer.Lib.Models
{
    public class RepositoryType
    {

        [Required]
        public int RepositoryTypeId { get; set; }

        [StringLength(50), Required(AllowEmptyStrings = false)]
        public string Name { get; set; }

        [StringLength(50), Required(AllowEmptyStrings = false)]
        public string Strategy { get; set; }

        [InverseProperty("RepositoryType")]
        public List<RepositoryVersion> RepositoyVersions { get; set; }

        [InverseProperty("RepositoryType")]
        public List<ClientRepoTypeLimit> ClientRepoTypeLimits { get; set; }
    }
}
