namespace ZALVETIA.MRBPhysics
{
    /// <summary>
    /// SolveNaiveOnce solves every brick once in sorted order; SolveIteratively repeats the solve
    /// each physics step until the connection estimates agree.
    /// </summary>
    public enum ForceSolveAlgorithm
    {
        SolveNaiveOnce,
        SolveIteratively
    }
}
