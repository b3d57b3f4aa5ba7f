/*
 * Logs an associate in against one of two web services and copies the reply's data onto the given
 * Entidades.Associado. Both RealizaLoginSaturno and RealizaLoginTethys send the same LOGIN message
 * built by MontaXml, parse the XML reply into a DataSet, turn any mensagensErros table into an
 * exception, and read the respostaLogin table to decide the result. The Saturno path also rebuilds
 * the address, phone and e-mail lists, formatting CEP and phone numbers through FormataCEP and
 * FormataTelefoneSemDDD. Failures reach the caller as a plain Exception whose message starts with
 * a fixed prefix.
 */
using System;

namespace Transacoes
{
	/// <summary>
	/// Summary description for Login.
	/// </summary>
	public class Login
	{
		/// <summary>
		/// Returns true only when the reply's logado field is exactly S; the associado passed in is
		/// changed in place.
		/// </summary>
		public bool RealizaLoginSaturno(Entidades.Associado associado)
		{
		
			string xml = MontaXml(associado);
			bool logado = false;

			try
			{

				Transacoes.br.com.gardalix.WSLoginAssociadoSaturno.LoginAssociadoSaturno 
					wsSaturno = new Transacoes.br.com.gardalix.WSLoginAssociadoSaturno.LoginAssociadoSaturno();
				wsSaturno.Url=System.Configuration.ConfigurationManager.AppSettings["URLProviderSaturno"] + "LoginAssociadoSaturno.asmx";
				wsSaturno.Timeout = System.Threading.Timeout.Infinite;
				string resposta = wsSaturno.LoginAssociadoSaturno_Operation(xml);

				System.Data.DataSet data = new System.Data.DataSet();
			
				data.ReadXml(new System.IO.StringReader(resposta));
				
				if ( data.Tables.Contains("mensagensErros") )
				{

					string erro = "";
					for (int i = 0; i < data.Tables["mensagensErros"].Rows.Count; i++)
					{
						erro += data.Tables["mensagensErros"].Rows[i]["codigo"].ToString() + " - " +
								data.Tables["mensagensErros"].Rows[i]["mensagem"].ToString() + "\n" ;
					}

					// Thrown inside the try, so the outer catch wraps it and the caller sees the
					// prefix followed by the joined codigo - mensagem lines.
					throw new Exception(erro);

				}

				// A reply without a respostaLogin table, or with no rows in it, fails here and
				// also surfaces as the wrapped exception; only an uppercase S counts as logged in.
				logado = (data.Tables["respostaLogin"].Rows[0]["logado"].ToString() == "S");

				// Name and Uregi fields are filled only on success, while the address, phone and
				// e-mail blocks below run whatever logado is.
				if ( logado )
				{
					associado.Nome = data.Tables["respostaLogin"].Rows[0]["nome"].ToString();
					associado.CodUregi = data.Tables["respostaLogin"].Rows[0]["codUregi"].ToString();
					associado.NomeUregi = data.Tables["respostaLogin"].Rows[0]["nomeUregi"].ToString();
				}

				
				// Each list is replaced only when the reply has rows for it; otherwise whatever
				// the associado already held stays.
				if (data.Tables.Contains("endereco") && data.Tables["endereco"].Rows.Count > 0)
				{

					associado.Enderecos = new System.Collections.Generic.List<Entidades.Endereco>();

					foreach (System.Data.DataRow row in data.Tables["endereco"].Rows) 
					{

						Entidades.Endereco endereco = new Entidades.Endereco();

						endereco.Seq				= row["seq"].ToString();
						endereco.Logradouro			= row["logradouro"].ToString();
						endereco.NumLogradouro		= row["numLogradouro"].ToString();
						endereco.ComplLogradouro	= row["complLogradouro"].ToString();
						endereco.Bairro				= row["bairro"].ToString();
						endereco.UF					= row["uf"].ToString();
						endereco.CodCidade			= row["codCidade"].ToString();
						endereco.Cidade				= row["cidade"].ToString();
						endereco.Cep				= FormataCEP(row["cep"].ToString());
						endereco.PontoReferencia	= row["pontoReferencia"].ToString();
						
						associado.Enderecos.Add(endereco);

					}

				}

				if (data.Tables.Contains("telefone") && data.Tables["telefone"].Rows.Count > 0)
				{

					associado.Telefones = new System.Collections.Generic.List<Entidades.Telefone>();

					foreach (System.Data.DataRow row in data.Tables["telefone"].Rows) 
					{

						Entidades.Telefone telefone = new Entidades.Telefone();

						telefone.Tipo				= row["tipo"].ToString();
						telefone.DddTelefone		= row["dddTelefone"].ToString();
						telefone.NumTelefone		= FormataTelefoneSemDDD(row["numTelefone"].ToString());

						associado.Telefones.Add(telefone);

					}

				}

				// E-mails come from respostaEmail.email when that table has rows and the column;
				// otherwise the email table's email_text column is used, and if neither fits,
				// Emails is left unchanged.
				if (data.Tables.Contains("respostaEmail") && data.Tables["respostaEmail"].Rows.Count > 0 && data.Tables["respostaEmail"].Columns.Contains("email"))
				{

					associado.Emails = new System.Collections.Generic.List<Entidades.Email>();

					foreach (System.Data.DataRow row in data.Tables["respostaEmail"].Rows) 
					{

						Entidades.Email email = new Entidades.Email();

						email.EmailAssociado		= row["email"].ToString();

						associado.Emails.Add(email);

					}

				}
				else
				{
					if (data.Tables.Contains("email") && data.Tables["email"].Rows.Count > 0 && data.Tables["email"].Columns.Contains("email_text"))
					{

						associado.Emails = new System.Collections.Generic.List<Entidades.Email>();

						foreach (System.Data.DataRow row in data.Tables["email"].Rows) 
						{

							Entidades.Email email = new Entidades.Email();

							email.EmailAssociado		= row["email_text"].ToString();

							associado.Emails.Add(email);

						}

					}

				}

			}
			catch (Exception e)
			{
				// Only the message of the original exception is kept, so callers cannot tell its
				// type.
				throw new Exception("Problemas na execução do WebService. - " + e.Message);
			}

			return logado;
		}

