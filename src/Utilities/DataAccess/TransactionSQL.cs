/*
 * Holds one SQL statement, how it is to be executed, an optional tag and a list of parameter rows,
 * each row a sequence of objects. AppendParams adds a whole row, while Add grows only the first
 * row one value at a time, creating that row if none exists. The action defaults to
 * ExecuteNonQuery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALLAREN.Core.Domain;

namespace RALLAREN.Core.Utilities.DataAccess
{
    /// <summary>Transaction SQL: executed as <see cref="TransactionAction"/></summary>
    public class TransactionSQL
    {
        /// <summary>SQL</summary>
        public String SQL { get; private set; }

        /// <summary>User defined tag</summary>
        public Object Tag { get; set; }

        /// <summary>Transaction action</summary>
        public TransactionAction Action { get; private set; }

        #region .ctor
        /// <summary>Constructor</summary>
        /// <param name="sql">SQL</param>
        /// <param name="action">Transaction action</param>
        public TransactionSQL(String sql, TransactionAction action = TransactionAction.ExecuteNonQuery)
        {
            this.SQL = sql;
            this.Action = action;
        }
        #endregion

        #region Parameter
        /// <summary>Parameters</summary>
        private List<IEnumerable<Object>> _params = new List<IEnumerable<Object>>();

        /// <summary>Parameteres</summary>
        public List<IEnumerable<Object>> Params
        {
            get { return _params; }
            private set { _params = value; }
        }

        /// <summary>Append parameters </summary>
        /// <param name="args">Parameter args</param>
        public void AppendParams(params Object[] args)
        {
            // The args array becomes one row as is; AppendParams(null) adds a null row, which Add
            // later treats as empty.
            this.Params.Add(args);
        }

        /// <summary>Add parameters</summary>
        /// <param name="obj">Parameter</param>
        public void Add(Object obj)
        {
            List<Object> firstRow;
            if (Params.Count == 0)
            {
                firstRow = new List<Object>();
            }
            else
            {
                // A first row that is already a List is reused and changed in place; an array row
                // from AppendParams cannot grow, so it is copied into a new list. For example,
                // AppendParams(1, 2) then Add(3) leaves row 0 as the list [1, 2, 3].
                firstRow = Params[0] as List<Object> ?? new List<Object>(Params[0] ?? Enumerable.Empty<Object>());
            }
            firstRow.Add(obj);
            // Writing back swaps a copied array row for its list; when the row was already a list,
            // it stores the same instance again.
            if (Params.Count == 0)
                Params.Add(firstRow);
            else
                Params[0] = firstRow;
        }
        #endregion
    }

    /// <summary>Transaction SQL action</summary>
    public enum TransactionAction
    {
        /// <summary>ADO.NET ExecuteNonQuery</summary>
        ExecuteNonQuery,
        /// <summary>ADO.NET ExecuteDataset</summary>
        ExecuteDataset,
        /// <summary>ADO.NET ExecuteDataRow</summary>
        ExecuteDataRow,
        /// <summary>ADO.NET ExecuteScalar</summary>
        ExecuteScalar
    }
}
