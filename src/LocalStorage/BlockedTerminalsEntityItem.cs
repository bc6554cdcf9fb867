/*
 * Maps one BlockedTerminals table row for LINQ to SQL, keyed only by the terminal Guid; the empty
 * constructor lets the mapper materialize rows.
 */
using System;
using System.Data.Linq.Mapping;

namespace Brarovo.Front.Api.BoiteNoire.LocalStorage
{
    [Table(Name ="BlockedTerminals")]
    class BlockedTerminalsEntityItem
    {
        public BlockedTerminalsEntityItem() { }

        public BlockedTerminalsEntityItem(Guid terminalId)
        {
            TerminalId = terminalId;
        }

        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public Guid TerminalId { get; set; }
    }
}
