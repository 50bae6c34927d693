/*
 * Defines a named setting of one repository version, with its data type and an optional default
 * value of up to 50 characters. Items are deleted with their version, and a ConfigItemType still
 * in use by an item cannot be deleted.
 */
using System.ComponentModel.DataAnnotations;

namespace Tracks.Web.Balancer.Lib.Models
{
    public class ConfigItem
    {
        [Required]
        public int ConfigItemId { get; set; }
        
        [Required]
        public int ConfigItemTypeId { get; set; }
        public ConfigItemType ConfigItemType { get; set; }

        [Required]
        public int RepositoryVersionId { get; set; }
        public RepositoryVersion RepositoryVersion { get; set; }

        [StringLength(50)]
        public string DefaultValue { get; set; }

        [StringLength(50), Required(AllowEmptyStrings = false)]
        public string Name { get; set; }
    }
}
