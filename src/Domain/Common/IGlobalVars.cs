/*
 * Contract exposing the application's directory set through a single read-only property.
 */
namespace RALLAREN.Core.Domain.Common
{
    public interface IGlobalVars
    {
        AppDirectory AppDirs { get; }
    }
}
