namespace Transacoes.br.com.gardalix.WSLoginAssociadoSaturno
{
	using System.Web.Services;
	using System.Web.Services.Protocols;

	/// <summary>
	/// Proxy SOAP 1.1 do serviço web LoginAssociadoSaturno.asmx, como o gera uma referência web.
	/// </summary>
	[WebServiceBinding(Name = "LoginAssociadoSaturnoSoap", Namespace = "http://tempuri.org/")]
	public class LoginAssociadoSaturno : SoapHttpClientProtocol
	{
		[SoapDocumentMethod("http://tempuri.org/LoginAssociadoSaturno_Operation")]
		public string LoginAssociadoSaturno_Operation(string xml)
		{
			object[] resultados = this.Invoke("LoginAssociadoSaturno_Operation", new object[] { xml });
			return (string)resultados[0];
		}
	}
}
