/*
 * Sends updates of an associate's e-mail, phone, address or Uregi value to the
 * LoginAssociadoSaturno web service and returns any error text the service reports. Each public
 * RealizaManutancao* method builds a request with its matching MontaXml* builder and hands it to
 * RealizaManutancao, which makes the call and reads the reply. Every builder writes the same
 * envelope: a header with the transaction type, date and time, a body under
 * PortalParaSaturno/atualizaDados, and an epilogue whose hash is taken over the unescaped field
 * values joined in element order. The class keeps no fields, so calls are independent of each
 * other.
 */
namespace Transacoes
{
	using System;
	
	/// <summary>
	/// Descrição resumida de Associado.
	/// </summary>
	public class Associado
	{
		/// <summary>
		/// Posts the XML to the service and loads the reply into a DataSet. Returns one "codigo -
		/// mensagem" line per row of a mensagensErros table, each ending in a newline, or an empty
		/// string when the reply has no such table, so an empty result means the reply reported no
		/// errors. Network, SOAP and XML parsing failures are not turned into error text but reach
		/// the caller as exceptions.
		/// </summary>
		private string RealizaManutancao(string envio)
		{
			string erros = "";

			try
			{
		
				Transacoes.br.com.gardalix.WSLoginAssociadoSaturno.LoginAssociadoSaturno wsSaturno = new Transacoes.br.com.gardalix.WSLoginAssociadoSaturno.LoginAssociadoSaturno();
				// The page name is appended directly to the URLProviderSaturno setting, so that
				// setting must end with a path separator.
				wsSaturno.Url=System.Configuration.ConfigurationManager.AppSettings["URLProviderSaturno"] + "LoginAssociadoSaturno.asmx";
				wsSaturno.Timeout = System.Threading.Timeout.Infinite;
				string resposta = wsSaturno.LoginAssociadoSaturno_Operation(envio);

				System.Data.DataSet data = new System.Data.DataSet();
				data.ReadXml(new System.IO.StringReader(resposta));

				// A reply whose mensagensErros table has no rows also yields an empty string.
				if ( data.Tables.Contains("mensagensErros") )
				{
					for (int i = 0; i < data.Tables["mensagensErros"].Rows.Count; i++)
					{
						erros += data.Tables["mensagensErros"].Rows[i]["codigo"].ToString() + " - " +
									data.Tables["mensagensErros"].Rows[i]["mensagem"].ToString() + "\n";
					}
				}
			}
			catch (Exception e)
			{
				throw e;
			}

			return erros;
		}

		/// <summary>
		/// Builds the SALVA_EMAIL_ATUAL request and returns the service's error text, empty when
		/// none was reported.
		/// </summary>
		public string RealizaManutancaoEmail(Entidades.Associado associado, string antigoEmail, string novoEmail)
		{
			string xml = MontaXmlEmail(associado, antigoEmail, novoEmail);
			return RealizaManutancao(xml);
		}

