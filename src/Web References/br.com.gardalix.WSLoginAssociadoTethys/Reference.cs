namespace Transacoes.br.com.gardalix.WSLoginAssociadoTethys
{
	using System.Web.Services;
	using System.Web.Services.Protocols;

	/// <summary>
	/// Proxy SOAP 1.1 do serviço web LoginAssociadoTethys.asmx, como o gera uma referência web.
	/// </summary>
	[WebServiceBinding(Name = "LoginAssociadoTethysSoap", Namespace = "http://tempuri.org/")]
	public class LoginAssociadoTethys : SoapHttpClientProtocol
	{
		[SoapDocumentMethod("http://tempuri.org/LoginAssociadoTethys_Operation")]
		public string LoginAssociadoTethys_Operation(string xml)
		{
			object[] resultados = this.Invoke("LoginAssociadoTethys_Operation", new object[] { xml });
			return (string)resultados[0];
		}
	}
}
