namespace ESFramework.SL.Core
{
    /// <summary>
    /// Callback with no argument, used for the connection events.
    /// </summary>
    public delegate void CbGeneric();

    /// <summary>
    /// Callback with one argument.
    /// </summary>
    public delegate void CbGeneric<T>(T obj);
}
