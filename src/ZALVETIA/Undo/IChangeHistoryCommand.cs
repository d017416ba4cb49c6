namespace ZALVETIA.Undo
{
    /// <summary>
    /// Perform returns the command that reverses it, or null to cancel. A canceled command is not
    /// recorded.
    /// </summary>
    public interface IChangeHistoryCommand
    {
        /// <summary>
        /// Set by ChangeHistory; commands sharing a value undo and redo as one step.
        /// </summary>
        int GroupIndex { get; set; }

        // Perform the action, returning a command that undoes the action
        IChangeHistoryCommand Perform();
    }
}
