/*
 * Organization entry as returned by the web API; the field names mirror that API's lowercase keys.
 * Only parent_id is nullable.
 */
namespace RALLAREN.Core.Domain.Model
{
    // Web Api策略机构对象
    public class WebApiOrgnization
    {
        public string org_code { get; set; }

        public int org_id { get; set; }

        public string org_name { get; set; }

        public int org_type { get; set; }

        public int? parent_id { get; set; }
    }
}
