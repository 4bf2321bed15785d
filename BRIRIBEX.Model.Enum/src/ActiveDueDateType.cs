namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Due date types enumeration.
    /// </summary>
    public enum ActiveDueDateType
    {
        /// <summary>
        /// Concrete date
        /// </summary>
        ConcreteDate = 1,

        /// <summary>
        /// Days count after process is started
        /// </summary>
        DaysCountAfterIssue = 2
    }
}
