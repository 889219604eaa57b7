using System.Collections;
using System.Data;

namespace dba
{
    /// <summary>
    /// The ERP connection. servidor names the server's App.config connectionStrings entry, and banco
    /// the database on that server. Failures go into Erro, which every call clears first.
    /// </summary>
    public class DbAcessoProgress
    {
        public ArrayList Erro;
        private DbAcesso dbAcess = new DbAcesso();

        /// <summary>
        /// The two flags are kept as the callers pass them; they change nothing here.
        /// </summary>
        public DbAcessoProgress(string banco, bool opcao1, bool opcao2, string servidor)
        {
            Erro = dbAcess.Erros;
        }

        /// <summary>
        /// A statement that returns no rows.
        /// </summary>
        public void Update(string sql, string banco, string servidor)
        {
            dbAcess.Executa(sql, servidor, banco, null);
        }

        /// <summary>
        /// Every result set of the batch as Tables[0], Tables[1]… On failure, a DataSet with no
        /// tables.
        /// </summary>
        public DataSet ExecSql(string sql, string banco, string servidor)
        {
            return dbAcess.Executa(sql, servidor, banco, new DataSet());
        }
    }
}
