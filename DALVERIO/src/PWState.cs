/*
 * Workflow state record; iPrevious and iNext hold linked state ids, with 0 meaning none.
 */
namespace DALVERIO
{
    public class PWState
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int iPrevious { get; set; }
        public int iNext { get; set; }
    }
}