		/// <summary>
		/// Writes the XML and the hash input from the same values in the same order; any field
		/// added here must be appended to both, or the hash no longer matches the body.
		/// </summary>
		private string MontaXmlEmail(Entidades.Associado associado, string antigoEmail, string novoEmail)
		{
			string retorno = "";
			string forHash = "";
			// DateTime.Now is read once so the date and time in the header and in the hash input
			// cannot differ, even across a second or midnight boundary.
			DateTime agora = DateTime.Now;

			retorno  = "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>";
			retorno += "<mensagem>";
			// The leading spaces in these literals are sent as whitespace between elements but are
			// not part of the hash input.
			retorno += "   <cabecalho>";
			retorno += "      <tipoTransacao>SALVA_EMAIL_ATUAL</tipoTransacao>";
			forHash += "SALVA_EMAIL_ATUAL";
			// Year is padded to four digits and month and day to two, so month 3, day 5 becomes
			// -03-05.
			retorno += "      <dataTransacao>" + agora.Year.ToString("0000") + "-" + agora.Month.ToString("00") + "-" + agora.Day.ToString("00") + "</dataTransacao>";
			forHash += agora.Year.ToString("0000") + "-" + agora.Month.ToString("00") + "-" + agora.Day.ToString("00");
			// The time is not padded: 9 h 5 min 3 s is written as 9:5:3, and the same unpadded
			// text goes into the hash input.
			retorno += "      <horaTransacao>" + agora.Hour.ToString() +  ":" + agora.Minute.ToString() + ":" + agora.Second.ToString() + "</horaTransacao>";
			forHash += agora.Hour.ToString() + ":" + agora.Minute.ToString() + ":" + agora.Second.ToString();
			retorno += "   </cabecalho>";
			retorno += "   <PortalParaSaturno>";
			retorno += "      <atualizaDados>";
			retorno += "         <atualizaEmail>";
			retorno += "            <matricula>";
			// Values are escaped for the XML but added raw to the hash input, so a value such as
			// a&b appears as a&amp;b in the message and as a&b in what is hashed.
			retorno += EscapaXml(associado.Matricula.ToString());
			forHash += associado.Matricula.ToString();
			retorno += "</matricula>";
			retorno += "            <cnp>";
			// Dots and hyphens are stripped from the CPF before it is sent as cnp, e.g.
			// 111.222.333-44 becomes 11122233344; the login message in Login sends it unstripped.
			retorno += EscapaXml(associado.Cpf.ToString().Replace(".", "").Replace("-", ""));
			forHash += associado.Cpf.ToString().Replace(".", "").Replace("-", "");
			retorno += "</cnp>";
			retorno += "            <emailAntigo>";
			retorno += EscapaXml(antigoEmail);
			forHash += antigoEmail;
			retorno += "</emailAntigo>";
			retorno += "            <novoEmail>";
			retorno += EscapaXml(novoEmail);
			forHash += novoEmail;
			retorno += "</novoEmail>";
			retorno += "         </atualizaEmail>";
			retorno += "      </atualizaDados>";
			retorno += "   </PortalParaSaturno>";
			retorno += "   <epilogo>";
			// The hash input is the transaction type, date, time and body values concatenated in
			// that order with no separators between them.
			retorno += "      <hash>" + Transacao.CalcularMD5Hash(forHash) + "</hash>";
			retorno += "   </epilogo>";
			retorno += "</mensagem>";
		
			return retorno;
		}

		/// <summary>
		/// Builds the SALVA_TELEFONE_ATUAL request from the old and new DDD and number and returns
		/// the service's error text.
		/// </summary>
		public string RealizaManutancaoTelefone(Entidades.Associado associado, string tipoTelefone, string antigoDDD, string antigoTelefone, string novoDDD, string novoTelefone)
		{
			string xml = MontaXmlTelefone(associado, tipoTelefone, antigoDDD, antigoTelefone, novoDDD, novoTelefone);
			return RealizaManutancao(xml);
		}

		/// <summary>
		/// Same envelope as MontaXmlEmail; the body lists tipoTelefone, then the old DDD and
		/// number, then the new ones, and the hash input follows that order.
		/// </summary>
		private string MontaXmlTelefone(Entidades.Associado associado, string tipoTelefone, string antigoDDD, string antigoTelefone, string novoDDD, string novoTelefone)
		{
			string retorno = "";
			string forHash = "";
			DateTime agora = DateTime.Now;

			retorno  = "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>";
			retorno += "<mensagem>";
			retorno += "   <cabecalho>";
			retorno += "      <tipoTransacao>SALVA_TELEFONE_ATUAL</tipoTransacao>";
			forHash += "SALVA_TELEFONE_ATUAL";
			retorno += "      <dataTransacao>" + agora.Year.ToString("0000") + "-" + agora.Month.ToString("00") + "-" + agora.Day.ToString("00") + "</dataTransacao>";
			forHash += agora.Year.ToString("0000") + "-" + agora.Month.ToString("00") + "-" + agora.Day.ToString("00");
			retorno += "      <horaTransacao>" + agora.Hour.ToString() +  ":" + agora.Minute.ToString() + ":" + agora.Second.ToString() + "</horaTransacao>";
			forHash += agora.Hour.ToString() + ":" + agora.Minute.ToString() + ":" + agora.Second.ToString();
			retorno += "   </cabecalho>";
			retorno += "   <PortalParaSaturno>";
			retorno += "      <atualizaDados>";
			retorno += "         <atualizaTelefone>";
			retorno += "            <matricula>";
			retorno += EscapaXml(associado.Matricula.ToString());
			forHash += associado.Matricula.ToString();
			retorno += "</matricula>";
			retorno += "            <cnp>";
			retorno += EscapaXml(associado.Cpf.ToString().Replace(".", "").Replace("-", ""));
			forHash += associado.Cpf.ToString().Replace(".", "").Replace("-", "");
			retorno += "</cnp>";
			retorno += "            <tipoTelefone>";
			retorno += EscapaXml(tipoTelefone);
			forHash += tipoTelefone;
			retorno += "</tipoTelefone>";
			retorno += "            <dddAntigo>";
			retorno += EscapaXml(antigoDDD);
			forHash += antigoDDD;
			retorno += "</dddAntigo>";
			retorno += "            <telefoneAntigo>";
			retorno += EscapaXml(antigoTelefone);
			forHash += antigoTelefone;
			retorno += "</telefoneAntigo>";
			retorno += "            <novoDDD>";
			retorno += EscapaXml(novoDDD);
			forHash += novoDDD;
			retorno += "</novoDDD>";
			retorno += "            <novoTelefone>";
			retorno += EscapaXml(novoTelefone);
			forHash += novoTelefone;
			retorno += "</novoTelefone>";
			retorno += "         </atualizaTelefone>";
			retorno += "      </atualizaDados>";
			retorno += "   </PortalParaSaturno>";
			retorno += "   <epilogo>";
			retorno += "      <hash>" + Transacao.CalcularMD5Hash(forHash) + "</hash>";
			retorno += "   </epilogo>";
			retorno += "</mensagem>";
		
			return retorno;
		}

