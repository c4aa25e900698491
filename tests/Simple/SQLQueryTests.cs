/*
 * Parses a SQL text with SQLQuery and checks its parameter list and how values are set. @a and @A
 * count as one parameter and the first spelling is kept. The @@ inside a quoted literal is not a
 * parameter. That leaves exactly @a and @B.
 */
using System.Collections.Generic;
using System.Linq;
using Simple.DB;
using Xunit;

namespace Tests.Simple
{
    /// <summary>S4：SQLQuery 解析参数，按位置和按名称赋值，类型与 Message。</summary>
    public class SQLQueryTests
    {
        [Fact]
        public void ParametersByPositionAndByName()
        {
            var q = new SQLQuery("SELECT * FROM t WHERE a=@a AND b=@B OR c=@A AND d='x@@y'");
            Assert.Equal(new[] { "@a", "@B" }, q.Parameters.ConvertAll(p => p.Name).ToArray());
            // 比较器把只差大小写的参数名视为同一个
            Assert.Equal(2, q.Parameters.Concat(new[] { new SQLQuery.Parameter("@A") }).Distinct(new SQLQuery.SqlParComparer()).Count());

            // Positional values fill parameters in order from the first, so @a gets 1 and @B gets
            // two. SetParType takes a comma list in the same order.
            q.SetParmValue(1, "two");
            q.SetParType("int,nvarchar");
            Assert.Equal(1, q.Parameters[0].Value);
            Assert.Equal("nvarchar", q.Parameters[1].Type);
            Assert.Contains("@B: two;", q.Message());

            // Dictionary keys match parameter names regardless of case. A null value shows as
            // empty in Message.
            q.SetParmValue(new Dictionary<string, object> { { "@A", 5 }, { "@b", null } });
            Assert.Equal(5, q.Parameters[0].Value);
            Assert.Contains("@B: ;", q.Message());

            // A dictionary that supplies @a but no key for @B throws.
            Assert.Throws<System.Exception>(() => q.SetParmValue(new Dictionary<string, object> { { "@a", 1 } }));
        }
    }
}
