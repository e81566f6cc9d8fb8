/*
 * A Count beside a list of deleted records; nothing ties the two.
 */
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class DeletedRecordCollection
    {
        public int Count { get; set; }
        public List<DeletedRecord> DeletedRecords { get; set; }
    }
}
