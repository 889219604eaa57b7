/*
 * Exercises the jobs of Relatorios against rows written through DbAcesso and DbAcessoProgress into
 * the wms, sqlserver and ems2espe databases, comparing the results as sorted text. The static
 * constructor registers TSqlFactory, so the providerName in App.config resolves to it, and sets
 * pt-BR before any test runs. The instance constructor, which xUnit runs once per test, truncates
 * the seeded tables. Each test then seeds rows with Estoque or Embarques, calls one Relatorios
 * method, and reads back either its DataSet or the ems2espe tables through Le. Jobs that depend on
 * the clock run inside NaHora, which moves the process's time zone for the duration.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using dba;
using SqlServerStandIn;
using Util;
using WMS;
using Xunit;

namespace WMS.Tests
{
    /// <summary>
    /// Every job of Relatorios on rows put into the SQL Server stand-in, under pt-BR. The tests share
    /// its databases, so they sit in one class and run one at a time; each starts from empty tables.
    /// </summary>
    public class RelatoriosTests
    {
        /// <summary>
        /// A new instance per test means R's Erro list starts empty and holds only what that test's
        /// calls leave in it.
        /// </summary>
        private readonly Relatorios R = new Relatorios();
        /// <summary>
        /// The constructor only links Erro to the inner DbAcesso's list; the names passed here are
        /// not kept, so each Update or ExecSql call names its own database and connection entry.
        /// </summary>
        private readonly DbAcessoProgress W = new DbAcessoProgress("ems2espe", false, true, "sqlserver");
        /// <summary>
        /// Static field initializers run before the static constructor body, so this is formatted
        /// before pt-BR is set; the result is the same because the format holds only digits and
        /// hyphens.
        /// </summary>
        private static readonly string Hoje = DateTime.Today.ToString("yyyy-MM-dd");

        static RelatoriosTests()
        {
            // Without this, DbProviderFactories.GetFactory in DbAcesso.Executa cannot find the
            // provider that App.config names, and every Grava would fail its assertions.
            DbProviderFactories.RegisterFactory(TSqlFactory.Nome, TSqlFactory.Instance);
            // Threads with no culture of their own then format with comma decimals and day-first
            // dates, which is what FuncoesSobPtBR and the invariant formatting in Valores guard
            // against.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("pt-BR");
        }

        public RelatoriosTests()
        {
            // TRUNCATE with a list of tables is PostgreSQL syntax; TSqlCommand leaves it as
            // written because it contains none of the constructs it rewrites.
            Grava("wms", "TRUNCATE ProdutosWMS, OrdensServico, ItensOSEntrada, TicketsOSEntrada, EnderecosDepositos, " +
                         "ProgramacaoSaidas, ItensProgramacaoSaida, ItensOsSaida, OperacoesOS");
            Grava("sqlserver", "TRUNCATE ldp_item, ldp_familia, ldp_fam_comerc, ldp_ld_ext_item, ldp_saldo_estoque, " +
                               "ldp_movto_estoq, ldp_devol_cli, ldp_ld_ext_docum_est, wms_compara_saldo_datasul");
            // The bracketed names become double-quoted identifiers in TSqlCommand, which keeps the
            // hyphens from being read as minus signs.
            Grava("ems2espe", "TRUNCATE pub.[ld-os-wms], pub.[ld-estoque-wms], pub.[ld-retorno-embarque-wms], " +
                              "pub.[ld-estoque-rensabex], pub.[ld-estoque-wms-ticket]");
        }

        /// <summary>
        /// DbAcesso never throws, so a failing setup statement would otherwise go unnoticed; this
        /// asserts both error lists empty after each write.
        /// </summary>
        private void Grava(string banco, string sql)
        {
            DbAcesso db = new DbAcesso();
            // The ems2espe tables are reached by naming database ems2espe on the sqlserver entry,
            // which only DbAcessoProgress's calls can do.
            if (banco == "ems2espe")
                W.Update(sql, banco, "sqlserver");
            else
                db.execQueryUpdate(sql, banco);
            // W.Erro holds whatever W's most recent call left in it, even when this write went
            // through db.
            Assert.Empty(W.Erro);
            Assert.Empty(db.Erros);
        }

        /// <summary>
        /// The rows of Tables[0] as "a:b:c" texts of the given columns, sorted; none for null.
        /// </summary>
        private static string[] Valores(DataSet ds, params string[] colunas)
        {
            if (ds == null)
                return new string[0];
            // Decimals drop trailing zeros, so a stored 10.00 reads as "10" and 19.50 as "19.5".
            // DBNull becomes "", which gives rows like "102:5:10:". The ordinal sort puts "10:…"
            // before "1:::::" because '0' sorts below ':'.
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => string.Join(":", colunas.Select(c => r[c] switch
            {
                decimal d => d.ToString("0.##", CultureInfo.InvariantCulture),
                DateTime t => t.ToString("yyyy-MM-dd"),
                object o => Convert.ToString(o, CultureInfo.InvariantCulture)
            }))).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        private string[] Le(string tabela, params string[] colunas)
        {
            // The table name goes in brackets so that hyphenated names such as ld-estoque-wms
            // reach PostgreSQL quoted.
            return Valores(W.ExecSql("SELECT * FROM pub.[" + tabela + "]", "ems2espe", "sqlserver"), colunas);
        }

        /// <summary>
        /// Runs acao while DateTime.Now is at the given hour: TZ is set to a whole-hour zone.
        /// </summary>
        private static void NaHora(int hora, Action acao)
        {
            // Example: hora 7 at 22:00 UTC gives (7 − 22 + 24) % 24 = 9, and Etc/GMT-9 is UTC+9
            // because the Etc names invert the sign, so local time is 7:00.
            int deslocamento = (hora - DateTime.UtcNow.Hour + 24) % 24;
            // Offsets above 14 are moved to the negative side (15…23 become −9…−1), which keeps
            // the zone within the range the Etc zones cover, Etc/GMT+12 to Etc/GMT-14. Example:
            // hora 5 at 10:00 UTC gives 19, then −5, so Etc/GMT+5 is used.
            if (deslocamento > 14)
                deslocamento -= 24;
            string tz = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", deslocamento >= 0 ? "Etc/GMT-" + deslocamento : "Etc/GMT+" + -deslocamento);
            // TimeZoneInfo.Local is cached; clearing it makes DateTime.Now and DateTime.Today read
            // the new TZ. Only the hour moves, because every zone used is a whole number of hours
            // from UTC.
            TimeZoneInfo.ClearCachedData();
            try
            {
                acao();
            }
            finally
            {
                // When TZ was unset beforehand, passing null removes the variable again.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        /// <summary>
        /// Stock of branch 3: item 012155 in lots L1 and L2 with tickets made 10, 50 and 80 days
        /// ago, 021099 made 20 days ago, 030001 with one ticket of no manufacture date. All expire
        /// in 15 days. Ticket 102 has no position, and 104 and 105 a position with no address.
        /// </summary>
        private void Estoque()
        {
            // Dates are written with current_date so the ages stay 10, 50 and 80 days whenever the
            // tests run. Item 040001 has no entry rows at all.
            Grava("wms", @"INSERT INTO ProdutosWMS VALUES (1,'012155','Lasanha','CX',1,100,2,2.2,1),
                (1,'021099','Nhoque','CX',1,100,1.5,1.6,1), (1,'030001','Sopa','CX',1,0,1,1.1,1), (1,'040001','Velho','CX',1,10,1,1,0);
              INSERT INTO OrdensServico VALUES (10,3,current_date + time '10:00',current_date - 1,'NF 1º 123','',1,0);
              INSERT INTO ItensOSEntrada VALUES (10,1,1,'012155','L1',1,current_date+15,10,22,20,4),
                (10,2,1,'012155','L2',1,current_date+15,5,11,10,0), (10,3,1,'021099','L3',1,current_date+15,4,6.4,6,0),
                (10,4,1,'030001','L4',1,current_date+15,2,2.2,2,0);
              INSERT INTO TicketsOSEntrada VALUES (10,1,100,4,1,0,current_date-10,'A',1,1,1), (10,1,101,6,0,2,current_date-50,'A',1,1,2),
                (10,2,102,5,0,0,current_date-80,'A',null,null,null), (10,3,103,4,0,0,current_date-20,'A',1,1,1),
                (10,4,104,1,0,0,null,'B',2,2,2), (10,4,105,1,0,0,current_date-5,'B',2,2,2), (10,4,106,1,0,1,null,'A',1,1,1);
              INSERT INTO EnderecosDepositos VALUES ('A',1,1,1,'A-01'), ('A',1,1,2,'A-02')");
            // 050001 exists in the item table but has no WMS stock, which is what makes it appear
            // with zero WMS quantities in the comparisons.
            Grava("sqlserver", @"INSERT INTO ldp_item VALUES ('012155','Lasanha',5,50,72,1), ('021099','Nhoque',6,60,72,1),
                ('030001','Sopa',5,50,72,1), ('050001','Molho',7,70,72,1);
              INSERT INTO ldp_familia VALUES (5,'Massas'), (6,'Sopas');
              INSERT INTO ldp_ld_ext_item VALUES ('012155','VAREJO'), ('021099','FOOD'), ('030001','FOOD')");
        }

        /// <summary>
        /// Shipment 7788 of item 012155 from lots L1 and L2, and a plan code of 32 characters that
        /// is no number, both concluded today.
        /// </summary>
        private void Embarques()
        {
            Estoque();
            // The second plan code is 32 characters and not numeric;
            // EqualizaRetornoEmbarqueSemDuplicar shows it cut to its first 30 characters, ending
            // "-XY".
            Grava("wms", @"INSERT INTO ProgramacaoSaidas VALUES (500,1,'7788',current_date + time '15:00'),
                (501,1,'PLANO-0123456789-0123456789-XYZW',current_date + time '16:00');
              INSERT INTO ItensProgramacaoSaida VALUES (500,1,1,'012155'), (501,1,1,'021099');
              INSERT INTO ItensOsSaida VALUES (900,500,1,10,1,2,4.4,4), (900,500,1,10,2,1,2.2,2), (901,501,1,10,3,1,1.6,1.5);
              INSERT INTO OperacoesOS VALUES (10,current_date + time '11:00')");
        }

        [Fact]
        public void TicketsSemDataFabricacao()
        {
            Estoque();
            // Ticket 104's position B,2,2,2 has no row in EnderecosDepositos, hence the empty
            // address; ticket 106 also lacks a manufacture date but is not expected.
            Assert.Equal(new[] { "104:030001:" }, Valores(R.RetornaTicketsSemDataFabricacao(), "CdTicket", "CdProduto", "endereco"));
        }

        [Fact]
        public void TicketsSemEndereco()
        {
            Estoque();
            Assert.Equal(new[] { "102:5:10" }, Valores(R.RetornaTicketsSemDataEndereco(), "CdTicket", "Qtde", "Peso"));
        }

        [Fact]
        public void ListaProdutosWmsFiltraSoComOsDoisLimites()
        {
            Estoque();
            Assert.Equal(new[] { "021099", "030001" }, Valores(R.ListaProdutosWms("020000", "039999"), "CdProduto"));
            // With the upper bound empty the range is not applied; 040001 appears in neither
            // result.
            Assert.Equal(new[] { "012155", "021099", "030001" }, Valores(R.ListaProdutosWms("020000", ""), "CdProduto"));
        }

        [Fact]
        public void TempoPratosProntosPorFaixaFamiliaEBanco()
        {
            Estoque();
            Grava("sqlserver", "INSERT INTO ldp_fam_comerc VALUES (50,'Massas'), (1130,'Fora')");
            Assert.Equal(new[] { "50:Massas" }, Valores(R.RetornaFamilias("sqlserver"), "fmCodCom", "descricao"));

            // The second argument picks tickets by age: 2 gives only the one made 10 days ago, 3
            // the 50-day one, 4 the 80-day one plus 030001, and 1 all of them with Qtde and Peso.
            Assert.Equal(new[] { "012155:10" }, Valores(R.RetornaTempoPratosProntos(50, 2, "sqlserver"), "CdProduto", "PercVidaUtil"));
            Assert.Equal(new[] { "012155:50" }, Valores(R.RetornaTempoPratosProntos(50, 3, "sqlserver"), "CdProduto", "PercVidaUtil"));
            Assert.Equal(new[] { "012155:80", "030001:101" }, Valores(R.RetornaTempoPratosProntos(50, 4, "sqlserver"), "CdProduto", "PercVidaUtil"));
            Assert.Equal(new[] { "012155:10:4:8", "012155:50:4:8", "012155:80:5:10", "030001:101:1:1" },
                Valores(R.RetornaTempoPratosProntos(50, 1, "sqlserver"), "CdProduto", "PercVidaUtil", "Qtde", "Peso"));
            // A family of −1 applies no family filter, so 021099 of family 6 shows up beside
            // 012155.
            Assert.Equal(new[] { "012155:10", "021099:20" }, Valores(R.RetornaTempoPratosProntos(-1, 2, "sqlserver"), "CdProduto", "PercVidaUtil"));
            Assert.Equal(new[] { "030001:101" }, Valores(R.RetornaTempoPratosProntos(-1, 1, "cavalo"), "CdProduto", "PercVidaUtil"));
        }

        [Fact]
        public void TempoPratosProntosPelaValidadeDaEntrada()
        {
            Estoque();
            // The expectations match the days since manufacture divided by the days from
            // manufacture to expiry, rounded up: tickets made 10, 50 and 80 days ago expire in 15
            // days, giving 10/25 = 40, 50/65 ≈ 76.9 → 77 and 80/95 ≈ 84.2 → 85; 030001's ticket of
            // 5 days gives 5/20 = 25.
            Assert.Equal(new[] { "012155:40:25", "012155:77:65", "012155:85:95", "030001:25:20" },
                Valores(R.RetornaTempoPratosProntosValidadeOs(50, 1), "CdProduto", "PercVidaUtil", "NrDiasValidade"));
        }

        [Fact]
        public void TempoPratosProntosPorEspecieCanalEFamilia()
        {
            Estoque();
            // 021099's 20 days out of 35 is about 57.1, which appears as 58. FOOD keeps the two
            // items that ldp_ld_ext_item tags FOOD, and a first argument of 5 keeps those whose
            // ldp_item family is 5.
            Assert.Equal(new[] { "012155:40", "012155:77", "012155:85", "021099:58", "030001:25" },
                Valores(R.RetornaTempoPratosProntosValidadeOsPorEspecie(0, 1, "TODOS"), "CdProduto", "PercVidaUtil"));
            Assert.Equal(new[] { "021099:58", "030001:25" },
                Valores(R.RetornaTempoPratosProntosValidadeOsPorEspecie(0, 1, "FOOD"), "CdProduto", "PercVidaUtil"));
            Assert.Equal(new[] { "012155:40", "012155:77", "012155:85", "030001:25" },
                Valores(R.RetornaTempoPratosProntosValidadeOsPorEspecie(5, 1, "TODOS"), "CdProduto", "PercVidaUtil"));
            Assert.Equal(new[] { "012155:40", "012155:77", "012155:85", "021099:58" },
                Valores(R.RetornaTempoPratosProntosValidadeOsPorEspecie(0, 2, "TODOS"), "CdProduto", "PercVidaUtil"));

            DataTable familias = R.RetornaFamiliasPorEspecie("sqlserver").Tables[0];
            // These two assertions compare the rows in the order returned, not sorted, so the
            // catch-all row must come last.
            Assert.Equal(new[] { "Massas", "Sopas", "Todos" }, familias.Rows.Cast<DataRow>().Select(r => r["descricao"].ToString()));
            DataTable canais = R.RetornaCanalItemPorEspecie("sqlserver").Tables[0];
            Assert.Equal(new[] { "FOOD", "VAREJO", "TODOS" }, canais.Rows.Cast<DataRow>().Select(r => r["canalItem"].ToString()));
        }

        [Fact]
        public void Auditoria()
        {
            Estoque();
            // The addresses come from EnderecosDepositos by position; tickets 102, 104 and 105
            // have none, and 106 is not listed.
            Assert.Equal(new[] { "100:3:6:A-01", "101:4:8:A-02", "102:5:10:", "103:4:6:A-01", "104:1:1:", "105:1:1:" },
                Valores(R.Auditoria(W), "Ticket", "qtdeCx", "qtdeKg", "DsApelido"));
        }

        private void SaldoDatasul()
        {
            Grava("sqlserver", @"INSERT INTO ldp_saldo_estoque VALUES ('012155',1,'AC1','X',30), ('012155',1,'MPC','MKT',5),
                ('021099',1,'MPC','OUTRO',9), ('050001',1,'ACA','GC',7)");
        }

        [Fact]
        public void ComparativoSaldoPoeODatasulNoPrimeiroLote()
        {
            Estoque();
            SaldoDatasul();
            DataSet ds = R.RetornaComparativoSaldo();
            // 012155's 30 and 5 add to 35 on one of its two lot rows while the other shows 0;
            // 021099's 9 is not counted; 050001, with no WMS stock, appears with 7.
            Assert.Equal(new[] { "012155:0", "012155:35", "021099:0", "030001:0", "050001:7" }, Valores(ds, "ItCodigo", "SaldoDatasul"));
            // SaldoWMS matches the entry row's last two values: L1 is 20 − 4 = 16 and L2 is 10 − 0
            // = 10.
            Assert.Equal(new[] { "012155:10:L2", "012155:16:L1", "021099:6:L3", "030001:2:L4", "050001:0:0" },
                Valores(ds, "ItCodigo", "SaldoWMS", "CdLote"));
        }

        [Fact]
        public void ArmazenaComparativoSaldoForaDas7ERelê()
        {
            Estoque();
            SaldoDatasul();
            NaHora(7, () =>
            {
                // At 7:00 the call reports success but leaves no frozen comparison for today.
                Assert.True(R.ArmazenaComparativoSaldo());
                Assert.Null(R.RetornaComparativoSaldoCongelado(DateTime.Today));
            });
            NaHora(8, () =>
            {
                Assert.True(R.ArmazenaComparativoSaldo());
                // A second run in the same hour still yields one row per item below rather than a
                // doubled set; 012155 is 16 + 10 = 26 against 35.
                Assert.True(R.ArmazenaComparativoSaldo());
                Assert.Equal(new[] { "012155:26:35", "021099:6:0", "030001:2:0", "050001:0:7" },
                    Valores(R.RetornaComparativoSaldoCongelado(DateTime.Today), "ItCodigo", "SaldoWMS", "SaldoDatasul"));
                Assert.Null(R.RetornaComparativoSaldoCongelado(DateTime.Today.AddDays(-1)));
                Assert.Empty(R.Erro);
            });
            // The per-lot snapshot written by these runs stays after the time zone is restored.
            Assert.Equal(new[] { "012155:L1:16", "012155:L2:10", "021099:L3:6", "030001:L4:2", "050001:0:0" },
                Le("ld-estoque-wms", "it-codigo", "lote", "qtidade-atu"));
        }

        [Fact]
        public void FamiliaDoItem()
        {
            Estoque();
            Assert.Equal("Massas", R.getFamiliaItem("012155"));
            // An unknown item yields an empty string, not null.
            Assert.Equal("", R.getFamiliaItem("999999"));
        }

        [Fact]
        public void ComparativoEntradasTiraDevolucoesTipo2()
        {
            Estoque();
            Grava("sqlserver", @"INSERT INTO ldp_movto_estoq VALUES ('012155',1,'AC1','',current_date,1,1,'NF9','510101',40),
                ('012155',1,'AC1','',current_date,1,20,'D1','120101',5), ('012155',1,'MPC','MKT',current_date,1,20,'D3','120103',3),
                ('050001',1,'AC1','',current_date,1,1,'NF8','510101',4);
              INSERT INTO ldp_devol_cli VALUES ('012155',1,7,'D1','1','120101',current_date), ('012155',1,7,'D3','1','120103',current_date);
              INSERT INTO ldp_ld_ext_docum_est VALUES (7,'D1','1','120101',2), (7,'D3','1','120103',1)");

            // 012155's ERP side is 40 + 3 = 43; the 5 of document D1 is left out, D1 being the one
            // whose ldp_ld_ext_docum_est row ends in 2. The WMS side is 20 + 10 = 30.
            Assert.Equal(new[] { "012155:30:43", "021099:6:0", "030001:2:0", "050001:0:4" },
                Valores(R.RetornaComparativoEntradas(DateTime.Today), "ItCodigo", "qtdeWMS", "qtdeDatasul"));
            Assert.Equal(new[] { "D3*", "NF9" }, Valores(R.RetornaEntradasDatasul(DateTime.Today, "012155"), "NroDocto"));
            Assert.Equal(new[] { "10:10", "10:20" }, Valores(R.RetornaEntradasWMS(DateTime.Today, "012155"), "CdOrdemServico", "QtPesoLiquido"));
        }

        [Fact]
        public void ConsultaQueFalhaDaNuloComErro()
        {
            // Renaming the table makes the query fail; the finally block renames it back, or the
            // next constructor's TRUNCATE of ldp_devol_cli would fail every later test.
            Grava("sqlserver", "ALTER TABLE ldp_devol_cli RENAME TO ldp_devol_cli_fora");
            try
            {
                Assert.Null(R.RetornaEntradasDatasul(DateTime.Today, "012155"));
                // The message is prefixed with the method name and a bracketed source tag before
                // the driver's own text.
                Assert.StartsWith("Relatorios.RetornaEntradasDatasul [Datasul]: ", (string)Assert.Single(R.Erro));
            }
            finally
            {
                Grava("sqlserver", "ALTER TABLE ldp_devol_cli_fora RENAME TO ldp_devol_cli");
            }
        }

        [Fact]
        public void EnviaRetornoEmbarqueSubstituiSoOEmbarqueValido()
        {
            Embarques();
            // Rows for OS 1 and 2 are seeded so the test can show they survive while 7788's rows
            // are replaced.
            Grava("ems2espe", "INSERT INTO pub.[ld-retorno-embarque-wms] ([nr-os-wms], [nr-embarque]) VALUES (1,9999), (2,0)");

            Assert.False(R.EnviaRetornoEmbarque("9999"));
            Assert.False(R.EnviaRetornoEmbarque("PLANO-0123456789-0123456789-XYZW"));
            Assert.Contains("Relatorios.EnviaRetornoEmbarque [Datasul - Exclusão]: Embarque inválido", R.Erro.ToArray());
            Assert.True(R.EnviaRetornoEmbarque("7788"));
            // Repeating the call leaves one row per lot, not two, as the expected list shows.
            Assert.True(R.EnviaRetornoEmbarque("7788"));
            Assert.Equal(new[] { "1:9999::::", "2:0::::", "500:7788:012155:L1:2:" + Hoje, "500:7788:012155:L2:1:" + Hoje },
                Le("ld-retorno-embarque-wms", "nr-os-wms", "nr-embarque", "it-codigo", "lote", "qtde", "dt-retorno"));
        }

        [Fact]
        public void EqualizaRetornoEmbarqueSemDuplicar()
        {
            Embarques();
            Assert.True(R.EqualizaRetornoEmbarque(W, new DbAcessoProgress("ems2espe", false, false, "sqlserver"), DateTime.Today));
            Assert.True(R.EqualizaRetornoEmbarque(W, new DbAcessoProgress("ems2espe", false, false, "sqlserver"), DateTime.Today));
            // The plan code, not being numeric, gives 0 for nr-embarque and cdd-embarq, and its 32
            // characters are cut to the first 30 in nr-pedido.
            Assert.Equal(new[] { "500:7788:7788:7788:012155:L1:2", "500:7788:7788:7788:012155:L2:1", "501:PLANO-0123456789-0123456789-XY:0:0:021099:L3:1" },
                Le("ld-retorno-embarque-wms", "nr-os-wms", "nr-pedido", "nr-embarque", "cdd-embarq", "it-codigo", "lote", "qtde"));
        }

        [Fact]
        public void EnviaOSEntradaSaidaSubstituiDesdeODia()
        {
            Embarques();
            Grava("ems2espe", "INSERT INTO pub.[ld-os-wms] ([nr-os-wms], [dt-trans]) VALUES (1,current_date - 10), (2,current_date)");
            Assert.True(R.EnviaOSEntradaSaidaWmsParaDatasul(W, DateTime.Today.AddDays(-1)));
            Assert.True(R.EnviaOSEntradaSaidaWmsParaDatasul(W, DateTime.Today.AddDays(-1)));
            // The OS 1 row, dated before the given day, is kept, while OS 2 is gone. Entry OS 10
            // gives one row per item, with 012155's two lots adding to 15, and shipment 500's lot
            // quantities 2 + 1 give 3.
            Assert.Equal(new[] { "10:NF1123:NF 1º 123:012155:15:E", "10:NF1123:NF 1º 123:021099:4:E", "10:NF1123:NF 1º 123:030001:2:E", "1:::::",
                    "500:7788:7788:012155:3:S", "501:PLANO-0123456789-0123456789-XYZW:PLANO-0123456789-0123456789-XYZW:021099:1:S" },
                Le("ld-os-wms", "nr-os-wms", "nr-docto", "nr-docto-wms", "it-codigo", "qtde", "tipo-trans"));
        }

        [Fact]
        public void EnviaEstoqueWmsDatasulInsereDepoisAtualiza()
        {
            Estoque();
            DbAcessoProgress leitura = new DbAcessoProgress("ems2espe", false, false, "sqlserver");
            Assert.True(R.EnviaEstoqueWmsDatasul(W, DateTime.Today, leitura));
            Assert.Equal(new[] { "012155:26", "021099:6", "030001:2" }, Le("ld-estoque-wms", "it-codigo", "qtidade-atu"));

            Grava("wms", "UPDATE ItensOSEntrada SET QtPesoLiquidoSaidas = 10.5 WHERE CdLote = 'L1'");
            Assert.True(R.EnviaEstoqueWmsDatasul(W, DateTime.Today, leitura));
            // Setting L1's last entry value to 10.5 gives 20 − 10.5 = 9.5, plus L2's 10 = 19.5;
            // the second run updates the existing rows and stamps today's date.
            Assert.Equal(new[] { "012155:" + Hoje + ":19.5", "021099:" + Hoje + ":6", "030001:" + Hoje + ":2" },
                Le("ld-estoque-wms", "it-codigo", "dt-estoque", "qtidade-atu"));
        }

        [Fact]
        public void EnviaEstoqueWmsPorTicket()
        {
            Estoque();
            Assert.True(R.EnviaEstoqueWmsPorTicketParaDatasul(W));
            // Ticket 106 is not sent; 102, 104 and 105 go out with empty deposit and location, as
            // they have no address.
            Assert.Equal(new[] { "100:012155:3:6:A:A-01", "101:012155:4:8:A:A-02", "102:012155:5:10::", "103:021099:4:6:A:A-01", "104:030001:1:1::", "105:030001:1:1::" },
                Le("ld-estoque-wms-ticket", "ticket", "it-codigo", "qtde-cx", "qtde-kg", "cd-deposito", "cd-localiz"));
        }

        [Fact]
        public void EnviaEstoqueWmsParaDatasulSoAs5()
        {
            Estoque();
            Grava("ems2espe", "INSERT INTO pub.[ld-estoque-rensabex] ([it-codigo]) VALUES ('X')");
            NaHora(6, () => Assert.True(R.EnviaEstoqueWmsParaDatasul(W)));
            // At 6:00 the call succeeds but the table is untouched, so the seeded row X is still
            // the only one.
            Assert.Equal(new[] { "X::::" }, Le("ld-estoque-rensabex", "it-codigo", "fabricacao", "qtde-cx", "qtde-kg", "localizacao"));

            NaHora(5, () => Assert.True(R.EnviaEstoqueWmsParaDatasul(W)));
            string Dia(int dias) => DateTime.Today.AddDays(dias).ToString("yyyy-MM-dd");
            // At 5:00 the table is replaced: X is gone and each sent ticket has its own row.
            // Ticket 104's missing manufacture date appears as 1900-01-01, the null date that
            // convData returns.
            Assert.Equal(new[] { "012155:" + Dia(-80) + ":5:10:AC1", "012155:" + Dia(-50) + ":4:8:AC1", "012155:" + Dia(-10) + ":3:6:AC1",
                    "021099:" + Dia(-20) + ":4:6:AC1", "030001:1900-01-01:1:1:AC1", "030001:" + Dia(-5) + ":1:1:AC1" },
                Le("ld-estoque-rensabex", "it-codigo", "fabricacao", "qtde-cx", "qtde-kg", "localizacao"));
        }

        [Fact]
        public void FuncoesSobPtBR()
        {
            Funcoes f = new Funcoes();
            // Month first even under pt-BR, which would put the day first.
            Assert.Equal("03/05/2026", f.getDataSql(new DateTime(2026, 3, 5)));
            Assert.Equal("20260305", f.getDataSqlN(new DateTime(2026, 3, 5)));
            Assert.Equal(0, f.getInt("7788-A"));
            Assert.Equal(0m, f.getDec("abc"));
            // The invariant text of 1.5m is "1.5"; pt-BR text would be "1,5", which
            // NumberStyles.Number with the invariant culture would not read as 1.5.
            Assert.Equal(1.5m, f.getDec(1.5m));
            Assert.Equal(new DateTime(1900, 1, 1), f.convData(DBNull.Value));
        }
    }
}
