/*
 * Runs SQL against SQL Server over one shared SqlConnection and returns the results in several
 * shapes: affected-row counts, new identity values, single values, single rows, one column, flat
 * row lists, XML, DataSets, stored-procedure outputs, or items added to web list controls. Most
 * public methods open the connection if it isn't open, build a command on it, and in finally
 * dispose the command and close the connection unless KeepConnection is set. SQLQuery overloads
 * pass their Parameters through setPar, while string overloads run the text as given. Errors are
 * rethrown as a plain Exception carrying the SQL text and the inner exception's text, except
 * GetDataSet, which returns null. GetDataTable, GetDataRow and GetDataScalar each narrow the
 * result of the method before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Linq;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace Simple.DB
{
    public class SQLer : IDisposable
    {
        /// <summary>
        /// False unless the caller sets it, in which case each method closes MyConn when done. When
        /// true the connection stays open across calls, except that GetDataSet always closes it,
        /// and GetField, GetArray and ExeStoreProc close it when their CloseConnection reader is
        /// disposed.
        /// </summary>
        public bool KeepConnection
        {
            get;
            set;
        }

        /// <summary>
        /// One connection shared by every call on this instance; Dispose sets it to null, so the
        /// instance can't be reused afterwards.
        /// </summary>
        private System.Data.SqlClient.SqlConnection MyConn;


        /// <summary>
        /// The connection is only created here; the first query opens it.
        /// </summary>
        public SQLer(string connString)
        {
            this.MyConn = new System.Data.SqlClient.SqlConnection(connString);
        }

        /// <summary>
        /// Same as above, but with the application's default main connection string.
        /// </summary>
        public SQLer()
        {
            this.MyConn = new System.Data.SqlClient.SqlConnection(Simple.Config.AppConfig.DefaultMainConnString);
        }


        //执行sql,bool
        public int ExeSql(SQLQuery query)
        {
            // Reopens only when the state is not Open, so with KeepConnection a chain of calls
            // reuses one open connection.
            if (MyConn.State != ConnectionState.Open)
            {
                MyConn.Open();
            }
            // A transaction around one command lets a multi-statement batch commit or roll back as
            // a unit.
            SqlTransaction Trans = MyConn.BeginTransaction();
            SqlCommand Comm = MyConn.CreateCommand();
            try
            {
                int sqlresult = -1;
                Comm.CommandText = query.SQLString;
                // Parameters are added before the command runs; a bad Type name in them is caught
                // below and rolls back the transaction.
                setPar(Comm, query.Parameters);

                Comm.Transaction = Trans;

                // ExecuteNonQuery gives the rows affected by INSERT, UPDATE and DELETE, and -1 for
                // other statement kinds.
                sqlresult = Comm.ExecuteNonQuery();
                Trans.Commit();

                return sqlresult;
            }
            catch (Exception ex)
            {
                // Rollback runs before the rethrow, so a failed batch leaves no partial changes;
                // the new message holds query.Message() and the full inner exception text.
                Trans.Rollback();
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "ExeSql异常:\r\n{0};\r\n错误信息:{1};", query.Message(), ex.ToString()));
            }
            finally
            {
                // Cleanup order is transaction, command, then connection, and it runs on success
                // and failure alike.
                Trans.Dispose();
                Comm.Dispose();
                if (!this.KeepConnection)
                {
                    MyConn.Close();
                }
            }
        }

        //执行sql,bool
        public int ExeSql(string sqlStr)
        {
            // Same flow as the SQLQuery overload, but with no parameters, so every value must
            // already be part of sqlStr.
            if (MyConn.State != ConnectionState.Open)
            {
                MyConn.Open();
            }
            SqlTransaction Trans = MyConn.BeginTransaction();
            SqlCommand Comm = MyConn.CreateCommand();
            try
            {
                int sqlresult = -1;
                Comm.CommandText = sqlStr;

                Comm.Transaction = Trans;

                sqlresult = Comm.ExecuteNonQuery();
                Trans.Commit();

                return sqlresult;
            }
            catch (Exception ex)
            {
                Trans.Rollback();
                // The raw SQL text goes into the error message in place of query.Message().
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "ExeSql异常:\r\n{0};\r\n错误信息:{1};", sqlStr, ex.ToString()));
            }
            finally
            {
                Trans.Dispose();
                Comm.Dispose();
                if (!this.KeepConnection)
                {
                    MyConn.Close();
                }
            }
        }

        //执行sql,out
        public int ExeSqlOut(SQLQuery query)
        {
            if (MyConn.State != ConnectionState.Open)
            {
                MyConn.Open();
            }
            SqlTransaction Trans = MyConn.BeginTransaction();
            SqlCommand Comm = MyConn.CreateCommand();
            try
            {
                int sqlresult = -1;
                // A second statement in the same batch reads the identity made in this scope; for
                // example "insert into T(a) values(@a)" becomes "insert into T(a) values(@a)
                // select scope_identity()".
                Comm.CommandText = query.SQLString + " select scope_identity()";
                setPar(Comm, query.Parameters);

                Comm.Transaction = Trans;

                // ExecuteScalar returns the first column of the first row of the first result set,
                // so the batch must produce no earlier result set. SCOPE_IDENTITY is numeric,
                // which arrives as decimal before the ToInt32 extension converts it. If no
                // identity was made, the value is DBNull, the cast fails, and the catch rolls
                // back.
                sqlresult = ((decimal)Comm.ExecuteScalar()).ToInt32();
                Trans.Commit();

                return sqlresult;
            }
            catch (Exception ex)
            {
                Trans.Rollback();
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "ExeSqlOut异常:\r\n{0};\r\n错误信息:{1};", query.Message(), ex.ToString()));
            }
            finally
            {
                Trans.Dispose();
                Comm.Dispose();
                if (!this.KeepConnection)
                {
                    MyConn.Close();
                }
            }
        }

        //获取单值
        public object GetScalar(SQLQuery query)
        {
            // No transaction here, because the command only reads.
            if (MyConn.State != ConnectionState.Open)
            {
                MyConn.Open();
            }
            SqlCommand Comm = MyConn.CreateCommand();
            try
            {
                Comm.CommandText = query.SQLString;
                setPar(Comm, query.Parameters);
                // ExecuteScalar gives null when there are no rows and DBNull.Value when the first
                // column holds NULL.
                return Comm.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "GetScalar异常:\r\n{0};\r\n错误信息:{1};", query.Message(), ex.ToString()));
            }
            finally
            {
                Comm.Dispose();
                if (!this.KeepConnection)
                {
                    MyConn.Close();
                }
            }
        }

        //获取单值
        public object GetScalar(string sqlStr)
        {
            if (MyConn.State != ConnectionState.Open)
            {
                MyConn.Open();
            }
            SqlCommand Comm = MyConn.CreateCommand();
            try
            {
                Comm.CommandText = sqlStr;
                return Comm.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "GetScalar异常:\r\n{0};\r\n错误信息:{1};", sqlStr, ex.ToString()));
            }
            finally
            {
                Comm.Dispose();
                if (!this.KeepConnection)
                {
                    MyConn.Close();
                }
            }
        }

        //获取行
        public object[] GetRow(SQLQuery query)
        {
            if (MyConn.State != ConnectionState.Open)
            {
                MyConn.Open();
            }
            SqlCommand Comm = MyConn.CreateCommand();
            try
            {
                Comm.CommandText = query.SQLString;
                setPar(Comm, query.Parameters);

                // SingleRow asks the provider for just one row; any rows after it are not read.
                using (SqlDataReader dr = Comm.ExecuteReader(CommandBehavior.SingleRow))
                {
                    // The field count is known before Read, so the array can be sized even for an
                    // empty result.
                    int count = dr.FieldCount;//一行中字段的数量
                    if (dr.Read())
                    {
                        object[] item = new object[count];
                        for (int i = 0; i < count; i++)
                        {
                            item[i] = dr[i];
                        }
                        // Values keep their provider types, and NULL columns stay as DBNull.Value.
                        return item;
                    }
                    // No row gives null rather than an empty array.
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "GetRow异常:\r\n{0};\r\n错误信息:{1};", query.Message(), ex.ToString()));
            }
            finally
            {
                Comm.Dispose();
                if (!this.KeepConnection)
                {
                    MyConn.Close();
                }
            }
        }

        //获取行
        public object[] GetRow(string sqlStr)
        {
            // Same as the SQLQuery overload without parameters.
            if (MyConn.State != ConnectionState.Open)
            {
                MyConn.Open();
            }
            SqlCommand Comm = MyConn.CreateCommand();
            try
            {
                Comm.CommandText = sqlStr;
                using (SqlDataReader dr = Comm.ExecuteReader(CommandBehavior.SingleRow))
                {
                    int count = dr.FieldCount;//一行中字段的数量
                    if (dr.Read())
                    {
                        object[] item = new object[count];
                        for (int i = 0; i < count; i++)
                        {
                            item[i] = dr[i];
                        }
                        return item;
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "GetRow异常:\r\n{0};\r\n错误信息:{1};", sqlStr, ex.ToString()));
            }
            finally
            {
                Comm.Dispose();
                if (!this.KeepConnection)
                {
                    MyConn.Close();
                }
            }
        }

        //取字段
        public object[] GetField(SQLQuery query)
        {
            if (MyConn.State != ConnectionState.Open)
            {
                MyConn.Open();
            }
            SqlCommand Comm = MyConn.CreateCommand();
            try
            {
                Comm.CommandText = query.SQLString;
                setPar(Comm, query.Parameters);
                // CloseConnection makes disposing the reader close MyConn, even when
                // KeepConnection is true.
                using (SqlDataReader DR = Comm.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    List<object> values = new List<object>(20);
                    // Reads only the first result set and only column 0 of each row; a query with
                    // no rows gives an empty array.
                    while (DR.Read())
                    {
                        values.Add(DR[0]);
                    }
                    return values.ToArray();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "GetField异常:\r\n{0};\r\n错误信息:{1};", query.Message(), ex.ToString()));
            }
            finally
            {
                Comm.Dispose();
                if (!this.KeepConnection)
                {
                    MyConn.Close();
                }
            }
        }

        //取字段
        public object[] GetField(string sqlStr)
        {
            // Same as the SQLQuery overload without parameters.
            if (MyConn.State != ConnectionState.Open)
            {
                MyConn.Open();
            }
            SqlCommand Comm = MyConn.CreateCommand();
            try
            {
                Comm.CommandText = sqlStr;
                using (SqlDataReader DR = Comm.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    List<object> values = new List<object>(20);
                    while (DR.Read())
                    {
                        values.Add(DR[0]);
                    }
                    return values.ToArray();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "GetField异常:\r\n{0};\r\n错误信息:{1};", sqlStr, ex.ToString()));
            }
            finally
            {
                Comm.Dispose();
                if (!this.KeepConnection)
                {
                    MyConn.Close();
                }
            }
        }

        //取记录集
        public List<object[]> GetArray(SQLQuery query)
        {
            if (MyConn.State != ConnectionState.Open)
            {
                MyConn.Open();
            }
            SqlCommand Comm = MyConn.CreateCommand();
            try
            {
                Comm.CommandText = query.SQLString;
                setPar(Comm, query.Parameters);
                // CloseConnection closes MyConn once the reader is disposed, whatever
                // KeepConnection says.
                using (SqlDataReader dr = Comm.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    List<object[]> rows = new List<object[]>(20);
                    // The do/while over NextResult flattens every result set into one list. For
                    // example, "select 1,2; select 3" gives [[1,2],[3]], so rows can differ in
                    // length. No rows at all gives an empty list, not null.
                    do
                    {
                        while (dr.Read())
                        {
                            // FieldCount is read per row because it changes when the reader moves
                            // to the next result set.
                            int count = dr.FieldCount;//一行中字段的数量
                            object[] item = new object[count];
                            for (int i = 0; i < count; i++)
                            {
                                item[i] = dr[i];
                            }
                            rows.Add(item);
                        }
                    } while (dr.NextResult());
                    return rows;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "GetArray异常:\r\n{0};\r\n错误信息:{1};", query.Message(), ex.ToString()));
            }
            finally
            {
                Comm.Dispose();
                if (!this.KeepConnection)
                {
                    MyConn.Close();
                }
            }
        }

        //取记录集
        public List<object[]> GetArray(string sqlStr)
        {
            // Same as the SQLQuery overload without parameters.
            if (MyConn.State != ConnectionState.Open)
            {
                MyConn.Open();
            }
            SqlCommand Comm = MyConn.CreateCommand();
            try
            {
                Comm.CommandText = sqlStr;
                using (SqlDataReader dr = Comm.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    List<object[]> rows = new List<object[]>(20);
                    do
                    {
                        while (dr.Read())
                        {
                            int count = dr.FieldCount;//一行中字段的数量
                            object[] item = new object[count];
                            for (int i = 0; i < count; i++)
                            {
                                item[i] = dr[i];
                            }
                            rows.Add(item);
                        }
                    } while (dr.NextResult());
                    return rows;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "GetArray异常:\r\n{0};\r\n错误信息:{1};", sqlStr, ex.ToString()));
            }
            finally
            {
                Comm.Dispose();
                if (!this.KeepConnection)
                {
                    MyConn.Close();
                }
            }
        }

        public XElement GetXml(SQLQuery query, params string[] rootname)
        {
            // Only the first rootname is used, "region" when none is given; any extra names are
            // ignored.
            string r = rootname.Length > 0 ? rootname[0] : "region";
            if (MyConn.State != ConnectionState.Open)
            {
                MyConn.Open();
            }
            SqlCommand Comm = MyConn.CreateCommand();
            try
            {
                // FOR XML RAW, ROOT wraps the rows under the named root, with one row element per
                // row and columns as attributes. Quotes in the name are doubled to keep it a
                // literal, so o'k becomes root('o''k'). The query must not already end in a FOR
                // XML clause.
                Comm.CommandText = String.Format(TextEncoder.CurrentCultureInfo, "{0} for xml raw, root('{1}')", query.SQLString, r == null ? r : r.Replace("'", "''"));
                setPar(Comm, query.Parameters);
                using (XmlReader xmlReader = Comm.ExecuteXmlReader())
                {
                    // XElement.Load reads the whole document before the reader and connection are
                    // released.
                    return XElement.Load(xmlReader);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "GetXmlString异常:\r\n{0};\r\n错误信息:{1};", query.Message(), ex.ToString()));
            }
            finally
            {
                Comm.Dispose();
                if (!this.KeepConnection)
                {
                    MyConn.Close();
                }
            }
        }

        //储存过程
        public object[] ExeSqlSaving(string saving, params object[] parvalue)
        {
            if (MyConn.State != ConnectionState.Open)
            {
                MyConn.Open();
            }
            SqlCommand Comm = MyConn.CreateCommand();
            // CommandType is set before DeriveParameters, which needs it to look up the procedure.
            Comm.CommandType = CommandType.StoredProcedure;
            try
            {
                Comm.CommandText = saving;
                // DeriveParameters asks the server for the procedure's parameter list, which costs
                // one extra round trip on the open connection. It fills Comm.Parameters in
                // declaration order, with the return value first.
                SqlCommandBuilder.DeriveParameters(Comm);

                List<string> outNames = new List<string>(30);
                // p counts input parameters only, so parvalue matches the procedure's input
                // parameters in order, with output ones skipped.
                int p = 0;
                foreach (SqlParameter pm in Comm.Parameters)
                {
                    switch (pm.Direction)
                    {
                        case ParameterDirection.Input:
                            // Fewer values than input parameters throws IndexOutOfRangeException,
                            // which is wrapped below; extra values are ignored.
                            pm.Value = parvalue[p];
                            p++;
                            break;
                        case ParameterDirection.InputOutput:
                            // InputOutput parameters get DBNull here and take no caller value.
                            pm.Value = DBNull.Value;
                            outNames.Add(pm.ParameterName);
                            break;
                        case ParameterDirection.Output:
                            pm.Value = DBNull.Value;
                            outNames.Add(pm.ParameterName);
                            break;
                        case ParameterDirection.ReturnValue:
                            outNames.Add(pm.ParameterName);
                            break;
                    }
                }
                Comm.ExecuteNonQuery();
                // Returns one value per non-input parameter in declaration order. For example, a
                // procedure with @a in and @b out gives [return value, @b].
                return outNames.Select(t => Comm.Parameters[t].Value).ToArray();
            }
            catch (Exception ex)
            {
                // A null argument is shown as "null".
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "ExeSqlSaving异常:\r\n存储过程名称:{0};参数:\r\n{1};\r\n错误信息:{2};", saving, String.Join("\r\n", parvalue.Select(t => t == null ? "null" : t.ToString()).ToArray()), ex.ToString()));
            }
            finally
            {
                Comm.Dispose();
                if (!this.KeepConnection)
                {
                    MyConn.Close();
                }
            }
        }

        //获得数据集
        public DataSet GetDataSet(SQLQuery sql)
        {
            // Closes any open connection first, whatever KeepConnection says; SqlDataAdapter.Fill
            // then opens the closed connection itself and closes it again when done.
            if (MyConn.State != ConnectionState.Closed)
            {
                MyConn.Close();
            }
            // The command gets its connection only after the text and parameters are set.
            SqlCommand Comm = new SqlCommand();
            SqlDataAdapter adp = null;
            System.Data.DataSet ds = null;
            try
            {
                Comm.CommandText = sql.SQLString;
                setPar(Comm, sql.Parameters);
                Comm.Connection = MyConn;
                adp = new SqlDataAdapter(Comm);
                ds = new DataSet();
                // Fill loads every result set, one DataTable each.
                adp.Fill(ds);
                return ds;
            }
            catch
            {
                // Any failure, including a bad parameter type, becomes null and the exception is
                // dropped, so callers can't tell an error from a missing result.
                return null;
            }
            finally
            {
                if (adp != null)
                {
                    adp.Dispose();
                }
                if (ds != null)
                {
                    ds.Dispose();
                }
                Comm.Dispose();
                // Closed unconditionally, matching the close at the start.
                MyConn.Close();
            }
        }

        /// <summary>
        /// Returns the first table, or null if the DataSet is null or has no tables; later result
        /// sets are ignored.
        /// </summary>
        public DataTable GetDataTable(SQLQuery sql)
        {
            DataSet ds = this.GetDataSet(sql);
            if (ds == null)
            {
                return null;
            }
            if (ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first row of the first table, or null when GetDataTable gave null or the
        /// table is empty.
        /// </summary>
        public DataRow GetDataRow(SQLQuery sql)
        {
            DataTable dt = this.GetDataTable(sql);
            if (dt == null)
            {
                return null;
            }
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first column of the first row. A NULL column comes back as DBNull.Value,
        /// because the check only catches a CLR null.
        /// </summary>
        public object GetDataScalar(SQLQuery sql)
        {
            DataRow dr = this.GetDataRow(sql);
            if (dr == null)
            {
                return null;
            }
            if (dr[0] == null)
            {
                return null;
            }
            return dr[0];
        }

        //执行存储过程
        public List<object[]> ExeStoreProc(string storename, params object[] pars)
        {
            // The only return follows the try, which rethrows on failure, so a caller gets rows
            // only when the procedure succeeded.
            List<object[]> rows = null;
            if (MyConn.State != ConnectionState.Open)
            {
                MyConn.Open();
            }
            SqlCommand Comm = MyConn.CreateCommand();
            Comm.CommandType = CommandType.StoredProcedure;
            try
            {
                Comm.CommandText = storename;

                // Same parameter discovery and binding as ExeSqlSaving: pars fills input
                // parameters in order, and the others are collected by name.
                SqlCommandBuilder.DeriveParameters(Comm);

                List<string> outNames = new List<string>(30);
                int p = 0;
                foreach (SqlParameter pm in Comm.Parameters)
                {
                    switch (pm.Direction)
                    {
                        case ParameterDirection.Input:
                            pm.Value = pars[p];
                            p++;
                            break;
                        case ParameterDirection.InputOutput:
                            pm.Value = DBNull.Value;
                            outNames.Add(pm.ParameterName);
                            break;
                        case ParameterDirection.Output:
                            pm.Value = DBNull.Value;
                            outNames.Add(pm.ParameterName);
                            break;
                        case ParameterDirection.ReturnValue:
                            outNames.Add(pm.ParameterName);
                            break;
                    }
                }

                // Output and return values are read only after this using block, because SQL
                // Server fills them once the reader is closed.
                using (SqlDataReader dr = Comm.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    rows = new List<object[]>(20);
                    do
                    {
                        while (dr.Read())
                        {
                            // Read per row, because result sets can have different column counts.
                            int count = dr.FieldCount;//一行中字段的数量
                            object[] item = new object[count];
                            for (int i = 0; i < count; i++)
                            {
                                item[i] = dr[i];
                            }
                            rows.Add(item);
                        }
                    } while (dr.NextResult());
                }

                if (outNames.Count > 0)
                {
                    // With two or more outputs, their row is always added. With just one, usually
                    // the return value, it is added only when its text isn't "0": a procedure
                    // returning 0 gives just its rows, while one returning 5 gives [5] as row 0.
                    if (outNames.Count > 1 || (outNames.Count == 1 && !Comm.Parameters[outNames[0]].Value.ToString().Equals("0")))
                    {
                        // Inserted at index 0, so callers must treat the first row as output
                        // values whenever it was added.
                        rows.Insert(0, outNames.Select(t => Comm.Parameters[t].Value).ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "ExeStoreProc异常:\r\n存储过程名称:{0};参数:\r\n{1};\r\n错误信息:{2};", storename, String.Join("\r\n", pars.Select(t => t == null ? "null" : t.ToString()).ToArray()), ex.ToString()));
            }
            finally
            {
                Comm.Dispose();
                if (!this.KeepConnection)
                {
                    MyConn.Close();
                }
            }
            return rows;
        }

        public void GetData(ListControl listControl, SQLQuery query)
        {
            if (listControl == null)
            {
                return;
            }
            try
            {
                // Each row needs at least two columns: column 1 becomes the item text and column 0
                // its value. Items are appended to what the control already holds.
                listControl.Items.AddRange(GetArray(query).Select(i => new ListItem(i[1].ToStringOrDefault(), i[0].ToStringOrDefault())).ToArray());
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "GetData异常:\r\n{0};\r\n错误信息:{1};", query.Message(), ex.ToString()));
            }
        }

        public void GetData(HtmlSelect select, SQLQuery query, params int[] turn)
        {
            if (select == null)
            {
                return;
            }

            // turn is optional and gives, in order, the value column, text column and selected
            // column. The defaults are 0, 1 and -1, where -1 means no item is marked selected.
            int valueColumn = turn.Length > 0 ? turn[0] : 0;
            int textColumn = turn.Length > 1 ? turn[1] : 1;
            int selectedColumn = turn.Length > 2 ? turn[2] : -1;

            try
            {
                // An item is selected when its selected column unboxes to an int equal to 1, so
                // that column must hold int; any other type throws and is wrapped below. For
                // example, turn (2,0,3) takes the value from column 2, the text from column 0, and
                // selects rows whose column 3 is 1.
                select.Items.AddRange(GetArray(query).Select(n => new ListItem(n[textColumn].ToStringOrDefault(), n[valueColumn].ToStringOrDefault(), selectedColumn >= 0 && ((int)n[selectedColumn]) == 1)).ToArray());
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(TextEncoder.CurrentCultureInfo, "GetData异常:\r\n{0};\r\n错误信息:{1};", query.Message(), ex.ToString()));
            }
        }

        private void setPar(SqlCommand Comm, List<SQLQuery.Parameter> pars)
        {
            // A null or empty list adds nothing.
            if (pars != null && pars.Count > 0)
            {
                Comm.Parameters.AddRange(pars.ConvertAll(t =>
                {
                    // When a Type name is given, it is parsed case-insensitively into SqlDbType,
                    // so "nvarchar" gives NVarChar. An unknown name makes Enum.Parse throw
                    // ArgumentException, which the calling method wraps.
                    if (!t.Type.IsNullOrEmpty())
                    {
                        return new SqlParameter() { ParameterName = t.Name, SqlValue = t.Value, SqlDbType = (SqlDbType)Enum.Parse(typeof(SqlDbType), t.Type, true) };
                    }
                    else
                    {
                        // Without a Type, the provider infers the SQL type from the value.
                        return new SqlParameter() { ParameterName = t.Name, SqlValue = t.Value };
                    }
                }).ToArray());
            }
        }

        /// <summary>
        /// Explicit interface implementation, so it runs through a using block or a cast to
        /// IDisposable, not through a SQLer reference.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Closes first, so a connection kept open by KeepConnection is released here.
            if (MyConn != null)
            {
                if (MyConn.State != ConnectionState.Closed)
                {
                    MyConn.Close();
                }
            }
            this.MyConn.Dispose();
            // Nulling the field marks the instance as finished.
            this.MyConn = null;
            // 通知垃圾回收器不再调用终结器（调用对象终结器）
            GC.SuppressFinalize(this);
        }
    }

}
