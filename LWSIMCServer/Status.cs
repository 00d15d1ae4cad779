namespace LWSIMCServer
{
    /// <summary>
    /// The analysis statuses (ASSIGNEDANALYSIS.STATUS, ANALYSIS.ASTATUS) the engines test for. Both
    /// are unfinished statuses, below Pending (0): an analysis in Check keeps its result through a
    /// recalculation, and only analyses above Review have their results checked against limits.
    /// </summary>
    public enum Status
    {
        Check = -2,
        Review = -1
    }

    /// <summary>
    /// The violation type a result has when no limit is violated.
    /// </summary>
    public enum SpecCheckType
    {
        NONE = 0
    }
}
