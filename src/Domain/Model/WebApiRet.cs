/*
 * Generic web API response envelope: success flag, message, display flag and a list of typed data
 * items.
 */
using System.Collections.Generic;

namespace RALLAREN.Core.Domain.Model
{
    public class WebApiRet<T>
    {
        public bool defaultShow { get; set; }
        public bool success { get; set; }
        public string msg { get; set; }
        public List<T> data { get; set; }
    }
}