		/// <summary>
		/// Drops hyphens and puts one back: under 5 digits the value is returned as is, 5 to 8
		/// digits split after the fourth (12345678 becomes 1234-5678), 9 or more after the fifth
		/// (912345678 becomes 91234-5678).
		/// </summary>
		private string FormataTelefoneSemDDD(string tel)
		{
			tel = tel.Replace("-", "");

			if (tel == "" || tel.Length < 5)
			{
				return tel;
			}

			if (tel.Length >= 5 && tel.Length < 9)
			{
				return tel.Substring(0, 4) + "-" + tel.Substring(4);
			}

			if (tel.Length >= 9)
			{
				return tel.Substring(0, 5) + "-" + tel.Substring(5);
			}

			return tel;
		}

		/// <summary>
		/// Drops hyphens and dots, then puts a hyphen after the fifth character when at least 6
		/// remain, e.g. 12.345-678 becomes 12345-678; shorter values come back without a hyphen.
		/// </summary>
		private string FormataCEP(string cep)
		{
			cep = cep.Replace("-", "").Replace(".", "");

			if (cep == "" || cep.Length < 6)
			{
				return cep;
			}
			
			if (cep.Length >= 6)
			{
				return cep.Substring(0, 5) + "-" + cep.Substring(5);
			}

			return cep;
		}

