/*
 * Oral question categories; only ReadChapter has an explicit value (0), so the rest follow as 1
 * and 2.
 */
namespace RALLAREN.Core.Domain.Model
{
    public enum OralCategory
    {
        ReadChapter=0,
        SimpleExpression,
        Topic
    }
}
