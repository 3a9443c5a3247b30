/*
 * Keeps balances in one static in-memory dictionary shared by every service instance, seeded with
 * six accounts of 1000. Transfers change two entries under a lock.
 */
using System.Collections.Generic;
namespace Oblaria
{
    public class ServicioCuentas : ICuentas
    {
        static IDictionary<string, decimal> cuentas;

        static ServicioCuentas() {
            cuentas = new Dictionary<string, decimal>();

            cuentas.Add("10", 1000);
            cuentas.Add("20", 1000);
            cuentas.Add("30", 1000);
            cuentas.Add("40", 1000);
            cuentas.Add("50", 1000);
            cuentas.Add("60", 1000);
        }
        #region ICuentas Members

        public void Transferencia(string origen, string destino, decimal monto)
        {
            lock (cuentas)
            {
                // An unknown destination throws here before any balance changes. An unknown origin
                // throws on the read below. Example: moving 300 from "10" to "20" gives 700 and
                // 1300.
                if (!cuentas.ContainsKey(destino))
                    throw new KeyNotFoundException(destino);
                cuentas[origen] = cuentas[origen] - monto;
                cuentas[destino] = cuentas[destino] + monto;
            }
        }

        public decimal Saldo(string cuenta)
        {
            return cuentas[cuenta];
        }

        #endregion
    }
}
