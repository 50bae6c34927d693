/*
 * Names a data type for config items as a string of up to 50 characters. ConfigItems lists every
 * item of this type, and the type cannot be deleted while any remain.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Tracks.Web.Balancer.Lib.Models
{
    public class ConfigItemType
    {
        [Required]
        public int ConfigItemTypeId { get; set; }

        [StringLength(50), Required(AllowEmptyStrings = false)]
        public string DataType { get; set; }

        [InverseProperty("ConfigItemType")]
        public List<ConfigItem> ConfigItems { get; set; }
    }
}
