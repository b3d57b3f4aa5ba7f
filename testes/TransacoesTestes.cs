/*
 * Has xUnit build StandIn once for the whole assembly, which starts Stubs.Servidor before the
 * tests run. LoginTestes only read associados 1001 and 1002, and each AtualizacaoTestes test
 * changes one field of 1003 and logs in again to see it. Updates persist in the running server, so
 * a second call in the same test sees the first one's change. Failures surface either as an
 * Exception from login or as an error line of the form "code - text\n" from an update.
 */
[assembly: Xunit.AssemblyFixture(typeof(Testes.StandIn))]

namespace Testes
{
	using System;
	using Xunit;

	/// <summary>
	/// Inicia o stand-in de Saturno e Tethys no endereço que as configurações dos testes apontam.
	/// </summary>
	public class StandIn
	{
		/// <summary>
		/// Only the URLProviderSaturno setting is read; the one listener it starts answers both
		/// proxies and picks Tethys by the operation name. Iniciar begins listening before it
		/// returns.
		/// </summary>
		public StandIn()
		{
			Stubs.Servidor.Iniciar(System.Configuration.ConfigurationManager.AppSettings["URLProviderSaturno"]);
		}
	}

	/// <summary>
	/// Login em Saturno e Tethys; usa os associados 1001 e 1002, que os testes de atualização não mudam.
	/// </summary>
	public class LoginTestes
	{
		private readonly Transacoes.Login login = new Transacoes.Login();

		/// <summary>
		/// Fills only the three inputs; every other field stays null, zero or false until a login
		/// sets it. It is internal so AtualizacaoTestes can reuse it.
		/// </summary>
		internal static Entidades.Associado Associado(string matricula, string cpf, int ano, int mes, int dia)
		{
			Entidades.Associado associado = new Entidades.Associado();
			associado.Matricula = matricula;
			associado.Cpf = cpf;
			associado.DataNascimento = new DateTime(ano, mes, dia);
			return associado;
		}

		[Fact]
		public void LoginSaturno_preenche_o_associado()
		{
			// The CPF is given with punctuation here and as bare digits at 481, so both forms are
			// exercised.
			Entidades.Associado maria = Associado("1001", "111.444.777-35", 1970, 5, 20);

			Assert.True(login.RealizaLoginSaturno(maria));
			Assert.Equal("Maria da Silva", maria.Nome);
			Assert.Equal("01 - Uregi Capital", maria.CodUregi + " - " + maria.NomeUregi);
			// Joins seven address fields with "|" so a single assertion compares them all.
			Assert.Equal("Rua das Flores|100|Apto 12|SP|3550308|São Paulo|01310-100", string.Join("|", maria.Enderecos[0].Logradouro, maria.Enderecos[0].NumLogradouro,
				maria.Enderecos[0].ComplLogradouro, maria.Enderecos[0].UF, maria.Enderecos[0].CodCidade, maria.Enderecos[0].Cidade, maria.Enderecos[0].Cep));
			Assert.Equal("RES 11 3333-4444", maria.Telefones[0].Tipo + " " + maria.Telefones[0].DddTelefone + " " + maria.Telefones[0].NumTelefone);
			Assert.Equal("98765-4321", maria.Telefones[1].NumTelefone);
			Assert.Equal("maria@exemplo.com.br", Assert.Single(maria.Emails).EmailAssociado);
		}

		[Fact]
		public void LoginSaturno_le_varios_emails()
		{
			Entidades.Associado joao = Associado("1002", "52998224725", 1982, 11, 3);

			Assert.True(login.RealizaLoginSaturno(joao));
			Assert.Equal(new[] { "joao@exemplo.com.br", "joao.pereira@exemplo.net" }, joao.Emails.ConvertAll(e => e.EmailAssociado));
			Assert.Equal(2, joao.Enderecos.Count);
		}

		[Fact]
		public void LoginSaturno_recusa_data_errada_e_falha_com_o_erro_do_servidor()
		{
			// A birth date one day off (21 instead of 20) gives false, while an unknown
			// registration throws, with the server's code and text after the fixed prefix.
			Assert.False(login.RealizaLoginSaturno(Associado("1001", "111.444.777-35", 1970, 5, 21)));
			Exception erro = Assert.Throws<Exception>(() => login.RealizaLoginSaturno(Associado("9999", "111.444.777-35", 1970, 5, 20)));
			Assert.Equal("Problemas na execução do WebService. - 03 - Matrícula não encontrada\n", erro.Message);
		}

