/*
 * Builds stock and movement reports from the WMS database (connection name "wms") and from item,
 * stock and movement tables reached through the "sqlserver" connection or a connection name the
 * caller passes. It also copies WMS stock, shipment results and service orders into pub.* tables
 * through DbAcessoProgress connections. Most read methods clear Erro, build SQL into the shared
 * Sql field and run it on the shared dbAcess; on a reported error or a missing table they add a
 * message and return null, and on an empty first table they return null with no message. The
 * comparison methods run one query per side and fold the second result into the first by item
 * code. Most send methods delete the target rows first and then insert row by row; only
 * EnviaOSEntradaSaidaWmsParaDatasul keeps going after a failed insert.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Util;
using dba;

namespace WMS
{
    /// <summary>
    /// Failures are reported as null, "" or false, with the reason left in Erro. No method here
    /// throws its own exceptions, but row and column lookups can still raise framework exceptions
    /// when a result has an unexpected shape. Sql and Erros are instance state used by every
    /// method, so calls on one instance must not overlap.
    /// </summary>
    public class Relatorios
    {
        /// <summary>
        /// Holds the statement being built. Every method assigns it before running it, so no method
        /// depends on text left behind by an earlier call.
        /// </summary>
        private string Sql = "";
        /// <summary>
        /// Helper for value conversion (getString, getDec, getInt) and for date text (getDataSql,
        /// getDataSqlN, convData). That date text is spliced into SQL literals, so every date
        /// comparison below depends on the format these helpers produce.
        /// </summary>
        private Funcoes Funcoes = new Funcoes();
        /// <summary>
        /// Shared connection object for the "wms" and "sqlserver" queries. After each execSql or
        /// execQueryUpdate the methods read its Erros list and report only the first entry.
        /// ArmazenaComparativoSaldo also adds named parameters on it just before each
        /// execQueryUpdate.
        /// </summary>
        private DbAcesso dbAcess = new DbAcesso();
        /// <summary>
        /// Backing list for Erro. Most messages start with the class and method name, followed in
        /// brackets by the side that failed, so a caller can show them without further formatting.
        /// </summary>
        private ArrayList Erros = new ArrayList();

        /// <summary>
        /// One outgoing row of pub.[ld-retorno-embarque-wms]. EnviaRetornoEmbarque and
        /// EqualizaRetornoEmbarque assign all eight fields from a grouped WMS row before they build
        /// the INSERT, so reusing one instance across loop passes carries no stale values. The lot
        /// is not held here; it is read straight from the row.
        /// </summary>
        private struct stRetornoEmbarque
        {
            public int NrOsWms;
            /// <summary>
            /// NrPedido and NrEmbarque are both filled from DsPlanoCliente; only NrEmbarque goes
            /// through an int conversion.
            /// </summary>
            public string NrPedido;
            public int NrEmbarque;
            public string ItCodigo;
            public decimal Qtde;
            public decimal PesoBruto;
            public decimal PesoLiq;
            /// <summary>
            /// The conclusion date as month/day/year text (CONVERT style 101 in the query). It is
            /// empty when the date is null, because DBNull.ToString() returns an empty string.
            /// </summary>
            public string DataConclusao;
        }

        /// <summary>
        /// Returns the live list, so a caller holding it sees the Clear calls made at the start of
        /// most methods. Assigning null would make those Clear calls throw.
        /// </summary>
        public ArrayList Erro
        {
            get { return Erros; }
            set { Erros = value; }
        }

        /// <summary>
        /// Lists tickets that still hold stock but have no manufacture date, with the deposit
        /// address nickname, or '' when the ticket has no matching address. The result is sorted by
        /// order and ticket.
        /// </summary>
        public DataSet RetornaTicketsSemDataFabricacao()
        {
            Erro.Clear();
            DataSet ds = new DataSet();

            // A ticket is kept when QtProduto - QtProdutoProgramacoes - QtProdutoSaidas is not
            // zero, so negative leftovers also appear. Example: 10 received, 4 programmed and 6
            // out gives 0, and the ticket is dropped; 10, 0 and 3 gives 7, and it stays. The LEFT
            // join keeps tickets that have no address row.
            Sql = "SELECT Tck.CdOrdemServico, Tck.CdTicket, I.CdProduto, P.DsProduto, " +
                  "       OS.DtOrdemServico as DtEntradaEstoque, isnull(e.dsApelido,'') as endereco " +
                  "  FROM ItensOSEntrada I " +
                  " INNER JOIN ProdutosWMS P " +
                  "    ON (I.CdCliente = P.CdCliente AND I.CdProduto = P.CdProduto) " +
                  " INNER JOIN OrdensServico OS " +
                  "    ON (I.CdOrdemServico = OS.CdOrdemServico) " +
                  " INNER JOIN TicketsOSEntrada Tck " +
                  "    ON (I.CdOrdemServico = Tck.CdOrdemServico AND I.CdItemOrdemServico = Tck.CdItemOrdemServico)  " +
                  "  LEFT OUTER JOIN ENDERECOSDEPOSITOS e " +
                  "    ON  e.cdDeposito = tck.cdDeposito " +
                  "    AND e.cdx = tck.cdx " +
                  "   AND e.cdy = tck.cdy " +
                  "   AND e.cdz = tck.cdz " +
                  " WHERE OS.CdFilial = 3 " +
                  "   AND I.InSaldo = 1 " +
                  "   AND Tck.QtProduto - Tck.QtProdutoProgramacoes - Tck.QtProdutoSaidas <> 0 " +
                  "   AND Tck.DtFabricacao is null " +
                  " ORDER BY Tck.CdOrdemServico, Tck.CdTicket ";

            ds = dbAcess.execSql(Sql, "wms");

            // Order of checks: a reported error comes first, a result with no tables counts as an
            // error, and an empty first table only means nothing was found. That last case returns
            // null with Erro empty, so callers tell the two null cases apart by Erro.Count. The
            // same sequence repeats in the methods below.
            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaTicketsSemDataFabricacao [WMS]: " + dbAcess.Erros[0]);
                return null;
            }
            
            if (ds.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaTicketsSemDataFabricacao [WMS]: Erro Execução SQL");
                return null;
            }

            if (ds.Tables[0].Rows.Count == 0)
                return null;

            return ds;
        }

        /// <summary>
        /// Uses the same stock filter as RetornaTicketsSemDataFabricacao but keeps tickets with no
        /// CdX coordinate. For each one it reports the deposit, the balance and the weight.
        /// </summary>
        public DataSet RetornaTicketsSemDataEndereco()
        {
            Erro.Clear();
            DataSet ds = new DataSet();

            // Qtde subtracts only the exits (QtProduto - QtProdutoSaidas), while the WHERE also
            // subtracts programmed quantity. Example: 10 received, 4 programmed and 0 out shows
            // Qtde 10 and Peso 10 × QtPesoLiquido. The address join adds no column and, being a
            // LEFT join, removes no rows.
            Sql = "SELECT Tck.CdOrdemServico, Tck.CdTicket, I.CdProduto, P.DsProduto, OS.DtOrdemServico as DtEntradaEstoque, Tck.CdDeposito, " +
                  "       Tck.QtProduto - Tck.QtProdutoSaidas as Qtde,  (Tck.QtProduto - Tck.QtProdutoSaidas) * P.QtPesoLiquido as Peso  " +
                  "  FROM ItensOSEntrada I " +
                  "  " +
                  "  INNER JOIN ProdutosWMS P " +
                  "    ON (I.CdCliente = P.CdCliente AND I.CdProduto = P.CdProduto) " +
                  " INNER JOIN OrdensServico OS " +
                  "    ON (I.CdOrdemServico = OS.CdOrdemServico) " +
                  " INNER JOIN TicketsOSEntrada Tck " +
                  "    ON (I.CdOrdemServico = Tck.CdOrdemServico AND I.CdItemOrdemServico = Tck.CdItemOrdemServico)  " +
                  "  LEFT OUTER JOIN ENDERECOSDEPOSITOS e " +
                  "  " +
                  "    ON  e.cdDeposito = tck.cdDeposito " +
                  "    AND e.cdx = tck.cdx " +
                  "   AND e.cdy = tck.cdy " +
                  "   AND e.cdz = tck.cdz " +
                  " WHERE OS.CdFilial = 3 " +
                  "   AND I.InSaldo = 1 " +
                  "   AND Tck.QtProduto - Tck.QtProdutoProgramacoes - Tck.QtProdutoSaidas <> 0 " +
                  "   AND Tck.CdX is null " +
                  " ORDER BY Tck.CdOrdemServico, Tck.CdTicket ";

            ds = dbAcess.execSql(Sql, "wms");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaTicketsSemDataEndereco [WMS]: " + dbAcess.Erros[0]);
                return null;
            }

            if (ds.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaTicketsSemDataEndereco [WMS]: Erro Execução SQL");
                return null;
            }

            if (ds.Tables[0].Rows.Count == 0)
                return null;

            return ds;
        }

        /// <summary>
        /// Lists active products with units, shelf days and weights, optionally limited to a range
        /// of product codes.
        /// </summary>
        public DataSet ListaProdutosWms(string itemIni, string itemFim)
        {
            Erro.Clear();
            DataSet ds = new DataSet();

            Sql = "SELECT CdProduto, DsProduto, CdUnidadeMedida, QtUm2, NrDiasValidade, QtPesoLiquido, QtPesoBruto " +
                  "  FROM ProdutosWMS " +
                  "  WHERE inAtivo = 1";

            // Both bounds must be non-empty for the range to apply; if either is null or empty,
            // the whole active list comes back. Bounds compare as text, so "100" to "199" also
            // takes "1000" (because "1000" sorts below "199"). Quotes in the bounds are doubled
            // before splicing.
            if (itemIni != "" && itemIni != null && itemFim != "" && itemFim != null)
                Sql += " AND CdProduto >= '" + itemIni.Replace("'", "''") + "' AND CdProduto <= '" + itemFim.Replace("'", "''") + "'";

            ds = dbAcess.execSql(Sql, "wms");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.ListaProdutosWms [WMS]: " + dbAcess.Erros[0]);
                return null;
            }

            if (ds.Tables.Count == 0)
            {
                Erro.Add("Relatorios.ListaProdutosWms [WMS]: Erro Execução SQL");
                return null;
            }

            if (ds.Tables[0].Rows.Count == 0)
                return null;

            return ds;
        }

        /// <summary>
        /// Shelf-life report per item. The first query picks item codes from ldp_item on the
        /// connection named by banco. Then one WMS query per item groups that item's in-stock
        /// tickets by manufacture date and computes how much shelf life is used. tipo selects a
        /// band.
        /// </summary>
        public DataSet RetornaTempoPratosProntos(int familia, int tipo, string banco)
        {
            Erro.Clear();
            DataSet ds = new DataSet();
            DataSet dsQuery = new DataSet();

            // A familia above -1 filters on fmCodCom; -1 or lower takes every family.
            if (familia > -1)
            {
                // Item codes are text, so the '0'..'6' bounds are string comparisons: "6" itself
                // passes, but "60" sorts after "6" and is left out. The geCodigo range applies
                // numerically.
                Sql = "SELECT itCodigo FROM ldp_item " +
                      " WHERE fmCodCom = " + familia + " AND itCodigo >= '0' AND itCodigo <= '6' " +
                      "   AND geCodigo >= 70 AND geCodigo <= 79 AND codObsoleto <> 4 ";
            }
            else
            {
                Sql = "SELECT itCodigo FROM ldp_item " +
                      " WHERE itCodigo >= '0' AND itCodigo <= '6' " +
                      "   AND geCodigo >= 70 AND geCodigo <= 79 AND codObsoleto <> 4 ";
            }

            //não trazer estes itens...porque eles existem no cavalos com outra embalagem... causando duplicidade
            if (banco.Equals("cavalo"))
                Sql += " AND itCodigo != '012155' AND itCodigo != '021099' ";

            // banco is passed straight through as the connection name, so it decides which
            // database answers the item list.
            ds = dbAcess.execSql(Sql, banco);

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaTempoPratosProntos [Daldeno]: " + dbAcess.Erros[0]);
                return null;
            }

            if (ds.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaTempoPratosProntos [Daldeno]: Erro Execução SQL");
                return null;
            }

            if (ds.Tables[0].Rows.Count == 0)
                return null;

            // Each pass overwrites Sql and hands the previous dsQuery back to execSql, keeping
            // whatever it returns. The method returns what dsQuery holds after the last item. An
            // error on any item stops the loop and returns null, whatever earlier items produced.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++) // itCodigo
            {
                // One row per product and manufacture date, summing the free boxes and their
                // weight. PercVidaUtil is 100 minus the truncated percentage of shelf days still
                // left. Example: NrDiasValidade 90, made 57 days ago, leaves 33 days; 33/90×100 =
                // 36.67, truncated to 36, gives 64. An expired ticket has negative days left, so
                // 10 days past a 100-day life gives 110. NrDiasValidade 0 is set to 101 rather
                // than divided by.
                Sql = "SELECT * FROM " +
                      " (SELECT I.CdProduto, P.DsProduto, ISNULL(Tck.DtFabricacao,'2011-01-01') as 'DtFabricacao', " +
                      "		isnull(DATEADD(DAY, P.NrDiasValidade,Tck.DtFabricacao),'1900-01-01') as 'dtValidade', " +
                      "		P.NrDiasValidade, " +
                      "		DATEDIFF(DAY, GETDATE(), DATEADD(DAY, P.NrDiasValidade,Tck.DtFabricacao)) as 'Dias', " +
                      "		CASE WHEN P.NrDiasValidade = 0 THEN 101" +
                      "		        ELSE 100 - (CONVERT(int, CONVERT(decimal, DATEDIFF(DAY, GETDATE(), DATEADD(DAY, P.NrDiasValidade,Tck.DtFabricacao)))  " +
                      "			        / CONVERT(decimal, P.NrDiasValidade) * 100))         END as 'PercVidaUtil', " +
                      "         SUM(Tck.QtProduto - Tck.QtProdutoSaidas) as 'Qtde', " +
                      "         SUM((Tck.QtProduto - Tck.QtProdutoSaidas) * P.QtPesoLiquido) as 'Peso'     " +
                      "     FROM ItensOSEntrada I      " +
                      "     INNER JOIN ProdutosWMS P       " +
                      "       ON (I.CdCliente = P.CdCliente AND I.CdProduto = P.CdProduto)    " +
                      "     INNER JOIN OrdensServico OS       " +
                      "       ON (I.CdOrdemServico = OS.CdOrdemServico)    " +
                      "     INNER JOIN TicketsOSEntrada Tck       " +
                      "       ON (I.CdOrdemServico = Tck.CdOrdemServico AND I.CdItemOrdemServico = Tck.CdItemOrdemServico)   " +
                      "    WHERE OS.CdFilial = 3" +
                      "	    AND I.CdProduto = '" + ds.Tables[0].Rows[i]["itCodigo"].ToString() + "'     " +
                      "     AND I.InSaldo = 1     " +
                      "     AND Tck.QtProduto - Tck.QtProdutoProgramacoes - Tck.QtProdutoSaidas <> 0     " +
                      "     AND Tck.DtFabricacao IS NOT NULL  " +
                      "  GROUP BY I.CdProduto, P.DsProduto, Tck.DtFabricacao, P.NrDiasValidade " +
                      " ) as Dados ";
                // Any tipo other than 2, 3 or 4 adds no WHERE and returns every manufacture date.
                // The three bands cover all integers (≤34, 35..67, ≥68), so both 101 and expired
                // values such as 110 fall in band 4.
                if (tipo == 2) // 0% a 34% de vida útil)
                {
                    Sql += " WHERE Dados.PercVidaUtil <= 34 ";
                }
                else if (tipo == 3) // 35% e 67% de vida útil)
                {
                    Sql += " WHERE Dados.PercVidaUtil > 34 AND Dados.PercVidaUtil < 68 ";
                }
                else if (tipo == 4) // >=68% de vida útil
                {
                    Sql += " WHERE Dados.PercVidaUtil >= 68 ";
                }

                dsQuery = dbAcess.execSql(Sql, "wms", dsQuery);

                if (dbAcess.Erros.Count > 0)
                {
                    Erro.Add("Relatorios.RetornaTempoPratosProntos [WMS]: " + dbAcess.Erros[0]);
                    return null;
                }

                if (dsQuery.Tables.Count == 0)
                {
                    Erro.Add("Relatorios.RetornaTempoPratosProntos [WMS]: Erro Execução SQL");
                    return null;
                }
            }

            // The item list had at least one row, so the loop ran and dsQuery holds a table here.
            // An empty table yields null with no message.
            if (dsQuery.Tables[0].Rows.Count == 0)
                return null;
            
            return dsQuery;
        }

        /// <summary>
        /// Variant of RetornaTempoPratosProntos that takes shelf life from each entry item's own
        /// DtValidade instead of the product's day count. It always reads the item list through
        /// "sqlserver" and always filters by fmCodCom; there is no -1 case. Its messages use the
        /// RetornaTempoPratosProntos prefix.
        /// </summary>
        public DataSet RetornaTempoPratosProntosValidadeOs(int familia, int tipo)
        {
            Erro.Clear();
            DataSet ds = new DataSet();
            DataSet dsQuery = new DataSet();

            Sql = "SELECT itCodigo FROM ldp_item " +
                  " WHERE fmCodCom = " + familia + " AND itCodigo >= '0' AND itCodigo <= '6' " +
                  "   AND geCodigo >= 70 AND geCodigo <= 79 AND codObsoleto <> 4 ";

            ds = dbAcess.execSql(Sql, "sqlserver");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaTempoPratosProntos [Daldeno]: " + dbAcess.Erros[0]);
                return null;
            }

            if (ds.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaTempoPratosProntos [Daldeno]: Erro Execução SQL");
                return null;
            }

            if (ds.Tables[0].Rows.Count == 0)
                return null;

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // The span is DtFabricacao to DtValidade in days, and PercVidaUtil is 100 minus
                // the truncated share of that span still ahead of today. Example: a 60-day span
                // with 15 days left gives 15/60×100 = 25, so 75. A zero span gives 101. DtValidade
                // is in the GROUP BY, so one product can yield several rows for the same
                // manufacture date when its entries carry different validity dates.
                Sql = "SELECT * FROM " +
                      " (SELECT I.CdProduto, P.DsProduto, ISNULL(Tck.DtFabricacao,'2011-01-01') as 'DtFabricacao', " +
                      "		I.DtValidade as 'dtValidade', " +
                      "		DATEDIFF(DAY, Tck.DtFabricacao, I.DtValidade) as 'NrDiasValidade', " +
                      "		DATEDIFF(DAY, GETDATE(), DATEADD(DAY, DATEDIFF(DAY, Tck.DtFabricacao, I.DtValidade),I.DtValidade)) as 'Dias', " +
                      "		CASE WHEN DATEDIFF(DAY, Tck.DtFabricacao, I.DtValidade) = 0 THEN 101 " +
                      "		        ELSE 100 - (CONVERT(int, CONVERT(decimal, DATEDIFF(DAY, GETDATE(), I.DtValidade)) " +
                      "			        / CONVERT(decimal, DATEDIFF(DAY, Tck.DtFabricacao, I.DtValidade)) * 100))         END as 'PercVidaUtil', " +
                      "         SUM(Tck.QtProduto - Tck.QtProdutoSaidas) as 'Qtde', " +
                      "         SUM((Tck.QtProduto - Tck.QtProdutoSaidas) * P.QtPesoLiquido) as 'Peso'     " +
                      "     FROM ItensOSEntrada I      " +
                      "     INNER JOIN ProdutosWMS P       " +
                      "       ON (I.CdCliente = P.CdCliente AND I.CdProduto = P.CdProduto)    " +
                      "     INNER JOIN OrdensServico OS       " +
                      "       ON (I.CdOrdemServico = OS.CdOrdemServico)    " +
                      "     INNER JOIN TicketsOSEntrada Tck       " +
                      "       ON (I.CdOrdemServico = Tck.CdOrdemServico AND I.CdItemOrdemServico = Tck.CdItemOrdemServico)   " +
                      "    WHERE OS.CdFilial = 3" +
                      "	    AND I.CdProduto = '" + ds.Tables[0].Rows[i]["itCodigo"].ToString() + "'     " +
                      "     AND I.InSaldo = 1     " +
                      "     AND Tck.QtProduto - Tck.QtProdutoProgramacoes - Tck.QtProdutoSaidas <> 0     " +
                      "     AND Tck.DtFabricacao IS NOT NULL  " +
                      "  GROUP BY I.CdProduto, P.DsProduto, Tck.DtFabricacao, I.DtValidade, P.NrDiasValidade " +
                      " ) as Dados ";
                if (tipo == 2) // 0% a 34% de vida útil)
                {
                    Sql += " WHERE Dados.PercVidaUtil <= 34 ";
                }
                else if (tipo == 3) // 35% e 67% de vida útil)
                {
                    Sql += " WHERE Dados.PercVidaUtil > 34 AND Dados.PercVidaUtil < 68 ";
                }
                else if (tipo == 4) // >=68% de vida útil
                {
                    Sql += " WHERE Dados.PercVidaUtil >= 68 ";
                }

                // Accumulates across items the same way as RetornaTempoPratosProntos: whatever
                // dsQuery holds after the last item is returned.
                dsQuery = dbAcess.execSql(Sql, "wms", dsQuery);

                if (dbAcess.Erros.Count > 0)
                {
                    Erro.Add("Relatorios.RetornaTempoPratosProntos [WMS]: " + dbAcess.Erros[0]);
                    return null;
                }

                if (dsQuery.Tables.Count == 0)
                {
                    Erro.Add("Relatorios.RetornaTempoPratosProntos [WMS]: Erro Execução SQL");
                    return null;
                }
            }

            if (dsQuery.Tables[0].Rows.Count == 0)
                return null;

            return dsQuery;
        }

        public DataSet RetornaTempoPratosProntosValidadeOsPorEspecie(int familia, int tipo, string canalItem)
        {
            Erro.Clear();
            DataSet ds = new DataSet();
            DataSet dsQuery = new DataSet();

            if (canalItem != "TODOS")
            {
                Sql = "SELECT it.itCodigo FROM ldp_item it" +
                      " INNER JOIN ldp_ld_ext_item ext on ext.itCodigo = it.itCodigo" +
                      "  WHERE " +
                      "     it.itCodigo >= '0' AND it.itCodigo <= '6' " +
                      "    AND it.geCodigo >= 70 AND it.geCodigo <= 79 AND it.codObsoleto <> 4" +
                      "  and RTRIM(ext.canalItem)=RTRIM('" + (canalItem ?? "").Replace("'", "''") + "') ";
            }
            else
            {
                Sql = "SELECT it.itCodigo FROM ldp_item it" +
                      "  WHERE " +
                      "     it.itCodigo >= '0' AND it.itCodigo <= '6' " +
                      "    AND it.geCodigo >= 70 AND it.geCodigo <= 79 AND it.codObsoleto <> 4 ";
            }

            // The family is matched on fmCodigo, the code RetornaFamiliasPorEspecie returns, not
            // on fmCodCom as in the two methods above. The value 0 skips the filter.
            if (familia != 0)
            {
                Sql += " and it.fmCodigo = " + familia + " ";
            }

            ds = dbAcess.execSql(Sql, "sqlserver");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaTempoPratosProntos [Daldeno]: " + dbAcess.Erros[0]);
                return null;
            }

            if (ds.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaTempoPratosProntos [Daldeno]: Erro Execução SQL");
                return null;
            }

            if (ds.Tables[0].Rows.Count == 0)
                return null;

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                Sql = "SELECT * FROM " +
                      " (SELECT I.CdProduto, P.DsProduto, ISNULL(Tck.DtFabricacao,'2011-01-01') as 'DtFabricacao', " +
                      "		I.DtValidade as 'dtValidade', " +
                      "		DATEDIFF(DAY, Tck.DtFabricacao, I.DtValidade) as 'NrDiasValidade', " +
                      "		DATEDIFF(DAY, GETDATE(), DATEADD(DAY, DATEDIFF(DAY, Tck.DtFabricacao, I.DtValidade),I.DtValidade)) as 'Dias', " +
                      "		CASE WHEN DATEDIFF(DAY, Tck.DtFabricacao, I.DtValidade) = 0 THEN 101 " +
                      "		        ELSE 100 - (CONVERT(int, CONVERT(decimal, DATEDIFF(DAY, GETDATE(), I.DtValidade)) " +
                      "			        / CONVERT(decimal, DATEDIFF(DAY, Tck.DtFabricacao, I.DtValidade)) * 100))         END as 'PercVidaUtil', " +
                      "         SUM(Tck.QtProduto - Tck.QtProdutoSaidas) as 'Qtde', " +
                      "         SUM((Tck.QtProduto - Tck.QtProdutoSaidas) * P.QtPesoLiquido) as 'Peso'     " +
                      "     FROM ItensOSEntrada I      " +
                      "     INNER JOIN ProdutosWMS P       " +
                      "       ON (I.CdCliente = P.CdCliente AND I.CdProduto = P.CdProduto)    " +
                      "     INNER JOIN OrdensServico OS       " +
                      "       ON (I.CdOrdemServico = OS.CdOrdemServico)    " +
                      "     INNER JOIN TicketsOSEntrada Tck       " +
                      "       ON (I.CdOrdemServico = Tck.CdOrdemServico AND I.CdItemOrdemServico = Tck.CdItemOrdemServico)   " +
                      "    WHERE OS.CdFilial = 3" +
                      "	    AND I.CdProduto = '" + ds.Tables[0].Rows[i]["itCodigo"].ToString() + "'     " +
                      "     AND I.InSaldo = 1     " +
                      "     AND Tck.QtProduto - Tck.QtProdutoProgramacoes - Tck.QtProdutoSaidas <> 0     " +
                      "     AND Tck.DtFabricacao IS NOT NULL  " +
                      "  GROUP BY I.CdProduto, P.DsProduto, Tck.DtFabricacao, I.DtValidade, P.NrDiasValidade " +
                      " ) as Dados ";

                // Only tipo 2 filters, keeping rows above 25; any other value returns all rows.
                // Example with the span rule: a 100-day span with 80 days left gives 20 and is
                // dropped; with 70 days left it gives 30 and is kept.
                if (tipo == 2)
                {
                    Sql += " WHERE Dados.PercVidaUtil > 25 ";
                }

                dsQuery = dbAcess.execSql(Sql, "wms", dsQuery);

                if (dbAcess.Erros.Count > 0)
                {
                    Erro.Add("Relatorios.RetornaTempoPratosProntos [WMS]: " + dbAcess.Erros[0]);
                    return null;
                }

                if (dsQuery.Tables.Count == 0)
                {
                    Erro.Add("Relatorios.RetornaTempoPratosProntos [WMS]: Erro Execução SQL");
                    return null;
                }
            }

            if (dsQuery.Tables[0].Rows.Count == 0)
                return null;

            return dsQuery;
        }

        /// <summary>
        /// Lists the families that have at least one item in the code and group range, on the
        /// connection named by banco. Here the code bounds are strict (&gt; '0', &lt; '6'), so the
        /// codes "0" and "6" themselves are excluded, while the item queries above accept them.
        /// </summary>
        public DataSet RetornaFamiliasPorEspecie(string banco)
        {
            Erro.Clear();
            DataSet ds = new DataSet();

            Sql = @"SELECT RTRIM(fam.fmCodigo) as 'fmCodigo', fam.descricao FROM ldp_familia fam
                        inner join ldp_item it on it.fmCodigo = fam.fmCodigo
                        where it.itCodigo > '0' and it.itCodigo < '6'
                        and it.geCodigo >= 70 and it.geCodigo <= 79 and it.codObsoleto <> 4
                        group by fam.fmCodigo, fam.descricao order by fam.descricao";

            ds = dbAcess.execSql(Sql, banco);

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaFamilias [Daldeno]: " + dbAcess.Erros[0]);
                return null;
            }

            if (ds.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaFamilias [Daldeno]: Erro Execução SQL");
                return null;
            }

            if (ds.Tables[0].Rows.Count == 0)
                return null;

            ds.Tables[0].Rows.Add(new object[] { "0", "Todos" });

            return ds;
        }

        /// <summary>
        /// Distinct trimmed sales channels of items in the same range, sorted. Its error messages
        /// carry the RetornaFamilias prefix.
        /// </summary>
        public DataSet RetornaCanalItemPorEspecie(string banco)
        {
            Erro.Clear();
            DataSet ds = new DataSet();

            Sql = @"SELECT RTRIM(ext.canalItem) as 'canalItem' FROM ldp_ld_ext_item ext
                        inner join ldp_item it on it.itCodigo = ext.ItCodigo
                    where it.itCodigo > '0' and it.itCodigo < '6'
                        and it.geCodigo >= 70 and it.geCodigo <= 79 and it.codObsoleto <> 4
                    group by ext.canalItem order by ext.canalItem";

            ds = dbAcess.execSql(Sql, banco);

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaFamilias [Daldeno]: " + dbAcess.Erros[0]);
                return null;
            }

            if (ds.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaFamilias [Daldeno]: Erro Execução SQL");
                return null;
            }

            if (ds.Tables[0].Rows.Count == 0)
                return null;

            ds.Tables[0].Rows.Add(new object[] { "TODOS" });

            return ds;
        }

        /// <summary>
        /// Returns every column of ldp_fam_comerc on the connection named by banco, minus the
        /// literal list of fmCodCom values. Changing which families appear means editing that list
        /// here.
        /// </summary>
        public DataSet RetornaFamilias(string banco)
        {
            Erro.Clear();
            DataSet ds = new DataSet();

            Sql = "SELECT * FROM ldp_fam_comerc WHERE fmCodCom NOT IN (1130,1140,1170,3000,4000,5000,6000,7000,8000) ";

            ds = dbAcess.execSql(Sql, banco);

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaFamilias [Daldeno]: " + dbAcess.Erros[0]);
                return null;
            }

            if (ds.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaFamilias [Daldeno]: Erro Execução SQL");
                return null;
            }

            if (ds.Tables[0].Rows.Count == 0)
                return null;

            return ds;
        }

        /// <summary>
        /// Per-ticket stock listing with kilograms, boxes, manufacture and document dates, and
        /// address. Unlike the other readers, it returns the DataSet as produced even with no
        /// tables or no rows; only a reported error gives null.
        /// </summary>
        public DataSet Auditoria(DbAcessoProgress DbConnEms2EspeW)
        {
            Erro.Clear();
            DataSet ds = new DataSet();
            
            // qtdeCx is the ticket's free balance (received minus programmed minus exits), and
            // qtdeKg is that count times the product's net weight per unit; for example, 12 left
            // at 2.5 gives 30. The same query text drives EnviaEstoqueWmsPorTicketParaDatasul, so
            // column changes belong in both.
            Sql = "SELECT Tck.CdTicket as Ticket, \t\t  I.CdProduto as ItCodigo, "+
                  "       (Tck.QtProduto - Tck.QtProdutoProgramacoes - Tck.QtProdutoSaidas) * P.QtPesoLiquido AS qtdeKg, "+
                  "       (Tck.QtProduto - Tck.QtProdutoProgramacoes - Tck.QtProdutoSaidas) as qtdeCx, "+
                  "       Tck.DtFabricacao as Fabricacao, "+
                  "       OS.DtEmissaoDocumento as Entrada, "+
                  "       E.CdDeposito, E.DsApelido "+
                  "  FROM ItensOSEntrada I " +
                  " INNER JOIN ProdutosWMS P " +
                  "	   ON I.CdCliente = P.CdCliente " +
                  "   AND I.CdProduto = P.CdProduto " +
                  " INNER JOIN OrdensServico OS " +
                  "	   ON I.CdOrdemServico = OS.CdOrdemServico " +
                  " INNER JOIN TicketsOSEntrada Tck " +
                  "	   ON I.CdOrdemServico = Tck.CdOrdemServico " +
                  "   AND I.CdItemOrdemServico = Tck.CdItemOrdemServico  " +
                  "  LEFT OUTER JOIN EnderecosDepositos E " +
                  "    ON E.CdDeposito = Tck.CdDeposito " +
                  "   AND E.CdX = Tck.CdX " +
                  "   AND E.CdY = Tck.CdY " +
                  "   AND E.CdZ = Tck.CdZ " +
                  " WHERE OS.CdFilial = 3 " +
                  "   AND I.InSaldo = 1 " +
                  "   AND Tck.QtProduto - Tck.QtProdutoProgramacoes - Tck.QtProdutoSaidas <> 0 ";

            ds = dbAcess.execSql(Sql, "wms");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.Auditoria [WMS]: " + dbAcess.Erros[0]);
                return null;
            }

            return ds;
        }

        /// <summary>
        /// Compares stock per item: net weight still held in the WMS against on-hand quantity on
        /// the "sqlserver" side. It returns the WMS table with SaldoDatasul filled in, plus rows
        /// for items found only on the "sqlserver" side.
        /// </summary>
        public DataSet RetornaComparativoSaldo()
        {
            Erro.Clear();
            DataSet dsWms = new DataSet();
            DataSet dsDts = new DataSet();
            ArrayList temp = new ArrayList();

            // SaldoWMS is net weight still in stock (QtPesoLiquido - QtPesoLiquidoSaidas), kept
            // only when positive and grouped per item and lot, so an item can fill several rows.
            // SaldoDatasul is a 0.00 column that is filled below. One service order is left out by
            // its literal number.
            Sql = "SELECT I.CdProduto as ItCodigo, P.DsProduto as Descricao, " +
                  "       SUM (I.QtPesoLiquido - I.QtPesoLiquidoSaidas) AS SaldoWMS , " +
                  "        0.00 as SaldoDatasul, I.CdLote "+
                  "  FROM ItensOSEntrada I  " +
                  "   INNER JOIN ProdutosWMS P ON (I.CdCliente = P.CdCliente AND I.CdProduto = P.CdProduto)  " +
                  "   INNER JOIN OrdensServico OS ON (I.CdOrdemServico = OS.CdOrdemServico) " +
                  "  WHERE OS.CdFilial = 3 " +
                  "      AND I.CdCliente = 1 " +
                  "      AND I.InSaldo = 1 " +
                  "      AND I.QtPesoLiquido - I.QtPesoLiquidoSaidas > 0  " +
                  "       and I.CdOrdemServico != 17429 " +
                  "  GROUP BY I.CdProduto, P.CdUnidadeMedida, P.DsProduto, P.QtPesoLiquido, I.CdLote ";

            dsWms = dbAcess.execSql(Sql, "wms");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaComparativoSaldo [WMS]: " + dbAcess.Erros[0]);
                return null;
            }

            if (dsWms.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaComparativoSaldo [WMS]: Erro Execução SQL");
                return null;
            }

            if (dsWms.Tables[0].Rows.Count == 0)
                return null;

            // Balance per item on the "sqlserver" side. Because AND binds tighter than OR, the
            // deposit rule reads: AC1, or MPC at MKT/INDUSTRIA, or ACA at GC. Filtering on
            // I.itCodigo and I.geCodigo drops stock rows with no item record, so the LEFT join
            // acts as an inner join. The literal 0 for SaldoWMS is what appended rows receive.
            Sql = " SELECT E.itcodigo, I.descItem as Descricao, 0 as SaldoWMS, SUM(E.qtidadeAtu) as SaldoDatasul, '' " +
                  "  FROM ldp_saldo_estoque E " +
                  "  LEFT OUTER JOIN ldp_item I on E.itcodigo = I.itcodigo " +
                  " WHERE codestabel = '1' AND ( coddepos = 'AC1' OR coddepos = 'MPC' and E.codLocaliz in ('MKT','INDUSTRIA') " +
                  " OR (coddepos = 'ACA' and E.codLocaliz ='GC')) " +
                  "   AND qtidadeAtu <> 0  " +
                  "   AND I.itCodigo > '0' AND I.itCodigo < '6'  " +
                  "   AND I.geCodigo >= 30 " +
                  " GROUP BY E.itCodigo, I.descItem order by E.itCodigo";

            dsDts = dbAcess.execSql(Sql, "sqlserver");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaComparativoSaldo [Datasul]: " + dbAcess.Erros[0]);
                return null;
            }

            if (dsDts.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaComparativoSaldo [Datasul]: Erro Execução SQL");
                return null;
            }

            if (dsDts.Tables[0].Rows.Count == 0)
                return null;

            bool achou;
            DataRow dr;

            // For each row of the "sqlserver" side, the WMS rows are scanned up to the first code
            // match, and only that row gets SaldoDatasul. An item with lots A and B therefore
            // keeps 0.00 on B's row. Codes compare as exact strings, so any padding difference
            // counts as a mismatch. Positions of unmatched rows go into temp. Cost is rows × rows.
            for (int x = 0; x < dsDts.Tables[0].Rows.Count; x++)
            {
                achou = false;
                for (int i = 0; i < dsWms.Tables[0].Rows.Count && !achou; i++)
                {
                    if (dsDts.Tables[0].Rows[x]["itCodigo"].ToString() == dsWms.Tables[0].Rows[i]["itCodigo"].ToString())
                    {
                        dsWms.Tables[0].Rows[i]["SaldoDatasul"] = dsDts.Tables[0].Rows[x]["SaldoDatasul"];
                        // AcceptChanges sets the row state back to Unchanged, so the copied
                        // balance is not reported as a pending edit by anything that inspects row
                        // states later.
                        dsWms.Tables[0].Rows[i].AcceptChanges();
                        achou = true;
                    }
                }
                if (!achou)
                    temp.Add(x);
            }

            // para inserir estes itens com saldo 0 no wms e qtde no datasul na DataSet
            foreach (int i in temp)
            {
                // Appended rows follow all WMS rows. CdLote is set to "0" because the "sqlserver"
                // side carries no lot, and SaldoWMS takes the 0 from that query.
                dr = dsWms.Tables[0].NewRow();
                dr["ItCodigo"] = dsDts.Tables[0].Rows[i]["ItCodigo"];
                dr["Descricao"] = dsDts.Tables[0].Rows[i]["Descricao"];
                dr["SaldoWMS"] = dsDts.Tables[0].Rows[i]["SaldoWMS"];
                dr["SaldoDatasul"] = dsDts.Tables[0].Rows[i]["SaldoDatasul"];
                dr["CdLote"] = "0";
                dsWms.Tables[0].Rows.Add(dr);
            }

            return dsWms;
        }

        /// <summary>
        /// Snapshot job. When the clock hour is 7 it does nothing and returns true. Otherwise it
        /// rebuilds today's rows in wms_compara_saldo_datasul and pub.[ld-estoque-wms] from
        /// RetornaComparativoSaldo.
        /// </summary>
        public bool ArmazenaComparativoSaldo()
        {
            DateTime d = DateTime.Now;
            if (d.Hour != 7)
            {

                DbAcessoProgress DbConnEms2EspeW = new DbAcessoProgress("ems2espe", false, true, "sqlserver");
                DataSet dsWms = new DataSet();

                // RetornaComparativoSaldo clears Erro itself, so older messages are gone. A null
                // result means either an error, whose message stays ahead of the one added below,
                // or no rows on one side.
                dsWms = RetornaComparativoSaldo();

                if (dsWms == null || dsWms.Tables.Count == 0)
                {
                    Erros.Add("Relatorios.ArmazenaComparativoSaldo: nenhum dado encontrado");
                    return false;
                }

                if (dsWms.Tables[0].Rows.Count == 0)
                {
                    Erros.Add("Relatorios.ArmazenaComparativoSaldo: nenhum dado encontrado");
                    return false;
                }

                // Both deletes target today's date, so running again on the same day replaces the
                // snapshot instead of stacking rows. They both run before any insert, so a later
                // failure leaves today's rows incomplete until the next run.
                Sql = "DELETE FROM wms_compara_saldo_datasul WHERE DtBase='"+Funcoes.getDataSql(DateTime.Now)+"' ";
                dbAcess.execQueryUpdate(Sql, "sqlserver");

                if (dbAcess.Erros.Count > 0)
                {
                    Erros.Add("Relatorio.ArmazenaCompSaldo.Excluir: " + dbAcess.Erros[0]);
                    return false;
                }

                Sql = "delete from pub.[ld-estoque-wms] where [dt-estoque]= '" + Funcoes.getDataSql(Funcoes.convData(DateTime.Now)) + "'";
                DbConnEms2EspeW.Update(Sql, "ems2espe", "sqlserver");

                if (DbConnEms2EspeW.Erro.Count > 0)
                {
                    Erro.Add("Relatorios.EnviaRetornoEmbarque [Datasul - Inclusão]: " + DbConnEms2EspeW.Erro[0]);
                    return false;
                }

                // l holds the codes already inserted today. Example: item X with lot rows 40 and
                // 60, and a total of 100 placed on its first row. The first row inserts 40 and
                // 100; the second updates the row to 100 and 100 (adding 60 and 0). The per-lot
                // table gets one row per lot below.
                List<string> l = new List<string>();

                for (int i = 0; i < dsWms.Tables[0].Rows.Count; i++)
                {
                    
                    if (!l.Contains(Funcoes.getString(dsWms.Tables[0].Rows[i]["itCodigo"])))
                    {
                        Sql = "INSERT INTO wms_compara_saldo_datasul (DtBase,ItCodigo,Descricao,SaldoWMS,SaldoDatasul) " +
                          "     VALUES                            "+
                          "     (@DtBase,@ItCodigo,@Descricao,@SaldoWMS,@SaldoDatasul) ";
                        dbAcess.addParam("@DtBase", new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day));
                        dbAcess.addParam("@itCodigo", Funcoes.getString(dsWms.Tables[0].Rows[i]["itCodigo"]));
                        dbAcess.addParam("@Descricao", Funcoes.getString(dsWms.Tables[0].Rows[i]["Descricao"]));
                        dbAcess.addParam("@SaldoWMS", Funcoes.getDec(dsWms.Tables[0].Rows[i]["SaldoWMS"]));
                        dbAcess.addParam("@SaldoDatasul", Funcoes.getDec(dsWms.Tables[0].Rows[i]["SaldoDatasul"]));
                        dbAcess.execQueryUpdate(Sql, "sqlserver");
                        
                        if (dbAcess.Erros.Count > 0)
                        {
                            Erros.Add("Relatorio.ArmazenaCompSaldo.Incluir: " + dbAcess.Erros[0]);
                            return false;
                        }
                        l.Add(Funcoes.getString(dsWms.Tables[0].Rows[i]["itCodigo"]));
                    }
                    else
                    {
                        // += adds this row's balances to the row already inserted for the item
                        // today, rather than overwriting them.
                        Sql = "UPDATE wms_compara_saldo_datasul SET SaldoWMS+=@SaldoWMS, SaldoDatasul+=@SaldoDatasul"+
                            " WHERE DtBase=@DtBase AND ItCodigo=@ItCodigo ";
                        dbAcess.addParam("@DtBase", new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
                        dbAcess.addParam("@ItCodigo", Funcoes.getString(dsWms.Tables[0].Rows[i]["itCodigo"]));
                        dbAcess.addParam("@SaldoWMS", Funcoes.getDec(dsWms.Tables[0].Rows[i]["SaldoWMS"]));
                        dbAcess.addParam("@SaldoDatasul", Funcoes.getDec(dsWms.Tables[0].Rows[i]["SaldoDatasul"]));
                        dbAcess.execQueryUpdate(Sql, "sqlserver");
                        
                        if (dbAcess.Erros.Count > 0)
                        {
                            Erros.Add("Relatorio.ArmazenaCompSaldo.Incluir: " + dbAcess.Erros[0]);
                            return false;
                        }
                    }

                    // One row per WMS row, so one per lot, and SaldoDatasul is not sent. The
                    // decimal's comma is swapped for a dot so a comma-decimal culture still yields
                    // a SQL number; for example, 12,5 becomes 12.5.
                    Sql = @"INSERT INTO pub.[ld-estoque-wms]
    ([it-codigo], [dt-estoque], [lote], [qtidade-atu])
  VALUES
    ('" + Funcoes.getString(dsWms.Tables[0].Rows[i]["itCodigo"]).Replace("'", "''") + @"', 
     '" + Funcoes.getDataSql(Funcoes.convData(DateTime.Now)) + @"', 
     '" + Funcoes.getString(dsWms.Tables[0].Rows[i]["CdLote"]).Replace("'", "''") + @"',
     " + Funcoes.getDec(dsWms.Tables[0].Rows[i]["SaldoWMS"]).ToString().Replace(",",".") + ") ";

                    DbConnEms2EspeW.Update(Sql, "ems2espe", "sqlserver");

                    if (DbConnEms2EspeW.Erro.Count > 0)
                    {
                        Erro.Add("Relatorios.EnviaRetornoEmbarque [Datasul - Inclusão]: " + DbConnEms2EspeW.Erro[0]);
                        return false;
                    }
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Reads back the snapshot ArmazenaComparativoSaldo stored for DataRef, with every column
        /// of that table; returns null when that date has no rows.
        /// </summary>
        public DataSet RetornaComparativoSaldoCongelado(DateTime DataRef)
        {
            Erro.Clear();
            DataSet dsWms = new DataSet();
            // This local DbAcesso hides the class field for the rest of the method.
            DbAcesso dbAcess = new DbAcesso();

            Sql = "SELECT * FROM wms_compara_saldo_datasul WHERE DtBase='"+Funcoes.getDataSql(DataRef)+"' ";
            dsWms = dbAcess.execSql(Sql, "sqlserver");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaComparativoSaldoCongelado: " + dbAcess.Erros[0]);
                return null;
            }

            if (dsWms.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaComparativoSaldoCongelado: Erro Execução SQL");
                return null;
            }

            if (dsWms.Tables[0].Rows.Count == 0)
                return null;

            return dsWms;
        }

        /// <summary>
        /// Returns the description of the item's family, or "" when there is no table or no row,
        /// reading only the first row. The outcome depends only on the tables returned;
        /// dbAcess.Erros is not read here.
        /// </summary>
        public string getFamiliaItem(string item)
        {
            Erro.Clear();
            DbAcesso dbAcess = new DbAcesso();
            DataSet ds = new DataSet();

            // The item filter sits in the ON clause of an INNER join, which limits rows the same
            // way a WHERE would. A null item becomes '' after quote doubling.
            Sql = @"SELECT f.descricao from ldp_item i 
 INNER join ldp_familia f
    ON f.fmCodigo = i.fmCodigo
   AND i.itCodigo = '" + (item ?? "").Replace("'", "''") + "' ";

            ds = dbAcess.execSql(Sql, "sqlserver");

            if (ds.Tables.Count == 0)
            {
                Erro.Add("Relatorios.getFamiliaItem: Erro Execução SQL");
                return "";
            }

            if (ds.Tables[0].Rows.Count == 0)
                return "";

            return ds.Tables[0].Rows[0][0].ToString();
        }

        /// <summary>
        /// Compares a single day's entries: WMS net weight received against the "sqlserver" side's
        /// entry movements minus one kind of customer return. It returns the WMS table with
        /// qtdeDatasul filled in, plus items found only on the other side.
        /// </summary>
        public DataSet RetornaComparativoEntradas(DateTime dtRefer)
        {
            Erro.Clear();
            DataSet dsWms = new DataSet();
            DataSet dsDts = new DataSet();
            DataSet dsDtsDevol = new DataSet();
            ArrayList temp = new ArrayList();

            // Total net weight received per product on dtRefer for client 1. The date is matched
            // as text, and CONVERT style 101 produces mm/dd/yyyy, so getDataSql must produce the
            // same form for any row to match. The product join uses only the code.
            Sql = " SELECT I.cdProduto as 'ItCodigo', P.dsProduto as 'Descricao', SUM(I.QtPesoLiquido) as 'qtdeWMS', 0.00 as 'qtdeDatasul' " +
                  "  FROM ItensOSEntrada I" +
                  " INNER JOIN OrdensServico OS" +
                  "    ON OS.CdOrdemServico = I.CdOrdemServico" +
                  " INNER JOIN ProdutosWMS P" +
                  "    ON P.cdProduto = I.CdProduto" +
                  " WHERE CONVERT(nvarchar(10), OS.DtOrdemServico, 101) = '" + Funcoes.getDataSql(dtRefer) + "' " +
                  "   AND I.CdCliente = 1" +
                  " GROUP BY I.cdProduto, P.dsProduto" +
                  " ORDER BY I.cdProduto ";

            dsWms = dbAcess.execSql(Sql, "wms");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaComparativoEntradas [WMS]: " + dbAcess.Erros[0]);
                return null;
            }

            if (dsWms.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaComparativoEntradas [WMS]: Erro Execução SQL");
                return null;
            }

            if (dsWms.Tables[0].Rows.Count == 0)
                return null;

            // Quantity of movements with tipoTrans 1 on the same date, in AC1 or in MPC at
            // INDUSTRIA/MKT.
            Sql = " SELECT E.itCodigo, I.descItem as 'Descricao', 0.00 as 'qtdeWMS', SUM(E.quantidade) as 'qtdeDatasul' " +
                  "  FROM ldp_movto_estoq E" +
                  " INNER JOIN ldp_item I" +
                  "    ON E.itCodigo = I.itCodigo" +
                  " WHERE E.dtTrans = '" + Funcoes.getDataSql(dtRefer) + "' " +
                  "   AND E.tipoTrans = 1" +
                  "   AND (E.codDepos='AC1' OR (E.codDepos='MPC' AND E.codLocaliz in ('INDUSTRIA','MKT')))" +
                  " GROUP BY E.itCodigo, I.descItem" +
                  " ORDER BY E.itCodigo ";

            dsDts = dbAcess.execSql(Sql, "sqlserver");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaComparativoEntradas [Datasul]: " + dbAcess.Erros[0]);
                return null;
            }

            if (dsDts.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaComparativoEntradas [Datasul]: Erro Execução SQL");
                return null;
            }

            if (dsDts.Tables[0].Rows.Count == 0)
                return null;

            // Return documents of that day whose extension row has indTipoDevol 2 and whose
            // operation code is in the list or starts with 1201 or 1202. The WHERE on ext means a
            // row without an extension is not kept despite the LEFT join. RetornaEntradasDatasul
            // lists the other returns (indTipoDevol <> 2).
            Sql = @" SELECT * FROM ldp_movto_estoq me 
	Inner join ldp_devol_cli devol
	on me.nroDocto = devol.nroDocto
	and me.codEstabel = devol.codEstabel
	and me.natOperacao = devol.natOperacao
	and me.itCodigo = devol.itCodigo
	LEFT OUTER JOIN ldp_ld_ext_docum_est ext
	on ext.codEmitente = devol.codEmitente
	AND ext.nroDocto = devol.nroDocto
	AND ext.serieDocto = devol.serieDocto
	AND ext.natOperacao = devol.natOperacao

	WHERE devol.dtDevol = '" + Funcoes.getDataSql(dtRefer) + @"'
	  AND devol.codEstabel = 1
	  and ext.indTipoDevol = 2
	  AND (devol.natOperacao IN ('120101', '120102', '120103', '120104', '120105', '120106', '141101', '141102', '141103', '141104', '220101', '220102', '220103', '220104', '220105', '220106', '220107', '220201', '220202', '241101', '241102', '294905', '194905', '320101', '310102', '320102') OR devol.natOperacao like '1201%' OR devol.natOperacao like '1202%')
	  AND me.tipoTrans = 1
	  and me.espDocto = 20
	  AND (me.codDepos='AC1' OR (me.codDepos='MPC' AND me.codLocaliz in ('INDUSTRIA','MKT')))
";

            dsDtsDevol = dbAcess.execSql(Sql, "sqlserver");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaComparativoEntradas [Datasul]: " + dbAcess.Erros[0]);
                return null;
            }

            if (dsDtsDevol.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaComparativoEntradas [Datasul]: Erro Execução SQL");
                return null;
            }

            // percorre o dsDts até achar a lina da devolução e aí soma -
            for (int i = 0; i < dsDts.Tables[0].Rows.Count; i++)
            {
                // Every matching return row is subtracted (there is no early exit), using the
                // row's quantidade column. Example: entries of 500 with returns of 50 and 30 give
                // 420. Returns for items with no entry row that day are ignored.
                for (int x = 0; x < dsDtsDevol.Tables[0].Rows.Count; x++)
                {
                    if (dsDts.Tables[0].Rows[i]["itCodigo"].ToString() == dsDtsDevol.Tables[0].Rows[x]["itCodigo"].ToString())
                    {
                        dsDts.Tables[0].Rows[i]["qtdeDatasul"] = Funcoes.getDec(dsDts.Tables[0].Rows[i]["qtdeDatasul"]) - Funcoes.getDec(dsDtsDevol.Tables[0].Rows[x]["quantidade"]);
                        dsDts.Tables[0].Rows[i].AcceptChanges();
                    }
                }
            }

            bool achou;
            DataRow dr;

            // Folds the "sqlserver" totals into the WMS rows as RetornaComparativoSaldo does. WMS
            // rows here are one per product, so the first match is the only one. Unmatched items
            // are appended below with qtdeWMS 0.00.
            for (int x = 0; x < dsDts.Tables[0].Rows.Count; x++)
            {
                achou = false;
                for (int i = 0; i < dsWms.Tables[0].Rows.Count && !achou; i++)
                {
                    if (dsDts.Tables[0].Rows[x]["itCodigo"].ToString() == dsWms.Tables[0].Rows[i]["itCodigo"].ToString())
                    {
                        dsWms.Tables[0].Rows[i]["qtdeDatasul"] = Funcoes.getDec(dsDts.Tables[0].Rows[x]["qtdeDatasul"]).ToString();
                        dsWms.Tables[0].Rows[i].AcceptChanges();
                        achou = true;
                    }
                }
                if (!achou)
                    temp.Add(x);
            }

            // para inserir estes itens com saldo 0 no wms e qtde no datasul na DataSet
            foreach (int i in temp)
            {
                dr = dsWms.Tables[0].NewRow();
                dr["ItCodigo"] = dsDts.Tables[0].Rows[i]["ItCodigo"];
                dr["Descricao"] = dsDts.Tables[0].Rows[i]["Descricao"];
                dr["qtdeWMS"] = dsDts.Tables[0].Rows[i]["qtdeWMS"];
                dr["qtdeDatasul"] = dsDts.Tables[0].Rows[i]["qtdeDatasul"];
                dsWms.Tables[0].Rows.Add(dr);
            }

            return dsWms;
        }

        /// <summary>
        /// One item's entries on a date, taken from one batch of two SELECTs. Table 0 holds
        /// ordinary entries (espDocto &lt;&gt; 20), and table 1 holds return documents not marked
        /// indTipoDevol 2, the ones RetornaComparativoEntradas does not subtract.
        /// </summary>
        public DataSet RetornaEntradasDatasul(DateTime dtRefer, string Item)
        {
            Erro.Clear();
            DataSet dsDts = new DataSet();

            Sql = @" SELECT * FROM ldp_movto_estoq 
 WHERE itCodigo = '" + (Item ?? "").Replace("'", "''") + @"' 
   AND dtTrans = '" + Funcoes.getDataSql(dtRefer) + @"'
   AND tipoTrans = 1 
   AND espDocto <> 20 
   AND (codDepos='AC1' OR (codDepos='MPC' AND codLocaliz in ('INDUSTRIA','MKT')))

SELECT * FROM ldp_movto_estoq me 
	Inner join ldp_devol_cli devol
	on me.nroDocto = devol.nroDocto
	and me.codEstabel = devol.codEstabel
	and me.natOperacao = devol.natOperacao
	and me.itCodigo = devol.itCodigo
	LEFT OUTER JOIN ldp_ld_ext_docum_est ext
	on ext.codEmitente = devol.codEmitente
	AND ext.nroDocto = devol.nroDocto
	AND ext.serieDocto = devol.serieDocto
	AND ext.natOperacao = devol.natOperacao
	WHERE devol.dtDevol = '" + Funcoes.getDataSql(dtRefer) + @"' 
	  AND devol.itCodigo = '" + (Item ?? "").Replace("'", "''") + @"' 
	  and devol.codEstabel = 1 
	  and ext.indTipoDevol <> 2 
	  AND (devol.natOperacao IN ('120101', '120102', '120103', '120104', '120105', '120106', '141101', '141102', '141103', '141104', '220101', '220102', '220103', '220104', '220105', '220106', '220107', '220201', '220202', '241101', '241102', '294905', '194905', '320101', '310102', '320102') OR devol.natOperacao like '1201%' OR devol.natOperacao like '1202%')
	  AND me.tipoTrans = 1 
	  and me.espDocto = 20 
	  AND (me.codDepos='AC1' OR (me.codDepos='MPC' AND me.codLocaliz in ('INDUSTRIA','MKT')))
";

            dsDts = dbAcess.execSql(Sql, "sqlserver");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaEntradasDatasul [Datasul]: " + dbAcess.Erros[0]);
                return null;
            }

            if (dsDts.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaEntradasDatasul [Datasul]: Erro Execução SQL");
                return null;
            }

            // marca com "*" os documentos de devolução
            for (int i = 0; i < dsDts.Tables[1].Rows.Count; i++)
            {
                // Return rows get "*" appended to NroDocto so they can still be told apart after
                // the merge; for example, document 1234 shows as 1234*. AcceptChanges keeps the
                // edit from being reported as pending.
                dsDts.Tables[1].Rows[i]["NroDocto"] = dsDts.Tables[1].Rows[i]["NroDocto"] + "*";
                dsDts.Tables[1].Rows[i].AcceptChanges();
            }

            // With no primary key, Merge appends table 1's rows to table 0, and by default adds
            // table 1's extra joined columns to table 0, left empty on ordinary entry rows. Table
            // 1 stays in the DataSet too. Null comes back only when both parts are empty.
            dsDts.Tables[0].Merge(dsDts.Tables[1]);

            if (dsDts.Tables[0].Rows.Count == 0)
                return null;
            
            return dsDts;
        }

        /// <summary>
        /// Lists WMS entry items for one product on a date, ordered by document text, using the
        /// same text date match as RetornaComparativoEntradas. Its messages carry that method's
        /// prefix.
        /// </summary>
        public DataSet RetornaEntradasWMS(DateTime dtRefer, string Item)
        {
            Erro.Clear();
            DataSet ds = new DataSet();

            Sql = "SELECT OS.CdOrdemServico, I.CdProduto, OS.DtOrdemServico, OS.DsDocumentoMercadoria, I.QtPesoLiquido, OS.DsObservacoes " +
                  "  FROM ItensOSEntrada I" +
                  " INNER JOIN OrdensServico OS" +
                  "    ON OS.CdOrdemServico = I.CdOrdemServico" +
                  " WHERE CONVERT(nvarchar(10), OS.DtOrdemServico, 101) = '" + Funcoes.getDataSql(dtRefer) + "' " +
                  "    AND cdProduto = '" + (Item ?? "").Replace("'", "''") + "'" +
                  "  ORDER BY OS.DsDocumentoMercadoria ";

            ds = dbAcess.execSql(Sql, "wms");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaComparativoEntradas [WMS]: " + dbAcess.Erros[0]);
                return null;
            }

            if (ds.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaComparativoEntradas [WMS]: Erro Execução SQL");
                return null;
            }

            if (ds.Tables[0].Rows.Count == 0)
                return null;

            return ds;
        }

        /// <summary>
        /// Sends one shipment's results to pub.[ld-retorno-embarque-wms]. It reads the WMS exits
        /// whose DsPlanoCliente equals embarque, deletes that shipment number's rows and inserts
        /// one row per group. Erro is not cleared first, so messages from earlier calls stay ahead
        /// of new ones.
        /// </summary>
        public bool EnviaRetornoEmbarque(string embarque)
        {
            DbAcessoProgress DbConnEms2EspeW = new DbAcessoProgress("ems2espe", false, true, "sqlserver");
            DataSet ds = new DataSet();

            // Quantities and typed weights are summed per exit, product, conclusion date and lot.
            // The lot comes from the entry item each exit was taken from, so one product split
            // over two lots gives two rows.
            Sql = "SELECT PS.CdProgramacaoSaida as 'CdOrdemServicoWMS', " +
                  "       PS.DsPlanoCliente as 'NrPedido', " +
                  "       PS.DsPlanoCliente as 'NrEmbarque', " +
                  "       IOSE.CdProduto as 'CdProduto', " +
                  "       SUM(IOS.QtProduto) as 'QtProduto', " +
                  "       CONVERT(varchar(10),PS.DtConclusao,101) as 'DtConclusao', " +
                  "       IOSE.CdLote as 'CdLote', " +
                  "       SUM(IOS.QtPesoBrutoDigitado) as 'QtPesoBruto', " +
                  "       SUM(IOS.QtPesoLiquidoDigitado) as 'QtPesoLiquido' " +
                  "  FROM programacaosaidas PS " +
                  " INNER JOIN ItensProgramacaoSaida IPS " +
                  "    ON PS.CdProgramacaoSaida = IPS.CdProgramacaoSaida " +
                  " INNER JOIN ItensOsSaida IOS " +
                  "    ON IPS.CdProgramacaoSaida = IOS.CdProgramacaoSaida " +
                  "   AND IPS.CdItemProgramacaoSaida = IOS.CdItemProgramacaoSaida " +
                  " INNER JOIN ItensOsEntrada IOSE " +
                  "    ON IOSE.CdOrdemServico = IOS.CdOSEntrada " +
                  "   AND IOSE.CdItemOrdemServico = IOS.CdItemOsEntrada " +
                  " WHERE PS.DsPlanoCliente = '" + (embarque ?? "").Replace("'", "''") + "' " +
                  " GROUP BY PS.CdProgramacaoSaida, PS.DsPlanoCliente, IOSE.CdProduto ,ps.DtConclusao, IOSE.CdLote";

            ds = dbAcess.execSql(Sql, "wms");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.EnviaRetornoEmbarque [WMS]: " + dbAcess.Erros[0]);
                return false;
            }

            if (ds.Tables.Count == 0)
            {
                Erro.Add("EnviaRetornoEmbarque [WMS]: Erro Execução SQL");
                return false;
            }

            if (ds.Tables[0].Rows.Count == 0)
            {
                Erro.Add("Relatorios.EnviaRetornoEmbarque [WMS]: Embarque não encontrado ou ainda não baixado");
                return false;
            }

            int nrEmbarque;
            // The shipment must also parse as an int. This check runs after the WMS read and
            // before any delete, so a value such as "A12" is rejected without touching the target
            // table. "0123" parses to 123, which the delete then uses.
            if (!Int32.TryParse(embarque, out nrEmbarque))
            {
                Erro.Add("Relatorios.EnviaRetornoEmbarque [Datasul - Exclusão]: Embarque inválido");
                return false;
            }

            Sql = "DELETE FROM pub.[ld-retorno-embarque-wms] " +
                  " WHERE [nr-embarque] = " + nrEmbarque + " ";
            // The delete and the inserts run as separate statements. If an insert fails, the
            // shipment keeps only the rows inserted so far until the method runs again and deletes
            // them first.
            DbConnEms2EspeW.Update(Sql, "ems2espe", "sqlserver");

            if (DbConnEms2EspeW.Erro.Count > 0)
            {
                Erro.Add("Relatorios.EnviaRetornoEmbarque [Datasul - Exclusão]: " + DbConnEms2EspeW.Erro[0]);
                return false;
            }
            
            stRetornoEmbarque rEmb = new stRetornoEmbarque();
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                rEmb.NrOsWms = Funcoes.getInt(ds.Tables[0].Rows[i]["CdOrdemServicoWMS"]);
                rEmb.NrPedido = ds.Tables[0].Rows[i]["NrPedido"].ToString();
                // Converted from the same DsPlanoCliente text as NrPedido, and also written into
                // cdd-embarq below.
                rEmb.NrEmbarque = Funcoes.getInt(ds.Tables[0].Rows[i]["NrEmbarque"]);
                rEmb.ItCodigo = Funcoes.getString(ds.Tables[0].Rows[i]["CdProduto"]);
                rEmb.PesoBruto = Funcoes.getDec(ds.Tables[0].Rows[i]["QtPesoBruto"]);
                rEmb.PesoLiq = Funcoes.getDec(ds.Tables[0].Rows[i]["QtPesoLiquido"]);
                rEmb.Qtde = Funcoes.getDec(ds.Tables[0].Rows[i]["QtProduto"]);
                rEmb.DataConclusao = ds.Tables[0].Rows[i]["DtConclusao"].ToString();

                // For an exit without a conclusion date, DBNull.ToString() gives an empty string,
                // which is the case this test catches.
                if (rEmb.DataConclusao == null || rEmb.DataConclusao.Equals(""))
                {
                    // se for nulo, coloca o dia de hoje
                    rEmb.DataConclusao = Funcoes.getDataSql(DateTime.Now);
                }

                // Numbers go in as literals with the decimal comma replaced (12,5 → 12.5), and
                // text fields have their quotes doubled. dt-retorno gets the query's
                // month/day/year text, or getDataSql's output for today.
                Sql = @"INSERT INTO pub.[ld-retorno-embarque-wms]
    ([nr-os-wms], [nr-pedido], [nr-embarque], [it-codigo], [qtde], [peso-bruto], [peso-liq], [dt-retorno], [cdd-embarq], [lote])
  VALUES
    (" + rEmb.NrOsWms + @",
     '" + (rEmb.NrPedido ?? "").Replace("'", "''") + @"', 
      " + rEmb.NrEmbarque + @", 
    '" + (rEmb.ItCodigo ?? "").Replace("'", "''") + @"', 
      " + rEmb.Qtde.ToString().Replace(",", ".") + @", 
      " + rEmb.PesoBruto.ToString().Replace(",", ".") + @", 
      " + rEmb.PesoLiq.ToString().Replace(",", ".") + @", 
     '" + (rEmb.DataConclusao ?? "").Replace("'", "''") + @"', 
      " + rEmb.NrEmbarque + @",
     '" + ds.Tables[0].Rows[i]["CdLote"].ToString().Replace("'", "''") + "')";

                DbConnEms2EspeW.Update(Sql, "ems2espe", "sqlserver");

                if (DbConnEms2EspeW.Erro.Count > 0)
                {
                    Erro.Add("Relatorios.EnviaRetornoEmbarque [Datasul - Inclusão]: " + DbConnEms2EspeW.Erro[0]);
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Runs only when called at hour 5. At any other hour it returns true without touching the
        /// ERP. It replaces the whole ld-estoque-rensabex table with WMS stock grouped by item,
        /// manufacture date and entry date.
        /// </summary>
        public bool EnviaEstoqueWmsParaDatasul(DbAcessoProgress DbConnEms2EspeW)
        {
            DataSet ds;

            DateTime d = DateTime.Now;
            if (d.Hour == 5)
            {
                // Erro is cleared only inside the hour-5 branch, so at other hours earlier
                // messages remain.
                Erro.Clear();
                ds = new DataSet();

                // One row per product, manufacture date and document date. qtdeKg multiplies the
                // summed boxes by the product's net weight, which is allowed because QtPesoLiquido
                // is in the GROUP BY. Example: tickets with 4, 5 and 1 boxes at 2 kg give 10 boxes
                // and 20 kg.
                Sql = "SELECT I.CdProduto as ItCodigo, P.DsProduto as Descricao, " +
                      "       SUM (Tck.QtProduto - Tck.QtProdutoProgramacoes - Tck.QtProdutoSaidas) * P.QtPesoLiquido AS qtdeKg, " +
                      "       SUM (Tck.QtProduto - Tck.QtProdutoProgramacoes - Tck.QtProdutoSaidas) as qtdeCx, " +
                      "       Tck.DtFabricacao as Fabricacao, OS.DtEmissaoDocumento as DtEstoque " +
                      "  FROM ItensOSEntrada I " +
                      "\tINNER JOIN ProdutosWMS P ON (I.CdCliente = P.CdCliente AND I.CdProduto = P.CdProduto) " +
                      "\tINNER JOIN OrdensServico OS ON (I.CdOrdemServico = OS.CdOrdemServico) " +
                      "\tINNER JOIN TicketsOSEntrada Tck ON (I.CdOrdemServico = Tck.CdOrdemServico AND I.CdItemOrdemServico = Tck.CdItemOrdemServico) " +
                      " WHERE OS.CdFilial = 3 " +
                      "\t  AND I.InSaldo = 1 " +
                      "\t  AND Tck.QtProduto - Tck.QtProdutoProgramacoes - Tck.QtProdutoSaidas <> 0 " +
                      "  GROUP BY I.CdProduto, P.CdUnidadeMedida, P.DsProduto, P.QtPesoLiquido, Tck.DtFabricacao, OS.DtEmissaoDocumento ";

                ds = dbAcess.execSql(Sql, "wms");

                if (dbAcess.Erros.Count > 0)
                {
                    Erro.Add("Relatorios.RetornaComparativoSaldo [WMS]: " + dbAcess.Erros[0]);
                    return false;
                }

                if (ds.Tables.Count == 0)
                {
                    Erro.Add("Relatorios.RetornaComparativoSaldo [WMS]: Erro Execução SQL");
                    return false;
                }

                // With no WMS rows it returns true before the delete, so the target table keeps
                // its previous contents.
                if (ds.Tables[0].Rows.Count == 0)
                    return true;

                Sql = "DELETE FROM pub.[ld-estoque-rensabex] ";
                DbConnEms2EspeW.Update(Sql, "ems2espe", "sqlserver");

                if (DbConnEms2EspeW.Erro.Count > 0)
                {
                    Erro.Add("Relatorios.EnviaEstoqueWMS [Datasul - Exclusão]: " + DbConnEms2EspeW.Erro[0]);
                    return false;
                }

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    // The location is fixed to 'AC1'. Quantities arrive as strings with the comma
                    // turned into a dot, and dates pass through convData and getDataSql.
                    Sql = @"INSERT INTO pub.[ld-estoque-rensabex]
    ([it-codigo], [fabricacao], [dt-estoque], [localizacao], [qtde-cx], [qtde-kg])
  VALUES
    ('" + Funcoes.getString(ds.Tables[0].Rows[i]["itcodigo"]).Replace("'", "''") + @"',
     '" + Funcoes.getDataSql(Funcoes.convData(ds.Tables[0].Rows[i]["fabricacao"])) + @"',
     '" + Funcoes.getDataSql(Funcoes.convData(ds.Tables[0].Rows[i]["dtEstoque"])) + @"',
     'AC1', 
     " + Funcoes.getString(ds.Tables[0].Rows[i]["qtdecx"]).Replace(",", ".") + @",
     " + Funcoes.getString(ds.Tables[0].Rows[i]["qtdekg"]).Replace(",", ".") + @") ";

                    DbConnEms2EspeW.Update(Sql, "ems2espe", "sqlserver");

                    if (DbConnEms2EspeW.Erro.Count > 0)
                    {
                        Erro.Add("Relatorios.EnviaEstoqueWMS [Datasul - Inclusão]: " + DbConnEms2EspeW.Erro[0]);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces pub.[ld-estoque-wms-ticket] with one row per in-stock ticket at any hour, using
        /// the same query as Auditoria. The ticket goes in as an int, and the address nickname
        /// fills cd-localiz.
        /// </summary>
        public bool EnviaEstoqueWmsPorTicketParaDatasul(DbAcessoProgress DbConnEms2EspeW)
        {
            Erro.Clear();
            DataSet ds = new DataSet();

            Sql = "SELECT Tck.CdTicket as Ticket,                                                                               \t\t  I.CdProduto as ItCodigo,                                                                                     (Tck.QtProduto - Tck.QtProdutoProgramacoes - Tck.QtProdutoSaidas) * P.QtPesoLiquido AS qtdeKg,               (Tck.QtProduto - Tck.QtProdutoProgramacoes - Tck.QtProdutoSaidas) as qtdeCx,                                 Tck.DtFabricacao as Fabricacao,                                                                              OS.DtEmissaoDocumento as Entrada,                                                                            E.CdDeposito, E.DsApelido                                                                               FROM ItensOSEntrada I                                                                                       INNER JOIN ProdutosWMS P                                                                                    	   ON I.CdCliente = P.CdCliente                                                                                AND I.CdProduto = P.CdProduto                                                                              INNER JOIN OrdensServico OS                                                                                 	   ON I.CdOrdemServico = OS.CdOrdemServico                                                                   INNER JOIN TicketsOSEntrada Tck                                                                             	   ON I.CdOrdemServico = Tck.CdOrdemServico                                                                    AND I.CdItemOrdemServico = Tck.CdItemOrdemServico                                                           LEFT OUTER JOIN EnderecosDepositos E                                                                           ON E.CdDeposito = Tck.CdDeposito                                                                            AND E.CdX = Tck.CdX                                                                                          AND E.CdY = Tck.CdY                                                                                          AND E.CdZ = Tck.CdZ                                                                                        WHERE OS.CdFilial = 3                                                                                          AND I.InSaldo = 1                                                                                            AND Tck.QtProduto - Tck.QtProdutoProgramacoes - Tck.QtProdutoSaidas <> 0                                  ";

            ds = dbAcess.execSql(Sql, "wms");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.EnviaEstoqueWmsPorTicketParaDatasul [WMS]: " + dbAcess.Erros[0]);
                return false;
            }

            if (ds.Tables.Count == 0)
            {
                Erro.Add("Relatorios.EnviaEstoqueWmsPorTicketParaDatasul [WMS]: Erro Execução SQL");
                return false;
            }

            // With no tickets it returns true before the delete, leaving the previous rows in
            // place.
            if (ds.Tables[0].Rows.Count == 0)
                return true;

            Sql = "DELETE FROM pub.[ld-estoque-wms-ticket] ";
            DbConnEms2EspeW.Update(Sql, "ems2espe", "sqlserver");

            if (DbConnEms2EspeW.Erro.Count > 0)
            {
                Erro.Add("Relatorios.EnviaEstoqueWmsPorTicketParaDatasul [Datasul - Exclusão]: " + DbConnEms2EspeW.Erro[0]);
                return false;
            }

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                Sql = @"INSERT INTO pub.[ld-estoque-wms-ticket]    ([ticket], [it-codigo], [qtde-kg], [qtde-cx], [fabricacao], [entrada], [cd-deposito], [cd-localiz])  VALUES    (" + Funcoes.getInt(ds.Tables[0].Rows[i]["Ticket"]) + @",     '" + Funcoes.getString(ds.Tables[0].Rows[i]["itCodigo"]).Replace("'", "''") + @"',     " + Funcoes.getString(ds.Tables[0].Rows[i]["qtdekg"]).Replace(",", ".") + @",     " + Funcoes.getString(ds.Tables[0].Rows[i]["qtdecx"]).Replace(",", ".") + @",     '" + Funcoes.getDataSql(Funcoes.convData(ds.Tables[0].Rows[i]["fabricacao"])) + @"',     '" + Funcoes.getDataSql(Funcoes.convData(ds.Tables[0].Rows[i]["entrada"])) + @"',     '" + Funcoes.getString(ds.Tables[0].Rows[i]["cdDeposito"]).Replace("'", "''") + @"',     '" + Funcoes.getString(ds.Tables[0].Rows[i]["dsApelido"]).Replace("'", "''") + @"' ) ";

                DbConnEms2EspeW.Update(Sql, "ems2espe", "sqlserver");

                if (DbConnEms2EspeW.Erro.Count > 0)
                {
                    Erro.Add("Relatorios.EnviaEstoqueWmsPorTicketParaDatasul [Datasul - Inclusão]: " + DbConnEms2EspeW.Erro[0]);
                    return false;
                }
            }
            return true;
        }

        public bool EnviaOSEntradaSaidaWmsParaDatasul(DbAcessoProgress DbConnEms2EspeW, DateTime dataIni)
        {
            Erro.Clear();

            DataSet ds = new DataSet();
            DataSet ds2 = new DataSet();

            // Batch of two queries. The first takes client 1 exits concluded on or after dataIni
            // as 'S'; the second takes finished, non-cancelled client 1 entry orders whose
            // movement ended on or after dataIni as 'E'. Both use the same aliases, and quantities
            // are rounded to two decimals. The exit query also groups by IOS.CdOrdemServico, so
            // one exit can give several rows per product.
            Sql = @" SELECT PS.CdProgramacaoSaida as 'cd-os-wms'  
 	   ,PS.DsPlanoCliente as 'ds-docto'  
 	   ,CONVERT(datetime,PS.DtConclusao,101) as 'dt-trans'
       ,IOSE.CdProduto as 'it-codigo' 
       ,P.DsProduto  as 'desc-item' 
       ,ROUND(SUM(IOS.QtProduto),2) as 'qtde'
       ,ROUND(SUM(IOS.QtPesoBrutoDigitado),2) as 'qtde-peso-bruto' 
       ,ROUND(SUM(IOS.QtPesoLiquidoDigitado),2) as 'qtde-peso-liq' 
       ,'S' as 'tipo-trans'
  FROM programacaosaidas PS 
   INNER JOIN ItensProgramacaoSaida IPS 
     ON PS.CdProgramacaoSaida = IPS.CdProgramacaoSaida
   INNER JOIN ItensOsSaida IOS 
    ON IPS.CdProgramacaoSaida = IOS.CdProgramacaoSaida 
    AND IPS.CdItemProgramacaoSaida = IOS.CdItemProgramacaoSaida 
   INNER JOIN ItensOsEntrada IOSE  
     ON IOSE.CdOrdemServico = IOS.CdOSEntrada  
     AND IOSE.CdItemOrdemServico = IOS.CdItemOsEntrada
   INNER JOIN ProdutosWMS P ON (IPS.CdCliente = P.CdCliente AND IPS.CdProduto = P.CdProduto)
  WHERE ps.CdCliente = 1  
     AND CONVERT(datetime,ps.DtConclusao,101) >= '"+Funcoes.getDataSqlN(dataIni)+@"'
  GROUP BY PS.CdProgramacaoSaida,IOS.CdOrdemServico, PS.DsPlanoCliente, IOSE.CdProduto ,ps.DtConclusao ,P.DsProduto
  ORDER BY PS.CdProgramacaoSaida

SELECT OS.CdOrdemServico as 'cd-os-wms' 
 	 ,OS.DsDocumentoMercadoria as 'ds-docto' 
 	 ,CONVERT(datetime,op.DtHoraTerminoMovimentacao,101) as 'dt-trans'
 	 ,I.CdProduto as 'it-codigo' 
 	 ,P.dsProduto as 'desc-item' 
 	 ,ROUND(sum(I.QtProduto),2) as 'qtde' 
 	 ,ROUND(sum(I.QtPesoBruto),2) as 'qtde-peso-bruto' 
 	 ,ROUND(sum(I.QtPesoLiquido),2) as 'qtde-peso-liq' 
     ,'E' as 'tipo-trans'
  FROM ItensOSEntrada I
  INNER JOIN OrdensServico OS 
     ON OS.CdOrdemServico = I.CdOrdemServico 
  INNER JOIN ProdutosWMS P 
     ON P.cdProduto = I.CdProduto
  left outer join OperacoesOS op
    on op.CdOrdemServico = OS.CdOrdemServico
  WHERE 
   I.CdCliente = 1
   and OS.InStatusExecucao = 1
   and OS.InCancelada = 0
   and CONVERT(datetime,op.DtHoraTerminoMovimentacao,101) >= '"+Funcoes.getDataSqlN(dataIni)+@"'
  GROUP BY op.DtHoraTerminoMovimentacao,OS.CdOrdemServico ,I.cdProduto, P.dsProduto,OS.DsDocumentoMercadoria
  ORDER BY OS.CdOrdemServico 
";

            ds = dbAcess.execSql(Sql, "wms");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaComparativoSaldo [WMS]: " + dbAcess.Erros[0]);
                return false;
            }

            if (ds.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaComparativoSaldo [WMS]: Erro Execução SQL");
                return false;
            }

            // The early return looks only at table 0, the exits. With no exits since dataIni
            // nothing is deleted or sent, entries included.
            if (ds.Tables[0].Rows.Count == 0)
                return true;

            // Both tables share column names, so Merge simply appends the entry rows after the
            // exit rows.
            ds.Tables[0].Merge(ds.Tables[1]);
            
            // Deletes from dataIni onward and then reinserts the whole window, so a rerun with the
            // same dataIni replaces rows instead of duplicating them.
            Sql = " DELETE FROM pub.[ld-os-wms] WHERE [dt-trans] >='"+Funcoes.getDataSql(Funcoes.convData(dataIni))+"' ";
            DbConnEms2EspeW.Update(Sql, "ems2espe", "sqlserver");

            if (DbConnEms2EspeW.Erro.Count > 0)
            {
                Erro.Add("Relatorios.EnviaOSEntradaSaidaWmsParaDatasul [Datasul - Exclusão]: " + DbConnEms2EspeW.Erro[0]);
                return false;
            }

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // nr-docto has quotes, '°', 'º' and spaces removed, so "NF 12º" becomes "NF12";
                // nr-docto-wms loses only the quotes. tipo-trans is the single character 'S' or
                // 'E'.
                Sql = @"INSERT INTO pub.[ld-os-wms]    ([nr-os-wms],[nr-docto],[dt-trans],[it-codigo],[desc-item],[qtde],[peso-bruto],[peso-liq],[tipo-trans],[nr-docto-wms])  VALUES    ("+Funcoes.getInt(ds.Tables[0].Rows[i]["cd-os-wms"])+@",     '"+Funcoes.getString(ds.Tables[0].Rows[i]["ds-docto"]).Replace("'","").Replace("º","").Replace("°","").Replace(" ","")+@"',     '"+Funcoes.getDataSql(Funcoes.convData(ds.Tables[0].Rows[i]["dt-trans"]))+@"',     '"+Funcoes.getString(ds.Tables[0].Rows[i]["it-codigo"]).Replace("'", "''")+@"',     '"+Funcoes.getString(ds.Tables[0].Rows[i]["desc-item"]).Replace("'", "''")+@"',     "+Funcoes.getString(ds.Tables[0].Rows[i]["qtde"]).Replace(",",".")+@",     "+Funcoes.getString(ds.Tables[0].Rows[i]["qtde-peso-bruto"]).Replace(",",".")+@",     "+Funcoes.getString(ds.Tables[0].Rows[i]["qtde-peso-liq"]).Replace(",","." )+@",     '"+Convert.ToChar(ds.Tables[0].Rows[i]["tipo-trans"])+@"',     '"+Funcoes.getString(ds.Tables[0].Rows[i]["ds-docto"]).Replace("'", "") +@"') ";

                DbConnEms2EspeW.Update(Sql, "ems2espe", "sqlserver");

                if (DbConnEms2EspeW.Erro.Count > 0)
                {
                    // Unlike the other send loops, a failed insert is recorded and the loop goes
                    // on to the next row.
                    Erro.Add("Relatorios.EnviaOSEntradaSaidaWmsParaDatasul [Datasul - Inclusão]: " + DbConnEms2EspeW.Erro[0]);
                }
            }

            // Erro was cleared at the start, so this counts only this call's insert failures; any
            // one of them makes the result false.
            if (Erro.Count > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Writes each item's WMS net weight balance for the date data into pub.[ld-estoque-wms],
        /// reading through DbConnEms2Espe and writing through DbConnEms2EspeW. The balance query
        /// matches RetornaComparativoSaldo without the lot split. Erro is not cleared.
        /// </summary>
        public bool EnviaEstoqueWmsDatasul(DbAcessoProgress DbConnEms2EspeW, DateTime data, DbAcessoProgress DbConnEms2Espe)
        {
            DataSet ds = new DataSet();

            Sql = @"SELECT I.CdProduto as ItCodigo,    SUM (I.QtPesoLiquido - I.QtPesoLiquidoSaidas) AS SaldoWMS FROM ItensOSEntrada I INNER JOIN ProdutosWMS P ON (I.CdCliente = P.CdCliente AND I.CdProduto = P.CdProduto) INNER JOIN OrdensServico OS ON (I.CdOrdemServico = OS.CdOrdemServico) WHERE OS.CdFilial = 3     AND I.CdCliente = 1     AND I.InSaldo = 1     AND I.QtPesoLiquido - I.QtPesoLiquidoSaidas > 0     and I.CdOrdemServico != 17429 GROUP BY I.CdProduto, P.CdUnidadeMedida, P.DsProduto, P.QtPesoLiquido  ";

            ds = dbAcess.execSql(Sql, "wms");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.RetornaComparativoSaldo [WMS]: " + dbAcess.Erros[0]);
                return false;
            }

            if (ds.Tables.Count == 0)
            {
                Erro.Add("Relatorios.RetornaComparativoSaldo [WMS]: Erro Execução SQL");
                return false;
            }

            // With no WMS balances it returns true and writes nothing.
            if (ds.Tables[0].Rows.Count == 0)
                return true;

            DataSet ds2 = new DataSet();

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                Sql = "SELECT * FROM PUB.[ld-estoque-wms] WHERE [it-codigo]='" + Funcoes.getString(ds.Tables[0].Rows[i]["ItCodigo"]).Replace("'", "''") + "'" +
                      "    AND [dt-estoque]='" + Funcoes.getDataSql(data) + "' ";

                ds2 = DbConnEms2Espe.ExecSql(Sql, "ems2espe", "sqlserver");

                if (DbConnEms2Espe.Erro.Count > 0)
                {
                    Erro.Add("Relatorios.EnviaEstoqueWmsDatasul [Datasul]: " + DbConnEms2Espe.Erro[0]);
                    return false;
                }

                // When the item has no row for that date, it inserts one without a lot. Otherwise
                // the UPDATE sets qtidade-atu on every row of that item and date, so per-lot rows
                // from ArmazenaComparativoSaldo would all get the item total (lots 40 and 60 both
                // become 100).
                if (ds2.Tables[0].Rows.Count == 0)
                {
                    Sql = "INSERT INTO PUB.[ld-estoque-wms] " +
                          "(" +
                          " [it-codigo]," +
                          " [dt-estoque]," +
                          " [qtidade-atu]" +
                          ") VALUES " +
                          "('" + Funcoes.getString(ds.Tables[0].Rows[i]["ItCodigo"]).Replace("'", "''") + "', " +
                          " '" + Funcoes.getDataSql(data) + "', " +
                          " " + Funcoes.getDec(ds.Tables[0].Rows[i]["SaldoWMS"]).ToString().Replace(",", ".") + ""+
                          ") ";

                }
                else
                {
                    Sql = "UPDATE PUB.[ld-estoque-wms] SET " +
                          " [qtidade-atu] = " + Funcoes.getDec(ds.Tables[0].Rows[i]["SaldoWMS"]).ToString().Replace(",", ".") + 
                          "  WHERE [it-codigo]='" + Funcoes.getString(ds.Tables[0].Rows[i]["ItCodigo"]).Replace("'", "''") + "'" +
                          "    AND [dt-estoque]='" + Funcoes.getDataSql(data) + "' ";
                }

                DbConnEms2EspeW.Update(Sql, "ems2espe", "daldeno");

                if (DbConnEms2EspeW.Erro.Count > 0)
                {
                    Erro.Add("Relatorios.EnviaOSEntradaSaidaWmsParaDatasul [Datasul - Inclusão]: " + DbConnEms2EspeW.Erro[0]);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resends every exit concluded on or after dataIni, for all clients, to
        /// pub.[ld-retorno-embarque-wms], deleting each row's match first. An empty result skips
        /// the loop and returns true. Erro is not cleared.
        /// </summary>
        public bool EqualizaRetornoEmbarque(DbAcessoProgress DbConnEms2EspeW, DbAcessoProgress DbConnEms2Espe, DateTime dataIni)
        {
            //base wms
            DataSet ds = new DataSet();
            // The date literal is built from its parts without padding, so month 3 and day 5 give
            // "-3-5". A null CdLote becomes '' so the delete below can match the lot column.
            Sql = @"SELECT PS.CdProgramacaoSaida as 'CdOrdemServicoWMS',    PS.DsPlanoCliente as 'NrPedido',    PS.DsPlanoCliente as 'NrEmbarque',    IOSE.CdProduto as 'CdProduto',     SUM(IOS.QtProduto) as 'QtProduto',    CONVERT(varchar(10),PS.DtConclusao,101) as 'DtConclusao',    ISNULL(IOSE.CdLote,'') as 'CdLote',    SUM(IOS.QtPesoBrutoDigitado) as 'QtPesoBruto',    SUM(IOS.QtPesoLiquidoDigitado) as 'QtPesoLiquido' FROM programacaosaidas PS INNER JOIN ItensProgramacaoSaida IPS ON PS.CdProgramacaoSaida = IPS.CdProgramacaoSaida INNER JOIN ItensOsSaida IOS ON IPS.CdProgramacaoSaida = IOS.CdProgramacaoSaida AND IPS.CdItemProgramacaoSaida = IOS.CdItemProgramacaoSaida INNER JOIN ItensOsEntrada IOSE ON IOSE.CdOrdemServico = IOS.CdOSEntrada AND IOSE.CdItemOrdemServico = IOS.CdItemOsEntrada WHERE PS.DtConclusao >= '" + dataIni.Year + "-" + dataIni.Month + "-" + dataIni.Day + "' GROUP BY PS.CdProgramacaoSaida, PS.DsPlanoCliente, IOSE.CdProduto ,ps.DtConclusao, IOSE.CdLote ";

            ds = dbAcess.execSql(Sql, "wms");

            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Relatorios.EnviaRetornoEmbarque [WMS]: " + dbAcess.Erros[0]);
                return false;
            }

            if (ds.Tables.Count == 0)
            {
                Erro.Add("EnviaRetornoEmbarque [WMS]: Erro Execução SQL");
                return false;
            }
            
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // The order text is cut to 30 characters in both the delete and the insert, so the
                // two match; a 35-character plan text keeps its first 30.
                Sql = "DELETE FROM pub.[ld-retorno-embarque-wms]  WHERE [nr-os-wms] = " +
                      Funcoes.getInt(ds.Tables[0].Rows[i]["CdOrdemServicoWMS"]) +
                      "  AND [nr-pedido] = '" +
                      (Funcoes.getString(ds.Tables[0].Rows[i]["NrPedido"]).Length > 30 ? Funcoes.getString(ds.Tables[0].Rows[i]["NrPedido"]).Substring(0, 30) : Funcoes.getString(ds.Tables[0].Rows[i]["NrPedido"])).Replace("'", "''") + "'" +
                      "  AND [it-codigo]='" + Funcoes.getString(ds.Tables[0].Rows[i]["CdProduto"]).Replace("'", "''") + " '" +
                      " AND [lote]='" + ds.Tables[0].Rows[i]["CdLote"].ToString().Replace("'", "''") + "'";
                DbConnEms2EspeW.Update(Sql, "ems2espe", "sqlserver");

                if (DbConnEms2EspeW.Erro.Count > 0)
                {
                    Erro.Add("Relatorios.EnviaRetornoEmbarque [Datasul - Exclusão]: " + DbConnEms2EspeW.Erro[0]);
                    return false;
                }

                //converte string para int de forma segura, para evitar erros de conversao caso o embarque nao seja num...
                string nrEmbarqueTexto = Funcoes.getString(ds.Tables[0].Rows[i]["NrEmbarque"]);
                int nrEmbarqueNum;
                stRetornoEmbarque retornoEmbarque = new stRetornoEmbarque();
                // Plan text that is not numeric gives NrEmbarque 0 instead of stopping, whereas
                // EnviaRetornoEmbarque rejects such a value.
                if (Int32.TryParse(nrEmbarqueTexto, out nrEmbarqueNum))
                {
                    retornoEmbarque.NrEmbarque = Funcoes.getInt(ds.Tables[0].Rows[i]["NrEmbarque"]);
                }
                else
                {
                    retornoEmbarque.NrEmbarque = 0;
                }
                retornoEmbarque.NrOsWms = Funcoes.getInt(ds.Tables[0].Rows[i]["CdOrdemServicoWMS"]);
                retornoEmbarque.NrPedido = Funcoes.getString(ds.Tables[0].Rows[i]["NrPedido"]);
                retornoEmbarque.ItCodigo = Funcoes.getString(ds.Tables[0].Rows[i]["CdProduto"]);
                retornoEmbarque.PesoBruto = Funcoes.getDec(ds.Tables[0].Rows[i]["QtPesoBruto"]);
                retornoEmbarque.PesoLiq = Funcoes.getDec(ds.Tables[0].Rows[i]["QtPesoLiquido"]);
                retornoEmbarque.Qtde = Funcoes.getDec(ds.Tables[0].Rows[i]["QtProduto"]);
                retornoEmbarque.DataConclusao = ds.Tables[0].Rows[i]["DtConclusao"].ToString();
                // Cut to 30 characters with quotes already doubled, so the INSERT below splices it
                // unchanged.
                retornoEmbarque.NrPedido = (retornoEmbarque.NrPedido.Length > 30 ? retornoEmbarque.NrPedido.Substring(0, 30) : retornoEmbarque.NrPedido).Replace("'", "''");

                // dt-retorno is the run date from getDataSql(DateTime.Now), not the conclusion
                // date read into DataConclusao. Numbers have their comma replaced by a dot, as in
                // EnviaRetornoEmbarque.
                Sql = @"INSERT INTO pub.[ld-retorno-embarque-wms]
    ([nr-os-wms], [nr-pedido], [nr-embarque], [it-codigo], [qtde], [peso-bruto], [peso-liq], [dt-retorno], [cdd-embarq], [lote])
  VALUES
    (" + retornoEmbarque.NrOsWms + @",
     '" + retornoEmbarque.NrPedido + @"', 
      " + retornoEmbarque.NrEmbarque + @", 
    '" + retornoEmbarque.ItCodigo.Replace("'", "''") + @"', 
      " + retornoEmbarque.Qtde.ToString().Replace(",", ".") + @", 
      " + retornoEmbarque.PesoBruto.ToString().Replace(",", ".") + @", 
      " + retornoEmbarque.PesoLiq.ToString().Replace(",", ".") + @", 
     '" + Funcoes.getDataSql(DateTime.Now) + @"', 
      " + retornoEmbarque.NrEmbarque + @",
     '" + ds.Tables[0].Rows[i]["CdLote"].ToString().Replace("'", "''") + "')";

                DbConnEms2EspeW.Update(Sql, "ems2espe", "sqlserver");

                if (DbConnEms2EspeW.Erro.Count > 0)
                {
                    Erro.Add("Relatorios.EnviaRetornoEmbarque [Datasul - Inclusão]: " + DbConnEms2EspeW.Erro[0]);
                    return false;
                }

            }
            return true;
        }

    }
}
