// Stand-in dos serviços web remotos LoginAssociadoSaturno.asmx e LoginAssociadoTethys.asmx (Saturno e Tethys),
// que não se podem ter aqui: um HttpListener que responde às chamadas SOAP 1.1 dos proxies com os associados
// de associados.xml, mudados só em memória enquanto roda.
namespace Stubs
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Threading;
	using System.Xml.Linq;

	/// <summary>
	/// Servidor SOAP que faz as vezes de Saturno e Tethys.
	/// </summary>
	public class Servidor
	{
		private static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
		private static readonly XNamespace servico = "http://tempuri.org/";
		private XElement dados;

		public static void Main(string[] args)
		{
			string prefixo = args.Length > 0 ? args[0] : "http://127.0.0.1:8085/";
			Iniciar(prefixo);
			Console.WriteLine("Saturno e Tethys em " + prefixo);
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Passa a atender, numa thread de fundo, no prefixo dado.
		/// </summary>
		public static void Iniciar(string prefixo)
		{
			Servidor servidor = new Servidor();
			servidor.dados = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "associados.xml"));

			HttpListener ouvinte = new HttpListener();
			ouvinte.Prefixes.Add(prefixo);
			ouvinte.Start();

			Thread thread = new Thread(() => { while (true) servidor.Atender(ouvinte.GetContext()); });
			thread.IsBackground = true;
			thread.Start();
		}

		private void Atender(HttpListenerContext contexto)
		{
			XElement operacao = XElement.Load(contexto.Request.InputStream).Element(soap + "Body").Elements().First();
			string nome = operacao.Name.LocalName;
			string resposta;

			try
			{
				resposta = Responder(XElement.Parse(operacao.Elements().First().Value, LoadOptions.PreserveWhitespace), nome.Contains("Tethys"));
			}
			catch (Exception e)
			{
				resposta = Erro("99", e.Message);
			}

			XElement envelope = new XElement(soap + "Envelope", new XElement(soap + "Body",
				new XElement(servico + (nome + "Response"), new XElement(servico + (nome + "Result"), resposta))));

			contexto.Response.ContentType = "text/xml; charset=utf-8";
			using (StreamWriter saida = new StreamWriter(contexto.Response.OutputStream, new UTF8Encoding(false)))
			{
				envelope.Save(saida);
			}
		}

		private string Responder(XElement mensagem, bool tethys)
		{
			string tipo = mensagem.Element("cabecalho").Element("tipoTransacao").Value;
			string valores = string.Concat(mensagem.Descendants().Where(e => !e.HasElements && e.Parent.Name != "epilogo").Select(e => e.Value));
			XElement campos = mensagem.Descendants("matricula").First().Parent;

			if (Hash(valores) != mensagem.Element("epilogo").Element("hash").Value)
			{
				return Erro("01", "Hash da mensagem não confere");
			}

			XElement associado = dados.Elements("associado").FirstOrDefault(a => a.Attribute("matricula").Value == campos.Element("matricula").Value);

			if (associado == null)
			{
				return Erro("03", "Matrícula não encontrada");
			}

			if (tipo == "LOGIN")
			{
				return Login(associado, campos, tethys);
			}

			if (tethys || !tipo.StartsWith("SALVA_"))
			{
				return Erro("02", "Tipo de transação desconhecido: " + tipo);
			}

			if (Digitos(campos.Element("cnp").Value) != Digitos(associado.Attribute("cpf").Value))
			{
				return Erro("04", "CPF não confere com a matrícula");
			}

			if (campos.Elements().Any(e => e.Name.LocalName.StartsWith("nov") && e.Name != "novoCompl" && e.Name != "novoRef" && e.Value == ""))
			{
				return Erro("05", "Novo valor obrigatório não informado");
			}

			string erro = Atualizar(associado, tipo, campos);

			return erro ?? new XElement("mensagem", new XElement("respostaAtualizacao", new XElement("atualizado", "S"))).ToString();
		}

		private string Login(XElement associado, XElement campos, bool tethys)
		{
			bool logado = Digitos(campos.Element("cpf").Value) == Digitos(associado.Attribute("cpf").Value)
				&& campos.Element("dataNascimento").Value == associado.Attribute("dataNascimento").Value;
			XElement resposta = new XElement("mensagem", new XElement("respostaLogin", new XElement("logado", logado ? "S" : "N")));

			if (logado && tethys)
			{
				resposta.Element("respostaLogin").Add(Campos(associado, "nome", "salario", "simularEmprestimo", "fundos"));
			}
			else if (logado)
			{
				string codUregi = associado.Attribute("codUregi").Value;
				resposta.Element("respostaLogin").Add(Campos(associado, "nome", "codUregi"),
					new XElement("nomeUregi", dados.Elements("uregi").First(u => u.Attribute("codigo").Value == codUregi).Attribute("nome").Value));

				foreach (XElement item in associado.Elements("endereco").Concat(associado.Elements("telefone")))
				{
					resposta.Add(new XElement(item.Name, item.Attributes().Select(a => new XElement(a.Name, a.Value))));
				}

				if (associado.Elements("email").Any())
				{
					resposta.Add(new XElement("respostaEmail", associado.Elements("email")));
				}
			}

			return resposta.ToString();
		}

		/// <summary>
		/// Aplica uma transação SALVA_* ao associado; devolve a mensagem de erro, ou null quando deu certo.
		/// </summary>
		private string Atualizar(XElement associado, string tipo, XElement campos)
		{
			Func<string, string> campo = nome => campos.Element(nome).Value;

			if (tipo == "SALVA_EMAIL_ATUAL")
			{
				XElement email = associado.Elements("email").FirstOrDefault(e => e.Value == campo("emailAntigo"));
				if (email == null) return Erro("06", "Email antigo não encontrado");
				email.Value = campo("novoEmail");
			}
			else if (tipo == "SALVA_TELEFONE_ATUAL")
			{
				XElement telefone = associado.Elements("telefone").FirstOrDefault(t => t.Attribute("tipo").Value == campo("tipoTelefone")
					&& t.Attribute("dddTelefone").Value == campo("dddAntigo") && Digitos(t.Attribute("numTelefone").Value) == Digitos(campo("telefoneAntigo")));
				if (telefone == null) return Erro("07", "Telefone antigo não encontrado");
				telefone.SetAttributeValue("dddTelefone", campo("novoDDD"));
				telefone.SetAttributeValue("numTelefone", campo("novoTelefone"));
			}
			else if (tipo == "SALVA_ENDERECO_ATUAL")
			{
				XElement endereco = associado.Elements("endereco").FirstOrDefault(e => e.Attribute("seq").Value == campo("seq"));
				if (campo("seq") == "")
				{
					int seq = associado.Elements("endereco").Select(e => (int)e.Attribute("seq")).DefaultIfEmpty(0).Max() + 1;
					endereco = new XElement("endereco", "seq logradouro numLogradouro complLogradouro bairro uf codCidade cidade cep pontoReferencia".Split(' ').Select(nome => new XAttribute(nome, "")));
					endereco.SetAttributeValue("seq", seq);
					associado.Add(endereco);
				}
				if (endereco == null) return Erro("08", "Endereço não encontrado: seq " + campo("seq"));
				endereco.SetAttributeValue("logradouro", campo("novoLogradouro"));
				endereco.SetAttributeValue("numLogradouro", campo("novoNumero"));
				endereco.SetAttributeValue("complLogradouro", campo("novoCompl"));
				endereco.SetAttributeValue("bairro", campo("novoBairro"));
				endereco.SetAttributeValue("cep", campo("novoCEP"));
				endereco.SetAttributeValue("cidade", campo("novaCidade"));
				endereco.SetAttributeValue("pontoReferencia", campo("novoRef"));
			}
			else if (tipo == "SALVA_UREGI")
			{
				if (!dados.Elements("uregi").Any(u => u.Attribute("codigo").Value == campo("novaUregi"))) return Erro("09", "Uregi desconhecida: " + campo("novaUregi"));
				associado.SetAttributeValue("codUregi", campo("novaUregi"));
			}
			else
			{
				return Erro("02", "Tipo de transação desconhecido: " + tipo);
			}

			return null;
		}

		private static IEnumerable<XElement> Campos(XElement origem, params string[] nomes)
		{
			return nomes.Select(nome => new XElement(nome, origem.Attribute(nome).Value));
		}

		private static string Erro(string codigo, string texto)
		{
			return new XElement("mensagem", new XElement("mensagensErros", new XElement("codigo", codigo), new XElement("mensagem", texto))).ToString();
		}

		private static string Digitos(string texto)
		{
			return new string(texto.Where(char.IsDigit).ToArray());
		}

		private static string Hash(string texto)
		{
			byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.GetEncoding("iso-8859-1").GetBytes(texto));
			return string.Concat(hash.Select(b => b.ToString("x2")));
		}
	}
}