		/// <summary>
		/// Sends the same LOGIN message to the Tethys service, configured by URLProviderTethys, and
		/// on success fills name, salary and the optional loan and fund fields; no address, phone
		/// or e-mail data is read.
		/// </summary>
		public bool RealizaLoginTethys(Entidades.Associado associado)
		{
		
			string xml = MontaXml(associado);
			bool logado = false;

			try
			{

				Transacoes.br.com.gardalix.WSLoginAssociadoTethys.LoginAssociadoTethys 
					wsTethys = new Transacoes.br.com.gardalix.WSLoginAssociadoTethys.LoginAssociadoTethys();
				wsTethys.Url=System.Configuration.ConfigurationManager.AppSettings["URLProviderTethys"] + "LoginAssociadoTethys.asmx";
				wsTethys.Timeout = System.Threading.Timeout.Infinite;
				string resposta = wsTethys.LoginAssociadoTethys_Operation(xml);

				System.Data.DataSet data = new System.Data.DataSet();
			
				data.ReadXml(new System.IO.StringReader(resposta));
				
				if ( data.Tables.Contains("mensagensErros") )
				{

					string erro = "";
					for (int i = 0; i < data.Tables["mensagensErros"].Rows.Count; i++)
					{
						erro += data.Tables["mensagensErros"].Rows[i]["codigo"].ToString() + " - " +
								data.Tables["mensagensErros"].Rows[i]["mensagem"].ToString() + "\n" ;
					}

					throw new Exception(erro);

				}

				logado = (data.Tables["respostaLogin"].Rows[0]["logado"].ToString() == "S");

				if ( logado )
				{
					associado.Nome = data.Tables["respostaLogin"].Rows[0]["nome"].ToString();
					// Convert.ToDecimal parses with the current culture; a missing or unparsable
					// salario throws and is wrapped like any other failure.
					associado.Salario = Convert.ToDecimal(data.Tables["respostaLogin"].Rows[0]["salario"].ToString());
					// simularEmprestimo and fundos are optional: when the column is absent the
					// associado keeps its earlier values; simularEmprestimo is true for any casing
					// of TRUE.
					if (data.Tables["respostaLogin"].Columns.Contains("simularEmprestimo")) associado.SimularEmprestimo = (data.Tables["respostaLogin"].Rows[0]["simularEmprestimo"].ToString().ToUpper() == "TRUE");
					if (data.Tables["respostaLogin"].Columns.Contains("fundos")) associado.Fundos = data.Tables["respostaLogin"].Rows[0]["fundos"].ToString();
				}

			}
			catch (Exception e)
			{
				throw new Exception("Problemas na execução do WebService. - " + e.Message);
			}

			return logado;
		}


		/// <summary>
		/// Escapes XML special characters in a field value, as in Associado; null gives null.
		/// </summary>
		private static string EscapaXml(string valor)
		{
			return System.Security.SecurityElement.Escape(valor);
		}

		/// <summary>
		/// Unlike the maintenance builders, this message has no indentation, sends the CPF
		/// unstripped under cpf, and adds the birth date as yyyy-MM-dd. The hash input is the type,
		/// date, unpadded time, matricula, CPF and birth date concatenated in that order.
		/// </summary>
		private string MontaXml(Entidades.Associado associado)
		{
			string retorno = "";
			string forHash = "";
			DateTime agora = DateTime.Now;

			retorno  = "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>";
			retorno += "<mensagem>";
			retorno += "<cabecalho>";
			retorno += "<tipoTransacao>LOGIN</tipoTransacao>";
			forHash += "LOGIN";
			retorno += "<dataTransacao>" + agora.Year.ToString("0000") + "-" + agora.Month.ToString("00") + "-" + agora.Day.ToString("00") + "</dataTransacao>";
			forHash += agora.Year.ToString("0000") + "-" + agora.Month.ToString("00") + "-" + agora.Day.ToString("00");
			retorno += "<horaTransacao>" + agora.Hour.ToString() +  ":" + agora.Minute.ToString() + ":" + agora.Second.ToString() + "</horaTransacao>";
			forHash += agora.Hour.ToString() + ":" + agora.Minute.ToString() + ":" + agora.Second.ToString();
			retorno += "</cabecalho>";
			retorno += "<PortalParaSaturno>";
			retorno += "<login>";
			retorno += "<matricula>";
			retorno += EscapaXml(associado.Matricula.ToString());
			forHash += associado.Matricula.ToString();
			retorno += "</matricula>";
			retorno += "<cpf>";
			retorno += EscapaXml(associado.Cpf.ToString());
			forHash += associado.Cpf.ToString();
			retorno += "</cpf>";
			retorno += "<dataNascimento>";
			// Birth date parts are only digits and hyphens, so they are written without escaping.
			retorno += associado.DataNascimento.Year.ToString("0000") + "-" + associado.DataNascimento.Month.ToString("00") + "-" + associado.DataNascimento.Day.ToString("00");
			forHash += associado.DataNascimento.Year.ToString("0000") + "-" + associado.DataNascimento.Month.ToString("00") + "-" + associado.DataNascimento.Day.ToString("00");
			retorno += "</dataNascimento>";
			retorno += "</login>";
			retorno += "</PortalParaSaturno>";
			retorno += "<epilogo>";
			retorno += "<hash>" + Transacao.CalcularMD5Hash(forHash) + "</hash>";
			retorno += "</epilogo>";
			retorno += "</mensagem>";
		
			return retorno;
		}


	}
}
