/*
 * Builds one associado from the registration, CPF and birth date arguments and logs it into
 * Saturno, printing the name, uregi, addresses, phones and emails. It then logs into Tethys and
 * prints salary, loan flag and funds. A fourth argument picks one of four updates on
 * Transacoes.Associado, and its returned error text is printed, where an empty string means
 * success. The exit code is 2 for too few arguments, 1 for any exception caught during login or
 * update, and 0 otherwise.
 */
namespace Exemplo
{
	using System;

	/// <summary>
	/// Exemplo que faz as vezes do portal: login em Saturno e Tethys e, se pedida, uma atualização do associado.
	/// </summary>
	public class Programa
	{
		public static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.WriteLine("Uso: Exemplo.exe MATRICULA CPF AAAA-MM-DD [email ANTIGO NOVO | telefone TIPO DDD_ANTIGO FONE_ANTIGO DDD_NOVO FONE_NOVO"
					+ " | endereco SEQ LOGRADOURO NUMERO COMPL BAIRRO CEP CIDADE REF | uregi CODIGO]");
				return 2;
			}

			Entidades.Associado associado = new Entidades.Associado();
			associado.Matricula = args[0];
			associado.Cpf = args[1];
			// The date must be exactly yyyy-MM-dd, as in 1970-05-20; it is parsed before the try,
			// so a malformed date does not end in exit code 1.
			associado.DataNascimento = DateTime.ParseExact(args[2], "yyyy-MM-dd", null);

			try
			{
				Transacoes.Login login = new Transacoes.Login();

				Console.WriteLine("Saturno: " + (login.RealizaLoginSaturno(associado) ? "logado" : "não logado"));
				Console.WriteLine("Nome: " + associado.Nome + "; Uregi: " + associado.CodUregi + " - " + associado.NomeUregi);
				// A null list is replaced by an empty one, so the loop prints nothing for it.
				foreach (Entidades.Endereco e in associado.Enderecos ?? new System.Collections.Generic.List<Entidades.Endereco>())
				{
					Console.WriteLine("Endereço " + e.Seq + ": " + e.Logradouro + ", " + e.NumLogradouro + " " + e.ComplLogradouro + " - " + e.Bairro
						+ " - " + e.Cidade + "/" + e.UF + " (" + e.CodCidade + ") CEP " + e.Cep + "; referência: " + e.PontoReferencia);
				}
				foreach (Entidades.Telefone t in associado.Telefones ?? new System.Collections.Generic.List<Entidades.Telefone>())
				{
					Console.WriteLine("Telefone " + t.Tipo + ": (" + t.DddTelefone + ") " + t.NumTelefone);
				}
				foreach (Entidades.Email m in associado.Emails ?? new System.Collections.Generic.List<Entidades.Email>())
				{
					Console.WriteLine("Email: " + m.EmailAssociado);
				}

				Console.WriteLine("Tethys: " + (login.RealizaLoginTethys(associado) ? "logado" : "não logado"));
				Console.WriteLine("Salário: " + associado.Salario + "; simular empréstimo: " + (associado.SimularEmprestimo ? "sim" : "não") + "; fundos: " + associado.Fundos);

				if (args.Length > 3)
				{
					Transacoes.Associado transacoes = new Transacoes.Associado();
					string erros;

					// Each keyword needs a fixed number of extra arguments: email 2, telefone 5,
					// endereco 8 and uregi 1. Too few raise IndexOutOfRangeException, which the
					// catch below reports with exit code 1.
					switch (args[3])
					{
						case "email":
							erros = transacoes.RealizaManutancaoEmail(associado, args[4], args[5]);
							break;
						case "telefone":
							erros = transacoes.RealizaManutancaoTelefone(associado, args[4], args[5], args[6], args[7], args[8]);
							break;
						case "endereco":
							erros = transacoes.RealizaManutancaoEndereco(associado, args[4], args[5], args[6], args[7], args[8], args[9], args[10], args[11]);
							break;
						case "uregi":
							erros = transacoes.RealizaManutancaoUregi(associado, args[4]);
							break;
						default:
							throw new Exception("Atualização desconhecida: " + args[3]);
					}

					Console.WriteLine(erros == "" ? "Atualização feita, sem erros." : "Erros:\n" + erros);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return 1;
			}

			return 0;
		}
	}
}
