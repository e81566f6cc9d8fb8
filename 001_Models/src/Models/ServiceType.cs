namespace lorraTix.Models
{
    /// <summary>
    /// Holds a service type's id, description, an IsExpense flag and record version; plain
    /// properties with no logic.
    /// </summary>
    public class ServiceType
    {
        public int ServiceTypeID { get; set; }
        public string ServiceTypeDesc { get; set; }
        public bool IsExpense { get; set; }
        public int RecordVersion { get; set; }
    }
}
