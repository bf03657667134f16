// Stand-in for DevExpress XPO's result and error types (DevExpress.Xpo.DB, which no registry
// serves): the rows of a raw SELECT, and the error a violated UNIQUE constraint gives.
using System;

namespace DevExpress.Xpo.DB
{
    /// <summary>The result sets of Session.ExecuteQuery (one per SELECT; SQLite gives one).</summary>
    public class SelectedData
    {
        public SelectedData(params SelectStatementResult[] resultSet) => ResultSet = resultSet;

        public SelectStatementResult[] ResultSet { get; private set; }
    }

    public class SelectStatementResult
    {
        public SelectStatementResult(params SelectStatementResultRow[] rows) => Rows = rows;

        public SelectStatementResultRow[] Rows { get; private set; }
    }

    /// <summary>One row; SQL NULL is null.</summary>
    public class SelectStatementResultRow
    {
        public SelectStatementResultRow(object[] values) => Values = values;

        public object[] Values { get; private set; }
    }
}

namespace DevExpress.Xpo.DB.Exceptions
{
    /// <summary>A statement broke a constraint (UNIQUE, NOT NULL ...); the SQLite error is inside.</summary>
    public class ConstraintViolationException : Exception
    {
        public ConstraintViolationException(string sql, Exception innerException)
            : base(innerException.Message + " (" + sql + ")", innerException)
        {
        }
    }
}