		/// <summary>
		/// Builds the SALVA_ENDERECO_ATUAL request and returns the service's error text; seq picks
		/// the address, and -1 is sent as no sequence.
		/// </summary>
		public string RealizaManutancaoEndereco(Entidades.Associado associado, string seq, string novoLogradouro, string novoNumero, string novoCompl, string novoBairro, string novoCEP, string novaCidade, string novoRef)
		{
			string xml = MontaXmlEndereco(associado, seq, novoLogradouro, novoNumero, novoCompl, novoBairro, novoCEP, novaCidade, novoRef);
			return RealizaManutancao(xml);
		}

		/// <summary>
		/// Same envelope as the other builders, with the address fields added to both the body and
		/// the hash input in element order.
		/// </summary>
		private string MontaXmlEndereco(Entidades.Associado associado, string seq, string novoLogradouro, string novoNumero, string novoCompl, string novoBairro, string novoCEP, string novaCidade, string novoRef)
		{
			string retorno = "";
			string forHash = "";
			DateTime agora = DateTime.Now;

			retorno  = "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>";
			retorno += "<mensagem>";
			retorno += "   <cabecalho>";
			retorno += "      <tipoTransacao>SALVA_ENDERECO_ATUAL</tipoTransacao>";
			forHash += "SALVA_ENDERECO_ATUAL";
			retorno += "      <dataTransacao>" + agora.Year.ToString("0000") + "-" + agora.Month.ToString("00") + "-" + agora.Day.ToString("00") + "</dataTransacao>";
			forHash += agora.Year.ToString("0000") + "-" + agora.Month.ToString("00") + "-" + agora.Day.ToString("00");
			retorno += "      <horaTransacao>" + agora.Hour.ToString() +  ":" + agora.Minute.ToString() + ":" + agora.Second.ToString() + "</horaTransacao>";
			forHash += agora.Hour.ToString() + ":" + agora.Minute.ToString() + ":" + agora.Second.ToString();
			retorno += "   </cabecalho>";
			retorno += "   <PortalParaSaturno>";
			retorno += "      <atualizaDados>";
			retorno += "         <atualizaEndereco>";
			retorno += "            <matricula>";
			retorno += EscapaXml(associado.Matricula.ToString());
			forHash += associado.Matricula.ToString();
			retorno += "</matricula>";
			retorno += "            <cnp>";
			retorno += EscapaXml(associado.Cpf.ToString().Replace(".", "").Replace("-", ""));
			forHash += associado.Cpf.ToString().Replace(".", "").Replace("-", "");
			retorno += "</cnp>";
			retorno += "            <seq>";
			// A seq of exactly "-1" produces an empty seq element and adds nothing to the hash
			// input; any other value, including an empty string, is sent as given.
			retorno += (seq == "-1") ? "" : EscapaXml(seq);
			forHash += (seq == "-1") ? "" : seq;
			retorno += "</seq>";
			retorno += "            <novoLogradouro>";
			retorno += EscapaXml(novoLogradouro);
			forHash += novoLogradouro;
			retorno += "</novoLogradouro>";
			retorno += "            <novoNumero>";
			retorno += EscapaXml(novoNumero);
			forHash += novoNumero;
			retorno += "</novoNumero>";
			retorno += "            <novoCompl>";
			retorno += EscapaXml(novoCompl);
			forHash += novoCompl;
			retorno += "</novoCompl>";
			retorno += "            <novoBairro>";
			retorno += EscapaXml(novoBairro);
			forHash += novoBairro;
			retorno += "</novoBairro>";
			retorno += "            <novoCEP>";
			retorno += EscapaXml(novoCEP);
			forHash += novoCEP;
			retorno += "</novoCEP>";
			retorno += "            <novaCidade>";
			retorno += EscapaXml(novaCidade);
			forHash += novaCidade;
			retorno += "</novaCidade>";
			retorno += "            <novoRef>";
			retorno += EscapaXml(novoRef);
			forHash += novoRef;
			retorno += "</novoRef>";
			retorno += "         </atualizaEndereco>";
			retorno += "      </atualizaDados>";
			retorno += "   </PortalParaSaturno>";
			retorno += "   <epilogo>";
			retorno += "      <hash>" + Transacao.CalcularMD5Hash(forHash) + "</hash>";
			retorno += "   </epilogo>";
			retorno += "</mensagem>";
		
			return retorno;
		}

