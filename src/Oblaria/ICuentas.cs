using System.ServiceModel;
namespace Oblaria
{
    [ServiceContract(Namespace="http://Oblaria")]
    public interface ICuentas
    {
        /// <summary>
        /// Transfiere dinero de una cuenta a otra.
        /// </summary>
        /// <param name="origen">Número de cuenta de origen.
        /// </param> 
        /// <param name="destino">Número de cuenta de destino.
        /// </param>
        /// <param name="monto">Monto del debe y el haber.
        /// </param>
        [OperationContract(IsOneWay = false)]
        void Transferencia(string origen, string destino, decimal monto);

        [OperationContract]
        decimal Saldo(string cuenta);
    }
}
