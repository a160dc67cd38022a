/*
 * Section lifecycle states, numbered from 1.
 */
namespace RALLAREN.Core.Domain.Model
{
    public enum SectionState
    {
        BEGIN = 1,
        END = 2,
        EXCEPTION = 3
    }
}
