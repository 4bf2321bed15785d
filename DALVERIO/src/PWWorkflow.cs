/*
 * Workflow record with name, id and description, as listed or created.
 */
namespace DALVERIO
{
    public class PWWorkflow
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public string Description { get; set; }
    }
}
