namespace Entidades
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Associado do portal, com os dados que Saturno e Tethys devolvem no login.
	/// </summary>
	public class Associado
	{
		public string Matricula { get; set; }
		public string Cpf { get; set; }
		public DateTime DataNascimento { get; set; }
		public string Nome { get; set; }
		public string CodUregi { get; set; }
		public string NomeUregi { get; set; }
		public decimal Salario { get; set; }
		public bool SimularEmprestimo { get; set; }
		public string Fundos { get; set; }
		public List<Endereco> Enderecos { get; set; }
		public List<Telefone> Telefones { get; set; }
		public List<Email> Emails { get; set; }
	}

	/// <summary>
	/// Endereço do associado.
	/// </summary>
	public class Endereco
	{
		public string Seq { get; set; }
		public string Logradouro { get; set; }
		public string NumLogradouro { get; set; }
		public string ComplLogradouro { get; set; }
		public string Bairro { get; set; }
		public string UF { get; set; }
		public string CodCidade { get; set; }
		public string Cidade { get; set; }
		public string Cep { get; set; }
		public string PontoReferencia { get; set; }
	}

	/// <summary>
	/// Telefone do associado.
	/// </summary>
	public class Telefone
	{
		public string Tipo { get; set; }
		public string DddTelefone { get; set; }
		public string NumTelefone { get; set; }
	}

	/// <summary>
	/// Email do associado.
	/// </summary>
	public class Email
	{
		public string EmailAssociado { get; set; }
	}
}
