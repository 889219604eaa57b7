// Stand-in for SQL Server: an ADO.NET provider whose connections are Npgsql connections to the
// machine's PostgreSQL, and whose commands turn the T-SQL they are given into PostgreSQL just
// before it runs. It covers only the constructs that the queries of Relatorios use; the functions
// it calls are created by funcoes.sql.
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn
{
    public class TSqlFactory : DbProviderFactory
    {
        /// <summary>The invariant name that App.config gives as providerName.</summary>
        public const string Nome = "SqlServerStandIn";
        public static readonly TSqlFactory Instance = new TSqlFactory();

        public override DbConnection CreateConnection() { return new NpgsqlConnection(); }
        public override DbCommand CreateCommand() { return new TSqlCommand(); }
        public override DbParameter CreateParameter() { return new NpgsqlParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new NpgsqlDataAdapter(); }
    }

    public class TSqlCommand : NpgsqlCommand
    {
        // A string literal, optionally as an alias after AS; a [name]; a construct to rewrite; a
        // SELECT; a parenthesis, to know whether a SELECT starts a statement of its own.
        private static readonly Regex Trecho = new Regex(
            @"(?<as>\bAS\s+)?'(?<texto>(?:[^']|'')*)'" +
            @"|\[(?<nome>[^\]]*)\]" +
            @"|\bISNULL(?=\s*\()" +
            @"|\b(?<data>DATEADD|DATEDIFF)\s*\(\s*DAY\s*," +
            @"|\bCONVERT\s*\(\s*(?<tipo>int|decimal|datetime|n?varchar)\s*(\(\s*\d+\s*\))?\s*," +
            @"|(?<soma>\w+)\s*\+=" +
            @"|(?<select>\bSELECT\b)" +
            @"|[()]",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public override string CommandText
        {
            get { return base.CommandText; }
            set { base.CommandText = Traduz(value); }
        }

        private static string Traduz(string tsql)
        {
            int nivel = 0;
            bool inicio = true;
            return Trecho.Replace(tsql ?? "", m =>
            {
                string texto = m.Groups["texto"].Value;
                if (m.Groups["as"].Success)
                    return m.Groups["as"].Value + (Regex.IsMatch(texto, @"^[A-Za-z_]\w*$") ? texto : "\"" + texto + "\"");
                if (m.Value.StartsWith("'"))
                    return m.Value;
                nivel += m.Value.Split('(').Length - m.Value.Split(')').Length;
                if (m.Groups["nome"].Success)
                    return "\"" + m.Groups["nome"].Value + "\"";
                if (m.Groups["data"].Success)
                    return m.Groups["data"].Value + "_day(";
                if (m.Groups["tipo"].Success)
                    return "convert_" + m.Groups["tipo"].Value.ToLowerInvariant().TrimStart('n') + "(";
                if (m.Groups["soma"].Success)
                    return m.Groups["soma"].Value + " = " + m.Groups["soma"].Value + " +";
                if (m.Value.Equals("ISNULL", System.StringComparison.OrdinalIgnoreCase))
                    return "COALESCE";
                // Two SELECTs of one batch with nothing between them: each its own statement.
                if (m.Groups["select"].Success && nivel == 0)
                {
                    if (inicio)
                        inicio = false;
                    else
                        return ";" + m.Value;
                }
                return m.Value;
            });
        }
    }
}