		/// <summary>
		/// Replaces &lt;, &gt;, &amp;, " and ' with their XML entities so field values cannot break
		/// the element structure; a null value gives null, which concatenation treats as empty.
		/// </summary>
		private static string EscapaXml(string valor)
		{
			return System.Security.SecurityElement.Escape(valor);
		}

		/// <summary>
		/// Builds the SALVA_UREGI request carrying the new Uregi value and returns the service's
		/// error text.
		/// </summary>
		public string RealizaManutancaoUregi(Entidades.Associado associado, string novaUregi)
		{
			string xml = MontaXmlUregi(associado, novaUregi);
			return RealizaManutancao(xml);
		}

		/// <summary>
		/// Smallest of the builders: header, matricula, cnp and novaUregi, hashed in that order.
		/// </summary>
		private string MontaXmlUregi(Entidades.Associado associado, string novaUregi)
		{
			string retorno = "";
			string forHash = "";
			DateTime agora = DateTime.Now;

			retorno  = "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>";
			retorno += "<mensagem>";
			retorno += "   <cabecalho>";
			retorno += "      <tipoTransacao>SALVA_UREGI</tipoTransacao>";
			forHash += "SALVA_UREGI";
			retorno += "      <dataTransacao>" + agora.Year.ToString("0000") + "-" + agora.Month.ToString("00") + "-" + agora.Day.ToString("00") + "</dataTransacao>";
			forHash += agora.Year.ToString("0000") + "-" + agora.Month.ToString("00") + "-" + agora.Day.ToString("00");
			retorno += "      <horaTransacao>" + agora.Hour.ToString() +  ":" + agora.Minute.ToString() + ":" + agora.Second.ToString() + "</horaTransacao>";
			forHash += agora.Hour.ToString() + ":" + agora.Minute.ToString() + ":" + agora.Second.ToString();
			retorno += "   </cabecalho>";
			retorno += "   <PortalParaSaturno>";
			retorno += "      <atualizaDados>";
			retorno += "         <atualizaUregi>";
			retorno += "            <matricula>";
			retorno += EscapaXml(associado.Matricula.ToString());
			forHash += associado.Matricula.ToString();
			retorno += "</matricula>";
			retorno += "            <cnp>";
			retorno += EscapaXml(associado.Cpf.ToString().Replace(".", "").Replace("-", ""));
			forHash += associado.Cpf.ToString().Replace(".", "").Replace("-", "");
			retorno += "</cnp>";
			retorno += "            <novaUregi>";
			retorno += EscapaXml(novaUregi);
			forHash += novaUregi;
			retorno += "</novaUregi>";
			retorno += "         </atualizaUregi>";
			retorno += "      </atualizaDados>";
			retorno += "   </PortalParaSaturno>";
			retorno += "   <epilogo>";
			retorno += "      <hash>" + Transacao.CalcularMD5Hash(forHash) + "</hash>";
			retorno += "   </epilogo>";
			retorno += "</mensagem>";
		
			return retorno;
		}
		
	}
}
