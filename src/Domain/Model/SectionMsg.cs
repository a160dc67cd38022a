/*
 * Message carrying a section's key, index, name and integer state.
 */
namespace RALLAREN.Core.Domain.Model
{
    public class SectionMsg
    {
        public string key { get; set; }

        public int index { set; get; }

        public string name { set; get; }

        public int state { set; get; }
    }
}
