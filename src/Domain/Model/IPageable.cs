/*
 * Paging contract with a page size and a page index.
 */
namespace RALLAREN.Core.Domain.Model
{
    public interface IPageable
    {
        int PageSize { get; set; }
        int PageIndex { get; set; }
    }
}
