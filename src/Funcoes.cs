using System;
using System.Globalization;

namespace Util
{
    /// <summary>
    /// Conversions of database values and dates into the forms the queries use. Results are the
    /// same under every culture, pt-BR included.
    /// </summary>
    public class Funcoes
    {
        /// <summary>
        /// The date as MM/dd/yyyy, the form CONVERT(…, 101) gives and SQL Server reads.
        /// </summary>
        public string getDataSql(DateTime data)
        {
            return data.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The date as yyyyMMdd, read the same under every SQL Server language setting.
        /// </summary>
        public string getDataSqlN(DateTime data)
        {
            return data.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A DateTime from a DateTime or a date text. DBNull, or what is no date, gives
        /// 1900-01-01, the null date of the queries.
        /// </summary>
        public DateTime convData(object valor)
        {
            DateTime data;
            if (valor is DateTime)
                return (DateTime)valor;

            if (DateTime.TryParse(getTexto(valor), CultureInfo.InvariantCulture, DateTimeStyles.None, out data))
                return data;

            return new DateTime(1900, 1, 1);
        }

        /// <summary>
        /// 0 for DBNull or for what is no number.
        /// </summary>
        public int getInt(object valor)
        {
            int numero;
            if (int.TryParse(getTexto(valor), NumberStyles.Integer, CultureInfo.InvariantCulture, out numero))
                return numero;

            return 0;
        }

        /// <summary>
        /// 0 for DBNull or for what is no number.
        /// </summary>
        public decimal getDec(object valor)
        {
            decimal numero;
            if (decimal.TryParse(getTexto(valor), NumberStyles.Number, CultureInfo.InvariantCulture, out numero))
                return numero;

            return 0;
        }

        /// <summary>
        /// "" for DBNull, otherwise the value's own text.
        /// </summary>
        public string getString(object valor)
        {
            return Convert.ToString(valor);
        }

        private string getTexto(object valor)
        {
            return Convert.ToString(valor, CultureInfo.InvariantCulture);
        }
    }
}