		[Fact]
		public void LoginTethys_preenche_o_associado_recusa_data_errada_e_falha_com_o_erro_do_servidor()
		{
			Entidades.Associado maria = Associado("1001", "111.444.777-35", 1970, 5, 20);

			Assert.True(login.RealizaLoginTethys(maria));
			Assert.Equal("Maria da Silva", maria.Nome);
			Assert.Equal(3500.00m, maria.Salario);
			Assert.True(maria.SimularEmprestimo);
			Assert.Equal("Fundo Previdência", maria.Fundos);

			// Punctuated CPF with the day off by one (4 instead of 3) must give false, not throw.
			Assert.False(login.RealizaLoginTethys(Associado("1002", "529.982.247-25", 1982, 11, 4)));
			Exception erro = Assert.Throws<Exception>(() => login.RealizaLoginTethys(Associado("9999", "111.444.777-35", 1970, 5, 20)));
			Assert.Equal("Problemas na execução do WebService. - 03 - Matrícula não encontrada\n", erro.Message);
		}
	}

	/// <summary>
	/// As quatro atualizações, cada uma vista no login seguinte, e a linha de erro quando o servidor recusa; usam a associada 1003.
	/// </summary>
	public class AtualizacaoTestes
	{
		private readonly Transacoes.Associado transacoes = new Transacoes.Associado();

		/// <summary>
		/// Returns a fresh, unlogged Associado on each call, so no update sees fields from an
		/// earlier login.
		/// </summary>
		private static Entidades.Associado Ana()
		{
			return LoginTestes.Associado("1003", "390.533.447-05", 1965, 1, 15);
		}

		/// <summary>
		/// Logs a new Associado in to read what the server now holds after an update.
		/// </summary>
		private static Entidades.Associado Logada()
		{
			Entidades.Associado ana = Ana();
			Assert.True(new Transacoes.Login().RealizaLoginSaturno(ana));
			return ana;
		}

		[Fact]
		public void Email()
		{
			// The second call uses the old address again; the first call already replaced it, so
			// the answer is code 06.
			Assert.Equal("", transacoes.RealizaManutancaoEmail(Ana(), "ana@exemplo.com.br", "ana.souza@exemplo.com.br"));
			Assert.Equal("ana.souza@exemplo.com.br", Assert.Single(Logada().Emails).EmailAssociado);
			Assert.Equal("06 - Email antigo não encontrado\n", transacoes.RealizaManutancaoEmail(Ana(), "ana@exemplo.com.br", "outro@exemplo.com.br"));
		}

		[Fact]
		public void Telefone()
		{
			// The old number is given hyphenated and the new one bare, and 32349999 is read back
			// as 3234-9999. The later CEL call fails with 07 because the phone type must match as
			// well.
			Assert.Equal("", transacoes.RealizaManutancaoTelefone(Ana(), "RES", "13", "3234-5678", "12", "32349999"));
			Entidades.Telefone telefone = Assert.Single(Logada().Telefones);
			Assert.Equal("RES 12 3234-9999", telefone.Tipo + " " + telefone.DddTelefone + " " + telefone.NumTelefone);
			Assert.Equal("07 - Telefone antigo não encontrado\n", transacoes.RealizaManutancaoTelefone(Ana(), "CEL", "12", "32349999", "12", "32340000"));
		}

		[Fact]
		public void Endereco_novo_e_seq_inexistente()
		{
			// Seq "-1" adds a new address, read back with seq 1, and CEP 11010000 is read back as
			// 11010-000. The "&" in the complement must come back unchanged. Seq 9 matches no
			// address and gives 08.
			Assert.Equal("", transacoes.RealizaManutancaoEndereco(Ana(), "-1", "Rua Nova", "10", "Bloco A & B", "Vila Nova", "11010000", "São Vicente", "Ao lado da escola"));
			Entidades.Endereco endereco = Assert.Single(Logada().Enderecos);
			Assert.Equal("1|Rua Nova|10|Bloco A & B|Vila Nova|11010-000|São Vicente|Ao lado da escola", string.Join("|", endereco.Seq, endereco.Logradouro,
				endereco.NumLogradouro, endereco.ComplLogradouro, endereco.Bairro, endereco.Cep, endereco.Cidade, endereco.PontoReferencia));
			Assert.Equal("08 - Endereço não encontrado: seq 9\n", transacoes.RealizaManutancaoEndereco(Ana(), "9", "Rua", "1", "", "Centro", "11010000", "Santos", ""));
		}

		[Fact]
		public void Uregi()
		{
			Assert.Equal("", transacoes.RealizaManutancaoUregi(Ana(), "01"));
			Entidades.Associado ana = Logada();
			Assert.Equal("01 - Uregi Capital", ana.CodUregi + " - " + ana.NomeUregi);
			// An uregi code the server does not know, here 77, gives error 09.
			Assert.Equal("09 - Uregi desconhecida: 77\n", transacoes.RealizaManutancaoUregi(Ana(), "77"));
		}
	}
}
