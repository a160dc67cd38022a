/*
 * Section progress record pairing a message index and a section index with a SectionState and the
 * section name.
 */
using System;

namespace RALLAREN.Core.Domain.Model
{
    public class UserSection
    {
        public int MsgIndex { get; set; }

        public int Index { set; get; }

        public SectionState State { set; get; }

        public string SectionName { set; get; }
    }
}
