using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace dba
{
    /// <summary>
    /// Runs SQL on the database that banco names: the program's App.config connectionStrings entry
    /// of that name, through the provider that its providerName registers with
    /// DbProviderFactories. Failures go into Erros, which every call clears first; nothing throws.
    /// </summary>
    public class DbAcesso
    {
        public ArrayList Erros = new ArrayList();
        private List<KeyValuePair<string, object>> Parametros = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// A parameter for the next call only.
        /// </summary>
        public void addParam(string nome, object valor)
        {
            Parametros.Add(new KeyValuePair<string, object>(nome, valor));
        }

        /// <summary>
        /// Every result set of the batch as Tables[0], Tables[1]… On failure, a DataSet with no
        /// tables.
        /// </summary>
        public DataSet execSql(string sql, string banco)
        {
            return execSql(sql, banco, new DataSet());
        }

        /// <summary>
        /// The same, adding the rows to the given DataSet's tables.
        /// </summary>
        public DataSet execSql(string sql, string banco, DataSet ds)
        {
            return Executa(sql, banco, null, ds);
        }

        /// <summary>
        /// A statement that returns no rows.
        /// </summary>
        public void execQueryUpdate(string sql, string banco)
        {
            Executa(sql, banco, null, null);
        }

        /// <summary>
        /// Runs sql on the entry named servidor, on the database banco when it is given. With no
        /// DataSet, the statement returns no rows.
        /// </summary>
        internal DataSet Executa(string sql, string servidor, string banco, DataSet ds)
        {
            Erros.Clear();
            List<KeyValuePair<string, object>> parametros = Parametros;
            Parametros = new List<KeyValuePair<string, object>>();

            try
            {
                ConnectionStringSettings config = ConfigurationManager.ConnectionStrings[servidor];
                DbProviderFactory fabrica = DbProviderFactories.GetFactory(config.ProviderName);
                DbConnectionStringBuilder conexao = new DbConnectionStringBuilder();
                conexao.ConnectionString = config.ConnectionString;
                if (banco != null)
                    conexao["Database"] = banco;

                using (DbConnection conn = fabrica.CreateConnection())
                using (DbCommand cmd = fabrica.CreateCommand())
                {
                    conn.ConnectionString = conexao.ConnectionString;
                    cmd.Connection = conn;
                    cmd.CommandText = sql;
                    foreach (KeyValuePair<string, object> p in parametros)
                    {
                        DbParameter param = cmd.CreateParameter();
                        param.ParameterName = p.Key;
                        param.Value = p.Value;
                        cmd.Parameters.Add(param);
                    }

                    if (ds == null)
                    {
                        conn.Open();
                        cmd.ExecuteNonQuery();
                        return null;
                    }

                    DbDataAdapter da = fabrica.CreateDataAdapter();
                    da.SelectCommand = cmd;
                    da.Fill(ds);
                    return ds;
                }
            }
            catch (Exception e)
            {
                Erros.Add(e.Message);
                return new DataSet();
            }
        }
    }
}
