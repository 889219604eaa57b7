// Runs one method of Relatorios from the command line and prints what it returns, then Erro:
//   dotnet run --project example -- RetornaComparativoEntradas 2026-12-13
// Arguments are string, int, or DateTime written yyyy-MM-dd. A DbAcessoProgress parameter gets
// the ERP write connection, as ArmazenaComparativoSaldo makes it.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using dba;
using SqlServerStandIn;
using WMS;

DbProviderFactories.RegisterFactory(TSqlFactory.Nome, TSqlFactory.Instance);

Relatorios relatorios = new Relatorios();
MethodInfo metodo = typeof(Relatorios).GetMethod(args[0]);
int n = 1;
object[] valores = metodo.GetParameters().Select(p =>
    p.ParameterType == typeof(DbAcessoProgress) ? new DbAcessoProgress("ems2espe", false, true, "sqlserver")
    : p.ParameterType == typeof(DateTime) ? DateTime.ParseExact(args[n++], "yyyy-MM-dd", CultureInfo.InvariantCulture)
    : Convert.ChangeType(args[n++], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();

object resultado = metodo.Invoke(relatorios, valores);

if (resultado is DataSet ds)
{
    foreach (DataTable tabela in ds.Tables)
    {
        Console.WriteLine(string.Join("\t", tabela.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
        foreach (DataRow linha in tabela.Rows)
            Console.WriteLine(string.Join("\t", linha.ItemArray));
    }
}
else
    Console.WriteLine(resultado ?? "null");

foreach (object erro in relatorios.Erro)
    Console.WriteLine("Erro: " + erro);
