/*
 * Records one crash of a client: where its log is stored, the log's name and when the crash
 * happened. These rows are deleted with the client, and LogName must be unique across all crashes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Tracks.Web.Balancer.Lib.Models
{
    public class ClientCrash
    {
        [Required]
        public int ClientCrashId { get; set; }

        [Required]
        public int ClientId { get; set; }
        public Client Client { get; set; }

        [StringLength(500), Required(AllowEmptyStrings = false)]
        public string LogPath { get; set; }

        [StringLength(50), Required(AllowEmptyStrings = false)]
        public string LogName { get; set; }


        [Required]
        public DateTime Date { get; set; }
    }
}
