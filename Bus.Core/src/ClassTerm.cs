using System;

namespace Bus.Core
{
    /// <summary>
    /// 班级的学期（上课对象）
    /// </summary>
    public class ClassTerm
    {
        /// <summary>
        /// 学期ID
        /// </summary>
        public int ID { get; private set; }
        /// <summary>
        /// 学期开始日期
        /// </summary>
        public DateTime StartDate { get; private set; }

        internal ClassTerm(int id, DateTime startDate)
        {
            ID = id;
            StartDate = startDate;
        }
    }
}
