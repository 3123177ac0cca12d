/*
 * Entity mapped to the orders table, one row per order, keyed by the guid string. Column
 * attributes set the stored names, and Required marks number, sum, creation time and delivery as
 * not-null. Created and Updated map to the createtmst and updatetmst timestamp columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Resto.Front.Api.qualaTec.db.domain
{
    [Table("orders")]
    public class Bill
    {
        [Key]
        [Column("guid")]
        public String Guid { get; set; }

        [Column("number")]
        [Required]
        public Int32 Number { get; set; }

        [Column("rootGuid")]
        public String RootGuid { get; set; }

        [Column("sum")]
        [Required]
        public decimal Sum { get; set; }

        [Column("state")]
        public String State { get; set; }

        [Column("createtmst")]
        [Required]
        public DateTime Created { get; set; }

        [Column("updatetmst")]
        public DateTime Updated { get; set; }

        [Column("waiter")]
        public String Waiter { get; set; }

        [Column("delivery")]
        [Required]
        public Boolean Delivery { get; set; }
    }
}
