/*
 * Stores a repository's value for one ConfigItem, up to 512 characters and never empty. Values are
 * deleted with their repository, and the link to ConfigItem follows EF conventions.
 */
using System.ComponentModel.DataAnnotations;

namespace Tracks.Web.Balancer.Lib.Models
{
    public class ConfigValue
    {
        [Required]
        public int ConfigValueId { get; set; }
        
        [Required]
        public int ConfigItemId { get; set; }
        public ConfigItem ConfigItem { get; set; }

        [Required]
        public int RepositoryId { get; set; }
        public Repository Repository { get; set; }

        [StringLength(512), Required(AllowEmptyStrings = false)]
        public string Value { get; set; }
    }
}
