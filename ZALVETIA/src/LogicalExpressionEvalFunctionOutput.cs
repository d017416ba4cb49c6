/// <summary>
/// Pairs a boolean result with an error flag, so a false result and a failure stay distinct.
/// </summary>
public struct LogicalExpressionEvalFunctionOutput
{
    public bool retValue;
    public bool wasError;
}
