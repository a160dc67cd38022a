namespace RALLAREN.Core.Domain.Common
{
    /// <summary>
    /// for the macv file execution
    /// </summary>
    public enum Notice4ExternalExe
    {
        /// <summary>
        /// Members start one above the 40001 base in Notice4App.
        /// </summary>
        Reset = 40002,

        RunShell = 40003
    }
}
