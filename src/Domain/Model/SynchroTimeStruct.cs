/*
 * Holds the timing parts of one section synchronization and derives its longest wait. The prompt,
 * item-prompt, item and extra times are summed, and SynchroTime takes the larger of that sum and
 * MinDuration, so MinDuration acts as a floor. All fields start at 0 and the name list starts
 * empty, so an untouched instance yields 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALLAREN.Core.Domain.Model
{
    /// <summary>
    /// 小节同步时间控制
    /// </summary>
    public class SynchroTimeStruct
    {
        /// <summary>
        /// Backing fields for the properties below; each setter stores the value unchecked,
        /// including negatives.
        /// </summary>
        private string _sectionName = string.Empty;
        /// <summary>
        /// Exposed as ItemNameList; its setter accepts null, replacing the initial empty list.
        /// </summary>
        private List<string> _questionNameList = new List<string>();
        private int _promptTime = 0;
        private int _itemPromptTime = 0;
        /// <summary>
        /// Backs ItemsTime despite the question-oriented name.
        /// </summary>
        private int _questionsTime = 0;
        /// <summary>
        /// Floor for SynchroTime: it wins whenever the summed parts come out smaller.
        /// </summary>
        private int _minDuration = 0;
        /// <summary>
        /// 额外时间
        /// </summary>
        private int _exTime = 0;
        /// <summary>
        /// 小节名称
        /// </summary>
        public string SectionName
        {
            get { return _sectionName; }
            set { _sectionName = value; }
        }

        /// <summary>
        /// 题目名称
        /// </summary>
        public List<string> ItemNameList
        {
            get { return _questionNameList; }
            set { _questionNameList = value; }
        }
        /// <summary>
        /// 提示音持续时间
        /// </summary>
        public int PromptTime
        {
            get { return _promptTime; }
            set { _promptTime = value; }
        }
        /// <summary>
        /// 题目提示持续时间
        /// </summary>
        public int ItemPromptTime
        {
            get { return _itemPromptTime; }
            set { _itemPromptTime = value; }
        }
        /// <summary>
        ///  题目持续时间
        /// </summary>
        public int ItemsTime
        {
            get { return _questionsTime; }
            set { _questionsTime = value; }
        }
        /// <summary>
        ///  最小持续时间
        /// </summary>
        public int MinDuration
        {
            get { return _minDuration; }
            set { _minDuration = value; }
        }
        /// <summary>
        ///获取或设置用来等待客户端推送信号的额外时间
        /// </summary>
        public int ExTime
        {
            get { return _exTime; }
            set { _exTime = value; }
        }

        /// <summary>
        /// 获取本次同步过程的最大持续时间
        /// </summary>
        public int SynchroTime
        {
            get
            {
                // Example: prompt 5, item prompt 3, items 60, extra 10 sum to 78; with MinDuration
                // 90 the result is 90, with MinDuration 50 it is 78. The sum is unchecked int
                // arithmetic, so very large parts can wrap negative and let MinDuration win.
                return Math.Max(_minDuration, (_promptTime + _itemPromptTime + _questionsTime + _exTime));
            }

        }

    }

}
